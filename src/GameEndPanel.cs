using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Round-end panel shared by the crash tests: this run's stars and its result beside the best.
/// </summary>
public class GameEndPanel : MonoBehaviour
{
    public static GameEndPanel Instance;
    public Sprite emptyStar;
    public Sprite fullStar;
    public Image[] Stars;
    public Text CurrentResult;
    public Text BestResult;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The first count stars full, the rest empty.
    /// </summary>
    public void SetStars(int count)
    {
        for (int i = 0; i < Stars.Length; i++)
        {
            Stars[i].sprite = i < count ? fullStar : emptyStar;
        }
    }

    /// <summary>
    /// Writes e.g. "150 km/h" and "180/210 km/h", as the controllers write startRecord.
    /// </summary>
    public void PrintCurrentAndBestResult(int current, int best, int max, string units)
    {
        CurrentResult.text = current + " " + units;
        BestResult.text = best + "/" + max + " " + units;
    }
}
