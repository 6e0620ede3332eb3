/*
 * Runs one round of the head-on wall crash test. After a one-second real-time delay it shows the
 * saved best speed as stars and text, then opens the instructions. BeginCountDown switches the
 * vehicle camera and later reveals the driving UI. Impact hides that UI and records the speed at
 * contact, and ShowRoundStat turns that speed into stars and randomised damage figures on the end
 * panel. HeadOnWallPreImpactTrigger calls Impact and then, three seconds later, ShowRoundStat, so
 * impactSpeed is set before it is read. The best speed persists in PlayerPrefs under
 * HeadOnCrashSpeed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HeadOnWallCrashTestGameController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so triggers in the scene reach the current round through this field.
	/// </summary>
	public static HeadOnWallCrashTestGameController Instance;
	public Sprite emptyStar;
	public Sprite fullStar;
	public Image[] Stars;
    public Image[] EndStars;
    public GameObject InstructionsPanel;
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
    /// Car speed captured by Impact. Until Impact runs it is 0, which scores zero stars, 0%
    /// deformation and 100% survival.
    /// </summary>
    private float impactSpeed;
    public Text CrashSpeedString;
    public Text CarDeformString;
    public Text ChanceToSurviveString;
    public Text CurrResult;

    void Awake()
    {
        Instance = this;
        // Hidden at wake so the end panel stays out of view until ShowRoundStat activates it and
        // fires its animation.
        roundEndPanel.SetActive(false);
    }
    void Start()
    {
        Analytics.CustomEvent("HeadOnWallCrashTest started");
        // A previous scene may have left time paused or slowed, and the scaled waits in
        // AfterCountdown and DelayedAd need normal speed.
        if (Time.timeScale != 1)
        {
            Time.timeScale = 1;
        }
        StartCoroutine(showBestStars());
    }

    private IEnumerator showBestStars()
    {
        Debug.Log("im in late showbeststars");
        // Real-time wait, so this one-second delay is not affected by the time scale.
        yield return new WaitForSecondsRealtime(1);
        for (int i = 0; i < EndStars.Length; i++)
        {
            EndStars[i].sprite = emptyStar;
        }

        for (int i = 0; i < Stars.Length; i++)
        {
            Stars[i].sprite = emptyStar;
        }
        Debug.Log("210/3 = " + 70.ToString() + "\nbest result" + ((int)PlayerPrefs.GetFloat("HeadOnCrashSpeed", 0)).ToString());
        // Integer division by 70, capped at 3: a best of 150 km/h gives 2 stars and 230 gives 3.
        // Stars needs at least three images for the capped case.
        int StarsCount = (int)PlayerPrefs.GetFloat("HeadOnCrashSpeed", 0) / 70;
        Debug.Log("starscount = " + StarsCount.ToString());
        if (StarsCount > 3)
        {
            StarsCount = 3;
        }
        for (int i = 0; i < StarsCount; i++)
        {
            Stars[i].sprite = fullStar;
        }
        startRecord.text = ((int)(PlayerPrefs.GetFloat("HeadOnCrashSpeed", 0))).ToString() + "/210 km/h";
        InstructionsPanel.SetActive(true);
    }

    public void BeginCountDown()
    {
        StartCoroutine(AfterCountdown());
    }

    private IEnumerator AfterCountdown()
    {
        yield return new WaitForSeconds(0.3f);
        // After 0.3 s of scaled time the vehicle camera is forced to third person. The controls,
        // pause button, slider and dashboard appear 3 s after that.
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
        // The car's speed at the moment of contact. The stored record is only overwritten when
        // this value beats it.
        impactSpeed = CarContainer.Instance.currCar.GetComponent<RCC_CarControllerV3>().speed;
        if (impactSpeed > PlayerPrefs.GetFloat("HeadOnCrashSpeed", 0))
        {
            PlayerPrefs.SetFloat("HeadOnCrashSpeed", impactSpeed);
        }
    }

    public void WallCrash()
    {
        FracturesClear.Instance.ClearFractures();
    }

    public void Restart()
    {
        // Null makes SceneLoader reload the active scene.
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
        Analytics.CustomEvent("HeadOnWallCrashTest FINISHED");
        StartCoroutine(DelayedAd());
        // Same scale as the start screen: 69 km/h gives 0 stars, 140 gives 2, and anything from
        // 210 up gives 3.
        int stars = (int)impactSpeed / 70;
        // max 210
        if (stars > 3)
        {
            stars = 3;
        }
        GameEndPanel.Instance.SetStars(stars);
        GameEndPanel.Instance.PrintCurrentAndBestResult((int)impactSpeed, (int)PlayerPrefs.GetFloat("HeadOnCrashSpeed", 0), 210, "km/h");
        // Deformation is the speed plus a random offset of up to 70% of the speed either way,
        // clamped to 0..100. At 50 km/h it falls between 15 and 85%. At 200 km/h the draw is
        // 60..340, so most results clamp to 100%.
        float deform = Mathf.Clamp(impactSpeed + UnityEngine.Random.Range((impactSpeed - impactSpeed * 0.3f) * -1, impactSpeed - impactSpeed * 0.3f), 0, 100);
        // Survival applies a ±50% spread the same way, then subtracts the clamped value from 100.
        // At 40 km/h the clamped term is 20..60, so survival is 40..80%.
        float survive = 100 - Mathf.Clamp(impactSpeed + UnityEngine.Random.Range((impactSpeed - impactSpeed * 0.5f) * -1, impactSpeed - impactSpeed * 0.5f), 0, 100);
        // These lines append to each label's existing text rather than replacing it.
        CrashSpeedString.text += (int)impactSpeed + "km/h";
        CarDeformString.text += deform + "%";
        ChanceToSurviveString.text += survive + "%";
        roundEndPanel.SetActive(true);

        roundEndPanel.GetComponent<Animator>().SetTrigger("gameEnd");
        // Counts finished rounds. GetInt returns 0 for a missing key, so the first round stores 1.
        PlayerPrefs.SetInt("SessionLevelsCompleted", PlayerPrefs.GetInt("SessionLevelsCompleted") + 1);
    }

    private IEnumerator DelayedAd()
    {
        // Scaled one-second wait before the rate-us panel is shown.
        yield return new WaitForSeconds(1f);
        rateUsPanel.SetActive(true);
    }
}
