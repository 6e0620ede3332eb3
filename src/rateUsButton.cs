/*
 * Opens the app's store page, built from the company and product names, after logging an analytics
 * event. It also saves rateUsPressed so rateUsCheck can hide the prompt from then on.
 */
using UnityEngine;
using UnityEngine.Analytics;

public class rateUsButton : MonoBehaviour
{
    string compName;
    string appName;

    void Awake()
    {
        compName = Application.companyName;
        appName = Application.productName;
        // Spaces, and apostrophes in the product name, are stripped so the names fit the package
        // id form com.company.product.
        compName = compName.Replace(" ", string.Empty);
        appName = appName.Replace(" ", string.Empty);
        appName = appName.Replace("'", string.Empty);
    }

    public void RateUs()
    {
        Analytics.CustomEvent("RATE US panel pressed");
        PlayerPrefs.SetInt("rateUsPressed", 1);
        Application.OpenURL("https://play.google.com/store/apps/details?id=com." + compName + "." + appName);
    }
}
