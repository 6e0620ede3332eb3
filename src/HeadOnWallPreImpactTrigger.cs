/*
 * Ends a head-on round the first time anything enters this trigger. It calls the controller's
 * Impact and takes control away from the car. Three seconds later it restores normal time and
 * shows the round results.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeadOnWallPreImpactTrigger : MonoBehaviour
{
    /// <summary>
    /// Latches after the first entry, so later contacts cannot start a second round end.
    /// </summary>
    private bool triggered;
    void OnTriggerEnter()
    {
        if (!triggered)
        {
            triggered = true;
            HeadOnWallCrashTestGameController.Instance.Impact();
            CarContainer.Instance.currCar.GetComponent<RCC_CarControllerV3>().canControl = false;
            StartCoroutine(gameEnd());
        }
    }

    private IEnumerator gameEnd()
    {
        yield return new WaitForSeconds(3);
        Time.timeScale = 1;
        HeadOnWallCrashTestGameController.Instance.ShowRoundStat();
        CarContainer.Instance.currCar.GetComponent<RCC_CarControllerV3>().canControl = false;
    }
}
