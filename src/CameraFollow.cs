using UnityEngine;

/// <summary>
/// Keeps its camera at the target's position plus the offset; the ramp test switches it on at impact.
/// </summary>
public class CameraFollow : MonoBehaviour
{
    public Transform target;
    public Vector3 offset = new Vector3(0, 3, -6);

    void LateUpdate()
    {
        if (target)
        {
            transform.position = target.position + offset;
        }
    }
}
