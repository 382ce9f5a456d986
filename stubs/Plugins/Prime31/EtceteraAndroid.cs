// Stand-in for the Prime31 Etcetera plugin: EtceteraAndroid (records the calls in Calls).
using System.Collections.Generic;

/// <summary>
/// Every method only appends to Calls; no Android dialog or page opens.
/// </summary>
public static class EtceteraAndroid
{
    public static readonly List<string> Calls = new List<string>();

    public static void openReviewPageInPlayStore(bool openInBrowser)
    {
        Calls.Add("openReviewPageInPlayStore " + openInBrowser);
    }

    public static void showAlert(string title, string message, string positiveButton)
    {
        Calls.Add("showAlert " + title + " | " + message + " | " + positiveButton);
    }

    public static void showProgressDialog(string title, string message)
    {
        Calls.Add("showProgressDialog " + title + " | " + message);
    }

    public static void hideProgressDialog()
    {
        Calls.Add("hideProgressDialog");
    }
}
