// Stand-in for the Prime31 Etcetera plugin: EtceteraAndroid (records the calls).
using System.Collections.Generic;

public static class EtceteraAndroid
{
    public static readonly List<string> Calls = new List<string>();

    public static void openReviewPageInPlayStore(bool openInBrowser)
    {
        Calls.Add("openReviewPageInPlayStore(" + openInBrowser + ")");
    }
}
