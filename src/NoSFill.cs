/*
 * Each frame fills the image by the car's NoS divided by 100, so a NoS of 50 shows half full.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoSFill : MonoBehaviour
{
    public RCC_DashboardInputs RCCDI;
    public Image NoSFILL;

    void Update()
    {
        NoSFILL.fillAmount = RCCDI.carController.NoS / 100;
    }
}
