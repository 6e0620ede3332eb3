/*
 * Deactivates its object whenever it is enabled, once rateUsPressed has been saved as 1.
 */
using UnityEngine;

public class rateUsCheck : MonoBehaviour
{

    void OnEnable()
    {
        if (PlayerPrefs.GetInt("rateUsPressed", 0) == 1)
        {
            gameObject.SetActive(false);
        }
    }
}
