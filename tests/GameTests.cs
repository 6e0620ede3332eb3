/*
 * Plays each crash-test scene through typed commands and checks what the player would see: panels,
 * stars, best speeds, camera changes and scene loads. Each test calls Do with scripted lines such
 * as load, wait, press, speed and enter, which are passed in order to Host.Do. Assertions then
 * read the scene's controller singletons, GameEndPanel, SceneLoader and PlayerPrefs. Every test
 * shares one prefs file and one running game, and reads or changes Time.timeScale and the active
 * scene.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each part of the game played from the start in example/, as the player would, through typed commands.
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test. It points prefs
    /// at one fixed temp file, empties it, and relaunches, so each test starts with no saved best
    /// speeds or flags.
    /// </summary>
    public GameTests()
    {
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "crashtest-tests-prefs.txt");
        PlayerPrefs.DeleteAll();
        Host.Launch();
    }

    /// <summary>
    /// The lines run strictly in order, so a wait only counts from the command before it.
    /// </summary>
    static void Do(params string[] lines) => Array.ForEach(lines, Host.Do);

    /// <summary>
    /// Maps each star image to its sprite name, so a rating reads as, for example, fullStar,
    /// fullStar, emptyStar.
    /// </summary>
    static string[] Sprites(Image[] stars) => stars.Select(s => s.sprite.name).ToArray();

    static string Scene => SceneManager.GetActiveScene().name;

    [Fact]
    public void BootLoadsSceneOneAndKeepsTheLoader()
    {
        Assert.Equal("garage", Scene);
        Assert.True(SceneLoader.Instance);
        // The loader survives boot, but its LoadPanel must not stay on screen once garage is up.
        Assert.DoesNotContain(Object.FindObjectsOfType<GameObject>(), g => g.name == "LoadPanel");
    }

    [Fact]
    public void HeadOnRoundShowsTheBestThenThisRunAndAsksToRate()
    {
        // The best speed is seeded before load, so the instructions panel shows 100 as the record.
        // One full star follows from that speed.
        PlayerPrefs.SetFloat("HeadOnCrashSpeed", 100);
        Do("load HeadOnWallCrashTest", "wait 0.9");
        var game = HeadOnWallCrashTestGameController.Instance;
        Assert.False(game.InstructionsPanel.activeSelf);
        // The instructions panel appears between 0.9 and 1.1 seconds after load.
        Do("wait 0.2");
        Assert.Equal("100/210 km/h", game.startRecord.text);
        Assert.Equal(new[] { "fullStar", "emptyStar", "emptyStar" }, Sprites(game.Stars));
        Assert.True(game.InstructionsPanel.activeSelf);

        // The countdown puts the camera in TPS by 3.2 seconds, but the controls only show up after
        // another 0.2.
        Do("press BeginCountDown", "wait 3.2");
        Assert.Equal(RCC_Camera.CameraMode.TPS, Object.FindObjectOfType<RCC_Camera>().cameraMode);
        Assert.False(game.controls.activeSelf);
        Do("wait 0.2");
        Assert.True(game.controls.activeSelf && game.pauseBtn.activeSelf && game.rangeSlider.activeSelf && game.dashboard.activeSelf);

        // 150 beats the seeded 100, so the best is saved the moment the trigger is entered, well
        // before the end panel.
        Do("speed 150", "enter HeadOnWallPreImpactTrigger");
        Assert.False(game.controls.activeSelf || game.dashboard.activeSelf);
        Assert.False(CarContainer.Instance.currCar.GetComponent<RCC_CarControllerV3>().canControl);
        Assert.Equal(150, PlayerPrefs.GetFloat("HeadOnCrashSpeed"));
        // The end panel opens between 2.9 and 3.1 seconds after impact. It rates 150 as two stars
        // and shows this run next to the new best.
        Do("wait 2.9");
        Assert.False(game.roundEndPanel.activeSelf);
        Do("wait 0.2");
        Assert.Equal(new[] { "fullStar", "fullStar", "emptyStar" }, Sprites(GameEndPanel.Instance.Stars));
        Assert.Equal("150 km/h", GameEndPanel.Instance.CurrentResult.text);
        Assert.Equal("150/210 km/h", GameEndPanel.Instance.BestResult.text);
        Assert.Equal("150km/h", game.CrashSpeedString.text);
        Assert.EndsWith("%", game.CarDeformString.text);
        Assert.EndsWith("%", game.ChanceToSurviveString.text);
        Assert.True(game.roundEndPanel.activeSelf);
        Assert.Equal(new[] { "gameEnd" }, game.roundEndPanel.GetComponent<Animator>().triggers);
        // Prefs were cleared in the constructor, so this one finished round is the whole count.
        Assert.Equal(1, PlayerPrefs.GetInt("SessionLevelsCompleted"));
        Assert.False(game.rateUsPanel.activeSelf);
        // The rate prompt follows about a second after the end panel, at roughly 4.1 seconds past
        // impact.
        Do("wait 1");
        Assert.True(game.rateUsPanel.activeSelf);
    }

    [Fact]
    public void SideImpactRoundEndsSevenSecondsAfterImpact()
    {
        Do("load SideImpactCrashTest", "wait 0.5", "speed 120", "enter ImpactTrigger");
        Assert.Equal(120, PlayerPrefs.GetFloat("SideImpactSpeed"));
        // Side impact waits longer: the panel opens between 6.9 and 7.1 seconds after the trigger.
        Do("wait 6.9");
        Assert.False(SideImpactGameController.Instance.roundEndPanel.activeSelf);
        Do("wait 0.2");
        Assert.True(SideImpactGameController.Instance.roundEndPanel.activeSelf);
        Assert.Equal("120/210 km/h", GameEndPanel.Instance.BestResult.text);
    }

    [Fact]
    public void TwoCarImpactSlowsTimeUntilTheRoundEnds()
    {
        Do("load SideImpact2CarsCrashTest", "wait 0.5", "speed 90", "enter ImpactTrigger");
        // Entering the trigger drops timeScale to 0.4. The checks after 7.1 seconds show that the
        // round end restores it to 1.
        Assert.Equal(0.4f, Time.timeScale);
        Assert.Equal(90, PlayerPrefs.GetFloat("SideImpact2CarsCrashSpeed"));
        Do("wait 7.1");
        Assert.Equal(1, Time.timeScale);
        Assert.True(SideImpact2CarsGameController.Instance.roundEndPanel.activeSelf);
    }

    [Fact]
    public void RampImpactHandsTheViewToTheFollowCameraAndSlidesToTheCar()
    {
        Do("load RampCrashTest", "press BeginCountDown", "wait 3.5");
        var game = RampCrashTestGameController.Instance;
        var rcc = Object.FindObjectOfType<RCC_Camera>();
        Transform car = CarContainer.Instance.currCar.transform;
        // The car is moved to a known spot after the countdown, so camera positions can be checked
        // against it.
        car.position = new Vector3(10, 0, 50);
        Do("speed 140", "enter ImpactTrigger", "wait 0.5");
        Assert.Equal(RCC_Camera.CameraMode.TOP, rcc.cameraMode);
        Assert.False(rcc.gameObject.activeSelf);
        Assert.True(game.CamFol.gameObject.activeSelf);
        Assert.Same(car, game.CamFol.target);
        // The follow camera sits at car plus offset straight away. CamSlide is still off its mark
        // at 0.5 seconds and reaches it by 1.1.
        Assert.Equal(car.position + game.CamFol.offset, game.CamFol.transform.position);
        Assert.NotEqual(car.position + CamSlide.Instance.offset, CamSlide.Instance.transform.position);
        Do("wait 0.6");
        Assert.Equal(car.position + CamSlide.Instance.offset, CamSlide.Instance.transform.position);
        Assert.Equal(140, PlayerPrefs.GetFloat("RampImpactSpeed"));
    }

    [Fact]
    public void WallCrashClearsTheFracturesInEachCrashTest()
    {
        foreach (string scene in new[] { "HeadOnWallCrashTest", "SideImpactCrashTest", "SideImpact2CarsCrashTest", "RampCrashTest" })
        {
            Do("load " + scene, "wait 0.2");
            GameObject[] pieces = FracturesClear.Instance.fractures;
            // A Unity object converts to false once destroyed. The same array, taken before the
            // press, is checked after WallCrash to show each piece was destroyed.
            Assert.All(pieces, piece => Assert.True(piece));
            Do("press WallCrash");
            Assert.All(pieces, piece => Assert.False(piece));
        }
    }

    [Fact]
    public void RoundEndButtonsLoadThroughSceneLoader()
    {
        Do("load SideImpact2CarsCrashTest", "wait 0.2");
        var game = SideImpact2CarsGameController.Instance;
        Do("press Restart");
        // Right after Restart no canvas-tagged object is left. The reloaded scene has a new
        // controller, and its loadImg is fully filled.
        Assert.Empty(GameObject.FindGameObjectsWithTag("canvas"));
        Do("wait 0.2");
        Assert.Equal("SideImpact2CarsCrashTest", Scene);
        Assert.NotSame(game, SideImpact2CarsGameController.Instance);
        Assert.Equal(1, Object.FindObjectsOfType<Image>(true).First(i => i.gameObject.name == "loadImg").fillAmount);

        // Quitting during the slowed-down impact must still leave timeScale at 1 in garage 1.
        Do("speed 80", "enter ImpactTrigger", "press Quit2Garage", "wait 0.2");
        Assert.Equal("garage 1", Scene);
        Assert.Equal(1, Time.timeScale);
        Do("load HeadOnWallCrashTest", "wait 0.2", "press Quit2Menu", "wait 0.2");
        Assert.Equal("garage", Scene);
    }

    [Fact]
    public void LoadNextAndPreviousSceneFollowTheBuildList()
    {
        // Next and previous step through the build order, in which garage 1 follows garage.
        Do("press LoadNextScene", "wait 0.2");
        Assert.Equal("garage 1", SceneLoader.Instance.GetCurrSceneName());
        Do("press LoadPreviousScene", "wait 0.2");
        Assert.Equal("garage", SceneLoader.Instance.GetCurrSceneName());
    }

    [Fact]
    public void NoSGaugeFollowsTheCarsNoS()
    {
        Do("load RampCrashTest", "wait 0.2", "nos 40", "wait 0.1");
        // A NoS of 40 shows as a fill of 0.4, compared to three decimal places.
        Assert.Equal(0.4f, Object.FindObjectOfType<NoSFill>().NoSFILL.fillAmount, 3);
    }

    [Fact]
    public void PaintTabsSwapGreenAndWhite()
    {
        var tabs = Object.FindObjectOfType<PaintModeButtons>();
        // The selected tab is green and the other white. Each press swaps the pair.
        Assert.Equal((Color.green, Color.white), (tabs.BodyColor.color, tabs.SmokeColor.color));
        Do("press SelectSmokeColor");
        Assert.Equal((Color.white, Color.green), (tabs.BodyColor.color, tabs.SmokeColor.color));
        Do("press SelectBodyColor");
        Assert.Equal((Color.green, Color.white), (tabs.BodyColor.color, tabs.SmokeColor.color));
    }

    [Fact]
    public void RateUsOpensTheStoreAndThePromptStaysHiddenAfterwards()
    {
        Do("load HeadOnWallCrashTest", "wait 0.2", "enter HeadOnWallPreImpactTrigger", "wait 4.1");
        // Console output is captured only around the RateUs press and then restored, so the store
        // link it prints can be matched.
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Do("press RateUs");
        Console.SetOut(console);
        Assert.Contains("https://play.google.com/store/apps/details?id=com.CrashLab.DriversCrashTest", output.ToString());
        Assert.Equal(1, PlayerPrefs.GetInt("rateUsPressed"));
        // The second round opens the end panel as before, but the rateUsPressed flag keeps the
        // prompt hidden.
        Do("press Restart", "wait 0.2", "enter HeadOnWallPreImpactTrigger", "wait 4.1");
        Assert.True(HeadOnWallCrashTestGameController.Instance.roundEndPanel.activeSelf);
        Assert.False(HeadOnWallCrashTestGameController.Instance.rateUsPanel.activeSelf);
    }

    [Fact]
    public void FinishCarSwitchesOnOnlyTheSavedCar()
    {
        Do("pref carName Pickup", "load garage 1", "wait 0.2");
        // With carName Pickup saved, only the second of the three finish cars is active.
        Assert.Equal(new[] { false, true, false }, Object.FindObjectOfType<finishCarContainer>().cars.Select(c => c.activeSelf));
    }

    [Fact]
    public void RampTriggerSetsTheFarClipPlaneTo250()
    {
        Do("load RampCrashTest", "wait 0.2", "enter rampTrigger");
        Assert.Equal(250, Object.FindObjectOfType<rampTrigger>().cam.farClipPlane);
    }

    // The rules the parts above rest on.

    [Fact]
    public void StarsAreCappedAtThree()
    {
        // 300 km/h is past the 210 mark, yet it gets exactly three stars. The record text keeps
        // the raw 300 rather than capping it.
        Do("load HeadOnWallCrashTest", "wait 0.2", "speed 300", "enter HeadOnWallPreImpactTrigger", "wait 3.1");
        Assert.Equal(new[] { "fullStar", "fullStar", "fullStar" }, Sprites(GameEndPanel.Instance.Stars));
        // 1.2 seconds is past the point where the reloaded scene has filled in its stars and
        // record.
        Do("press Restart", "wait 1.2");
        Assert.Equal(new[] { "fullStar", "fullStar", "fullStar" }, Sprites(HeadOnWallCrashTestGameController.Instance.Stars));
        Assert.Equal("300/210 km/h", HeadOnWallCrashTestGameController.Instance.startRecord.text);
    }

    [Fact]
    public void SlowerRoundKeepsTheBest()
    {
        PlayerPrefs.SetFloat("HeadOnCrashSpeed", 150);
        // A slower run of 100 is shown as this run's result but leaves the saved best of 150
        // unchanged.
        Do("load HeadOnWallCrashTest", "wait 0.2", "speed 100", "enter HeadOnWallPreImpactTrigger", "wait 3.1");
        Assert.Equal(150, PlayerPrefs.GetFloat("HeadOnCrashSpeed"));
        Assert.Equal("100 km/h", GameEndPanel.Instance.CurrentResult.text);
        Assert.Equal("150/210 km/h", GameEndPanel.Instance.BestResult.text);
    }

    [Fact]
    public void SceneRequestWhileLoadingIsDropped()
    {
        // The second load is issued while the first is still loading and is ignored, so
        // HeadOnWallCrashTest is the scene that ends up active.
        Do("load HeadOnWallCrashTest", "load RampCrashTest", "wait 0.5");
        Assert.Equal("HeadOnWallCrashTest", Scene);
    }
}
