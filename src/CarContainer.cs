using UnityEngine;

/// <summary>
/// Holds the car driven in the scene; controllers and triggers read its RCC_CarControllerV3 at impact.
/// </summary>
public class CarContainer : MonoBehaviour
{
    public static CarContainer Instance;
    public GameObject currCar;

    void Awake()
    {
        Instance = this;
    }
}
