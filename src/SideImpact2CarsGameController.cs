/*
 * Runs one round of the two-car side impact test. Start shows the stored best as stars and text,
 * and BeginCountDown switches to the third-person vehicle camera and later reveals the driving UI.
 * Impact records the speed at contact, and ShowRoundStat scores it. Impact here also slows time to
 * 0.4. That is why ImpactTrigger waits in real time and sets the time scale back to 1 before it
 * calls ShowRoundStat. The best speed lives in PlayerPrefs under SideImpact2CarsCrashSpeed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SideImpact2CarsGameController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. ImpactTrigger uses it when the active scene is SideImpact2CarsCrashTest.
    /// </summary>
    public static SideImpact2CarsGameController Instance;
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
    /// Set by Impact and read by ShowRoundStat. It is 0 if Impact never ran.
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
        Analytics.CustomEvent("SideImpact2CarsCrashTest started");
        // Clears any slow motion or pause left by a previous round, including the 0.4 set by
        // Impact.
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

        // Stored best divided by 70 with integer division, capped at 3: 75 km/h gives 1 star and
        // 300 gives 3. Stars needs three images for the capped case.
        int StarsCount = (int)PlayerPrefs.GetFloat("SideImpact2CarsCrashSpeed", 0) / 70;
        Debug.Log(StarsCount);
        if (StarsCount > 3)
        {
            StarsCount = 3;
        }
        for (int i = 0; i < StarsCount; i++)
        {
            Stars[i].sprite = fullStar;
        }
        startRecord.text = ((int)(PlayerPrefs.GetFloat("SideImpact2CarsCrashSpeed", 0))).ToString() + "/210 km/h";
    }

    public void BeginCountDown()
    {
        StartCoroutine(AfterCountdown());
    }

    private IEnumerator AfterCountdown()
    {
        yield return new WaitForSeconds(0.3f);
        // The camera switches after 0.3 s of scaled time. The UI below appears 3 s later.
        FindObjectOfType<RCC_Camera>().ChangeCamera(RCC_Camera.CameraMode.TPS);
        yield return new WaitForSeconds(3);
        controls.SetActive(true);
        pauseBtn.SetActive(true);
        rangeSlider.SetActive(true);
        dashboard.SetActive(true);
    }

    public void Impact()
    {
        // Slow motion for the collision. It stays at 0.4 until ImpactTrigger, a scene reload or
        // this controller's Start sets it back to 1.
        Time.timeScale = 0.4f;
        controls.SetActive(false);
        dashboard.SetActive(false);
        rangeSlider.SetActive(false);
        pauseBtn.SetActive(false);
        MissionBack.SetActive(false);
        // Speed at contact. It replaces the record only when it is higher.
        impactSpeed = CarContainer.Instance.currCar.GetComponent<RCC_CarControllerV3>().speed;
        if (impactSpeed > PlayerPrefs.GetFloat("SideImpact2CarsCrashSpeed", 0))
        {
            PlayerPrefs.SetFloat("SideImpact2CarsCrashSpeed", impactSpeed);
        }
    }

    public void WallCrash()
    {
        FracturesClear.Instance.ClearFractures();
    }

    public void Restart()
    {
        // Null reloads the active scene.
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
        Analytics.CustomEvent("SideImpact2CarsCrashTest FINISHED");
        StartCoroutine(DelayedAd());
        // 210 km/h or more gives the maximum 3 stars; 100 km/h gives 1.
        int stars = (int)impactSpeed / 70;
        // max 210
        if (stars > 3)
        {
            stars = 3;
        }
        GameEndPanel.Instance.SetStars(stars);
        GameEndPanel.Instance.PrintCurrentAndBestResult((int)impactSpeed, (int)PlayerPrefs.GetFloat("SideImpact2CarsCrashSpeed", 0), 210, "km/h");
        // Deformation is the speed plus a random offset within ±70% of the speed, clamped to
        // 0..100. At 60 km/h it lands between 18 and 100%.
        float deform = Mathf.Clamp(impactSpeed + UnityEngine.Random.Range((impactSpeed - impactSpeed * 0.3f) * -1, impactSpeed - impactSpeed * 0.3f), 0, 100);
        // Survival is 100 minus the speed with a ±50% random offset, clamped first. At 60 km/h the
        // term is 30..90, so survival is 10..70%.
        float survive = 100 - Mathf.Clamp(impactSpeed + UnityEngine.Random.Range((impactSpeed - impactSpeed * 0.5f) * -1, impactSpeed - impactSpeed * 0.5f), 0, 100);
        // Appends to the labels' existing text instead of replacing it.
        CrashSpeedString.text += (int)impactSpeed + "km/h";
        CarDeformString.text += deform + "%";
        ChanceToSurviveString.text += survive + "%";
        roundEndPanel.SetActive(true);

        // The panel must be active before the Animator trigger can play.
        roundEndPanel.GetComponent<Animator>().SetTrigger("gameEnd");
        // Adds one to the round counter; a missing key counts as 0.
        PlayerPrefs.SetInt("SessionLevelsCompleted", PlayerPrefs.GetInt("SessionLevelsCompleted") + 1);
    }

    private IEnumerator DelayedAd()
    {
        yield return new WaitForSeconds(1f);
        rateUsPanel.SetActive(true);
    }
}
