// Stand-in for Realistic Car Controller, a third-party vehicle physics asset that is not rebuilt:
// only the members the game's scripts call. Speed and NoS stand for driving: the host sets them.
using UnityEngine;

public class RCC_Camera : MonoBehaviour
{
    public enum CameraMode { TPS, TOP }
    public CameraMode cameraMode;

    public void ChangeCamera(CameraMode mode)
    {
        cameraMode = mode;
    }
}

public class RCC_CarControllerV3 : MonoBehaviour
{
    /// <summary>km/h</summary>
    public float speed;
    public bool canControl = true;
    /// <summary>0..100</summary>
    public float NoS = 100;
}

public class RCC_DashboardInputs : MonoBehaviour
{
    public RCC_CarControllerV3 carController;
}
