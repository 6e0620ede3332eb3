/*
 * Runs one round of the ramp crash test. Start immediately shows the stored best ramp speed as
 * stars and text, and BeginCountDown switches the vehicle camera and reveals the driving UI after
 * a delay. Impact hides that UI, records the speed at contact, and hands the view from the vehicle
 * camera to a follow camera and CamSlide. ShowRoundStat then turns the recorded speed into stars
 * and randomised damage figures. ImpactTrigger calls Impact first and ShowRoundStat seven real
 * seconds later. The best speed is kept in PlayerPrefs under RampImpactSpeed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RampCrashTestGameController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. ImpactTrigger reaches this round through it when the active scene is
    /// RampCrashTest.
    /// </summary>
    public static RampCrashTestGameController Instance;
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
    /// Zero until Impact runs, and read by ShowRoundStat.
    /// </summary>
    private float impactSpeed;
    /// <summary>
    /// Follow camera that Impact enables in place of the vehicle camera.
    /// </summary>
    public CameraFollow CamFol;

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
        Analytics.CustomEvent("RampCrashTest started");
        // Resets time in case the previous scene left it paused or slowed.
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

        // Best speed divided by 70 with integer division, capped at 3: 100 km/h gives 1 star and
        // 215 gives 3. Stars must hold at least three images for the capped case.
        int StarsCount = (int)PlayerPrefs.GetFloat("RampImpactSpeed", 0) / 70;
        Debug.Log(StarsCount);
        if (StarsCount > 3)
        {
            StarsCount = 3;
        }
        for (int i = 0; i < StarsCount; i++)
        {
            Stars[i].sprite = fullStar;
        }
        startRecord.text = ((int)(PlayerPrefs.GetFloat("RampImpactSpeed", 0))).ToString() + "/210 km/h";
    }

    public void BeginCountDown()
    {
        StartCoroutine(AfterCountdown());
    }

    private IEnumerator AfterCountdown()
    {
        yield return new WaitForSeconds(0.3f);
        // After 0.3 s of scaled time the vehicle camera goes to third person. The controls, pause
        // button, slider and dashboard appear 3 s after that.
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
        // The car's speed at the moment of contact. Only a higher value replaces the stored
        // record.
        impactSpeed = CarContainer.Instance.currCar.GetComponent<RCC_CarControllerV3>().speed;
        if (impactSpeed > PlayerPrefs.GetFloat("RampImpactSpeed", 0))
        {
            PlayerPrefs.SetFloat("RampImpactSpeed", impactSpeed);
        }
        // FindObjectOfType only finds active objects, so without an active RCC_Camera the follow
        // camera is not enabled, but the slide below still starts.
        if (FindObjectOfType<RCC_Camera>())
        {
            // The mode is set before the vehicle camera object is deactivated. The follow camera
            // then takes the current car as its target.
            FindObjectOfType<RCC_Camera>().cameraMode = RCC_Camera.CameraMode.TOP;
            FindObjectOfType<RCC_Camera>().gameObject.SetActive(false);
            CamFol.gameObject.SetActive(true);
            CamFol.target = CarContainer.Instance.currCar.transform;
        }
        CamSlide.Instance.StartSlide(CarContainer.Instance.currCar.transform);
    }

    public void WallCrash()
    {
        FracturesClear.Instance.ClearFractures();
    }

    public void Restart()
    {
        // Passing null reloads the active scene through SceneLoader.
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
        Analytics.CustomEvent("RampCrashTest FINISHED");
        StartCoroutine(DelayedAd());
        // Stars for this round: 140 km/h gives 2, since 140 / 70 = 2.
        int stars = (int)impactSpeed / 70;
        // max 210
        if (stars > 3)
        {
            stars = 3;
        }
        GameEndPanel.Instance.SetStars(stars);
        GameEndPanel.Instance.PrintCurrentAndBestResult((int)impactSpeed, (int)PlayerPrefs.GetFloat("RampImpactSpeed", 0), 210, "km/h");
        // Deformation is the speed plus a random offset within ±70% of the speed, clamped to
        // 0..100. At 100 km/h the draw is 30..170, and anything above 100 clamps to 100%.
        float deform = Mathf.Clamp(impactSpeed + UnityEngine.Random.Range((impactSpeed - impactSpeed * 0.3f) * -1, impactSpeed - impactSpeed * 0.3f), 0, 100);
        // Survival is 100 minus the speed with a ±50% random offset, clamped first. At 100 km/h
        // the clamped term is 50..100, so survival is 0..50%.
        float survive = 100 - Mathf.Clamp(impactSpeed + UnityEngine.Random.Range((impactSpeed - impactSpeed * 0.5f) * -1, impactSpeed - impactSpeed * 0.5f), 0, 100);
        // Appends to each label's current text.
        CrashSpeedString.text += (int)impactSpeed + "km/h";
        CarDeformString.text += deform + "%";
        ChanceToSurviveString.text += survive + "%";
        roundEndPanel.SetActive(true);

        // The panel is activated before the trigger is set, so its Animator can play the gameEnd
        // transition.
        roundEndPanel.GetComponent<Animator>().SetTrigger("gameEnd");
        // Increments the shared round counter. A missing key reads as 0.
        PlayerPrefs.SetInt("SessionLevelsCompleted", PlayerPrefs.GetInt("SessionLevelsCompleted") + 1);
    }

    private IEnumerator DelayedAd()
    {
        yield return new WaitForSeconds(1f);
        rateUsPanel.SetActive(true);
    }
}
