/*
 * Runs one round of the single-car side impact test. Start shows the best speed stored under
 * SideImpactSpeed as stars and text. BeginCountDown moves the vehicle camera to third person and
 * then reveals the driving UI. Impact hides that UI and records the speed at contact.
 * ShowRoundStat, called by ImpactTrigger seven real seconds after Impact, converts that speed into
 * stars, a randomised deformation and survival figure, and the animated end panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SideImpactGameController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. ImpactTrigger calls through it when the active scene is SideImpactCrashTest.
    /// </summary>
    public static SideImpactGameController Instance;
    public Sprite emptyStar;
    public Sprite fullStar;
    public Image[] Stars;
    public Image[] EndStars;
    public GameObject dashboard;
    public GameObject controls;
    public GameObject pauseBtn;
    public GameObject rangeSlider;
    public GameObject MissionBack;
    public GameObject rateUsPanel;
    public GameObject roundEndPanel;
    public Text roundEndText;
    public Text Itog;
    public Text Mission;
    public Text startRecord;
    /// <summary>
    /// Filled in by Impact. ShowRoundStat scores 0 if Impact has not run.
    /// </summary>
    private float impactSpeed;
    public Text CrashSpeedString;
    public Text CarDeformString;
    public Text ChanceToSurviveString;
    public Text CurrResult;


    void Awake()
    {
        Instance = this;
        roundEndPanel.SetActive(false);
    }
    void Start()
    {
        Analytics.CustomEvent("SideImpactCrashTest started");
        // Restores normal time in case a previous scene left it paused or slowed.
        if (Time.timeScale != 1)
        {
            Time.timeScale = 1;
        }
        for (int i = 0; i < EndStars.Length; i++)
        {
            EndStars[i].sprite = emptyStar;
        }

        for (int i = 0; i < Stars.Length; i++)
        {
            Stars[i].sprite = emptyStar;
        }

        // Integer division by 70, capped at 3: a best of 139 km/h gives 1 star and 140 gives 2.
        // Stars needs three images for the capped case.
        int StarsCount = (int)PlayerPrefs.GetFloat("SideImpactSpeed", 0) / 70;
        Debug.Log(StarsCount);
        if (StarsCount > 3)
        {
            StarsCount = 3;
        }
        for (int i = 0; i < StarsCount; i++)
        {
            Stars[i].sprite = fullStar;
        }
        startRecord.text = ((int)(PlayerPrefs.GetFloat("SideImpactSpeed", 0))).ToString() + "/210 km/h";
    }

    public void BeginCountDown()
    {
        StartCoroutine(AfterCountdown());
    }

    private IEnumerator AfterCountdown()
    {
        yield return new WaitForSeconds(0.3f);
        // 0.3 s of scaled time before switching to the third-person camera, then 3 s more before
        // the UI appears.
        FindObjectOfType<RCC_Camera>().ChangeCamera(RCC_Camera.CameraMode.TPS);
        yield return new WaitForSeconds(3);
        controls.SetActive(true);
        pauseBtn.SetActive(true);
        rangeSlider.SetActive(true);
        dashboard.SetActive(true);
    }

    public void Impact()
    {
        controls.SetActive(false);
        dashboard.SetActive(false);
        rangeSlider.SetActive(false);
        pauseBtn.SetActive(false);
        MissionBack.SetActive(false);
        // Speed of the current car at the moment of contact.
        impactSpeed = CarContainer.Instance.currCar.GetComponent<RCC_CarControllerV3>().speed;
        // max recorded 
        if (impactSpeed > PlayerPrefs.GetFloat("SideImpactSpeed", 0))
        {
            PlayerPrefs.SetFloat("SideImpactSpeed", impactSpeed);
        }
    }

    public void WallCrash()
    {
        FracturesClear.Instance.ClearFractures();
    }

    public void Restart()
    {
        // Null reloads the active scene through SceneLoader.
        SceneLoader.Instance.LoadLevelByName(null);
    }

    public void Quit2Garage()
    {
        SceneLoader.Instance.LoadLevelByName("garage 1");
    }
    public void Quit2Menu()
    {
        SceneLoader.Instance.LoadLevelByName("garage");
    }

    public void ShowRoundStat()
    {
        Analytics.CustomEvent("SideImpactCrashTest FINISHED");
        StartCoroutine(DelayedAd());
        // Same star rule as the start screen: 70 km/h per star, at most 3.
        int stars = (int)impactSpeed / 70;
        // max 210
        if (stars > 3)
        {
            stars = 3;
        }
        GameEndPanel.Instance.SetStars(stars);
        GameEndPanel.Instance.PrintCurrentAndBestResult((int)impactSpeed, (int)PlayerPrefs.GetFloat("SideImpactSpeed", 0), 210, "km/h");
        // Deformation is the speed plus a random offset within ±70% of the speed, clamped to
        // 0..100. At 80 km/h the draw is 24..136, so high draws clamp to 100%.
        float deform = Mathf.Clamp(impactSpeed + UnityEngine.Random.Range((impactSpeed - impactSpeed * 0.3f) * -1, impactSpeed - impactSpeed * 0.3f), 0, 100);
        // Survival is 100 minus the speed with a ±50% random offset, clamped first. At 80 km/h the
        // term is 40..120, so survival is 0..60%.
        float survive = 100 - Mathf.Clamp(impactSpeed + UnityEngine.Random.Range((impactSpeed - impactSpeed * 0.5f) * -1, impactSpeed - impactSpeed * 0.5f), 0, 100);
        // Appends to each label's existing text.
        CrashSpeedString.text += (int)impactSpeed + "km/h";
        CarDeformString.text += deform + "%";
        ChanceToSurviveString.text += survive + "%";
        roundEndPanel.SetActive(true);

        // The panel is activated before the trigger so its Animator can run gameEnd.
        roundEndPanel.GetComponent<Animator>().SetTrigger("gameEnd");
        // Increments the shared completed-rounds counter; a missing key starts at 0.
        PlayerPrefs.SetInt("SessionLevelsCompleted", PlayerPrefs.GetInt("SessionLevelsCompleted") + 1);
    }

    private IEnumerator DelayedAd()
    {
        yield return new WaitForSeconds(1f);
        rateUsPanel.SetActive(true);
    }
}
