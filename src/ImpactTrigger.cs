/*
 * Holds two helpers for the crash scenes. finishCarContainer enables the car object whose name
 * matches the saved carName. On its first trigger entry, ImpactTrigger calls Impact on the
 * controller that belongs to the active scene. Seven real seconds later it restores normal time
 * and calls that controller's ShowRoundStat. Only the three listed scene names reach a controller;
 * in any other scene the trigger still latches and still disables car control.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class finishCarContainer : MonoBehaviour
{
    public GameObject[] cars;
    
	void Start ()
    {
        string carname = PlayerPrefs.GetString("carName");
        // Stops at the first name match. If no name matches, this loop activates no car.
        for (int i=0; i < cars.Length; i++)
        {
            if (carname == cars[i].name)
                {
                cars[i].SetActive(true);
                break;
            }
        }
	}
	
	void Update ()
    {
		
	}
}

public class ImpactTrigger : MonoBehaviour
{
    private bool triggered;
    void OnTriggerEnter()
    {
        if (!triggered)
        {
            Debug.Log("triggered");
            switch (SceneManager.GetActiveScene().name)
            {
                case "SideImpactCrashTest":
                    SideImpactGameController.Instance.Impact();
                    break;
                case "SideImpact2CarsCrashTest":
                    SideImpact2CarsGameController.Instance.Impact();
                    break;
                case "RampCrashTest":
                    RampCrashTestGameController.Instance.Impact();
                    break;
            }
            // Set after the dispatch, but within the same call, so any later entry is ignored.
            triggered = true;
            StartCoroutine(gameEnd());
        }
    }

    private IEnumerator gameEnd()
    {
        // Real-time wait, because SideImpact2CarsGameController.Impact slows time to 0.4 and a
        // scaled wait would last longer.
        yield return new WaitForSecondsRealtime(7);
        Time.timeScale = 1;
        switch (SceneManager.GetActiveScene().name)
        {
            case "SideImpactCrashTest":
                SideImpactGameController.Instance.ShowRoundStat();
                break;
            case "SideImpact2CarsCrashTest":
                SideImpact2CarsGameController.Instance.ShowRoundStat();
                break;
            case "RampCrashTest":
                RampCrashTestGameController.Instance.ShowRoundStat();
                break;
        }
        CarContainer.Instance.currCar.GetComponent<RCC_CarControllerV3>().canControl = false;
    }
}
