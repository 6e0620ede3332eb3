using UnityEngine;

/// <summary>
/// Holds the wall's fracture pieces; the controllers' WallCrash removes them when the car hits the wall.
/// </summary>
public class FracturesClear : MonoBehaviour
{
    public static FracturesClear Instance;
    public GameObject[] fractures;

    void Awake()
    {
        Instance = this;
    }

    public void ClearFractures()
    {
        foreach (GameObject fracture in fractures)
        {
            Destroy(fracture);
        }
    }
}
