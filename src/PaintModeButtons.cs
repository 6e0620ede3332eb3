/*
 * Marks the selected paint target by tinting its image green and the other one white. The body
 * target is selected at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class PaintModeButtons : MonoBehaviour
{
    public Image BodyColor;
    public Image SmokeColor;

    void Start()
    {
        SelectBodyColor();
    }

    public void SelectBodyColor()
    {
        SmokeColor.color = Color.white;
        BodyColor.color = Color.green;
    }

    public void SelectSmokeColor()
    {
        SmokeColor.color = Color.green;
        BodyColor.color = Color.white;
    }
}
