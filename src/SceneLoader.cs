/*
 * Loads scenes asynchronously behind a panel with a progress image, one load at a time. In build
 * scene 0 the object persists across loads and immediately loads scene 1; in other scenes it only
 * records the current build index. Requests by name or by index set Busy and are ignored until the
 * running load finishes. Each finished load hides the panel, clears Busy and resets the time scale
 * to 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneLoader : MonoBehaviour
{
    private int SceneID;
    private string SceneName;

    [SerializeField]
    private Image loadImg;
    [SerializeField]
    private GameObject LoadPanel;

    /// <summary>
    /// Assigned in Awake, so each scene's loader replaces the previous reference.
    /// </summary>
    public static SceneLoader Instance;

    /// <summary>
    /// Guards against overlapping loads. Calls made while it is true are dropped without notice.
    /// </summary>
    private bool Busy;

    private void Awake()
    {
        Instance = this;
        Busy = false;
    }

    void Start()
    {
        // Build index 0 acts as a boot scene: it keeps this loader alive and moves straight on to
        // scene 1.
        if (SceneManager.GetActiveScene().buildIndex == 0)
        {
            DontDestroyOnLoad(gameObject);
            SceneID = 1;
            loadImg.fillAmount = 0;
            LoadPanel.SetActive(false);
            StartCoroutine(AsyncLoadByID());
        }
        else
        {
            SceneID = SceneManager.GetActiveScene().buildIndex;
            loadImg.fillAmount = 0;
            LoadPanel.SetActive(false);
        }
    }

    public void LoadNextScene()
    {
        // Relative to the active scene's build index, so from scene 3 this requests 4.
        LoadLevelByID(SceneManager.GetActiveScene().buildIndex + 1);
    }
    public void LoadPreviousScene()
    {
        LoadLevelByID(SceneManager.GetActiveScene().buildIndex - 1);
    }

    public void LoadLevelByName(string sceneName)
    {
        if (Busy == false)
        {
            Busy = true;
            // Only name-based loads hide the objects tagged canvas before loading starts.
            foreach (GameObject panel in GameObject.FindGameObjectsWithTag("canvas"))
            {
                panel.SetActive(false);
            }
            // Null means reload the current scene, which the crash controllers' Restart methods
            // rely on.
            if (sceneName == null)
            {
                sceneName = SceneManager.GetActiveScene().name;
            }
            loadImg.fillAmount = 0;
            SceneName = sceneName;
            StartCoroutine(AsyncLoadByName());
        }
    }
    public void LoadLevelByID(int sceneID)
    {
        if (Busy == false)
        {
            Busy = true;
            loadImg.fillAmount = 0;
            SceneID = sceneID;
            StartCoroutine(AsyncLoadByID());
        }
    }
    IEnumerator AsyncLoadByName()
    {
        LoadPanel.SetActive(true);
        AsyncOperation operation = SceneManager.LoadSceneAsync(SceneName);
        while (!operation.isDone)
        {
            // Unity reports loading progress as 0 to 0.9 before activation, so dividing by 0.9
            // maps that range onto a full bar.
            float progress = operation.progress / 0.9f;
            loadImg.fillAmount = progress;
            yield return null;
        }
        LoadPanel.SetActive(false);
        Busy = false;
        Time.timeScale = 1;
    }
    IEnumerator AsyncLoadByID()
    {
        LoadPanel.SetActive(true);
        AsyncOperation operation = SceneManager.LoadSceneAsync(SceneID);
        while (!operation.isDone)
        {
            float progress = operation.progress / 0.9f;
            loadImg.fillAmount = progress;
            yield return null;
        }
        LoadPanel.SetActive(false);
        Busy = false;
        Time.timeScale = 1;
    }

    public string GetCurrSceneName()
    {
        return SceneManager.GetActiveScene().name;
    }
}
