/*
 * Persistent singleton for alerts and a busy indicator: on Android it opens EtceteraAndroid
 * dialogs, elsewhere it writes to the log, and on every platform it records the last alert text
 * and whether the indicator is shown.
 */
using UnityEngine;

[PersistentSingleton]
public class UserNotifications : Singleton<UserNotifications>
{
    public string LastNotification { get; private set; }
    public bool ActivityIsVisible { get; private set; }

    public void ShowSimpleNotification(string title, string message, string button)
    {
        // Stored before the platform check, so "Title", "Msg", "OK" gives "Title: Msg [OK]" on
        // every platform.
        LastNotification = Logs.Fmt("{0}: {1} [{2}]", title, message, button);
        if (Application.platform == RuntimePlatform.Android)
            EtceteraAndroid.showAlert(title, message, button);
        else
            Debug.Log(Logs.Fmt("Notification: {0}", LastNotification));
    }

    public void ShowActivity()
    {
        // The flag follows only these two calls, not the dialog itself.
        ActivityIsVisible = true;
        if (Application.platform == RuntimePlatform.Android)
            EtceteraAndroid.showProgressDialog(string.Empty, "Please wait...");
        else
            Debug.Log("Activity shown");
    }

    public void HideActivity()
    {
        ActivityIsVisible = false;
        if (Application.platform == RuntimePlatform.Android)
            EtceteraAndroid.hideProgressDialog();
        else
            Debug.Log("Activity hidden");
    }
}
