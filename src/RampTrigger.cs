/*
 * Any trigger entry sets the assigned camera's far clip plane to 250 units.
 */
using UnityEngine;

public class rampTrigger : MonoBehaviour
{
    public Camera cam;
    void OnTriggerEnter()
    {
        cam.farClipPlane = 250;
    }
}
