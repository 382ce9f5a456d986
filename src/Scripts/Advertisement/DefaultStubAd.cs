/*
 * Stands in for an ad network: Show marks it visible and raises AdvertisementShowed at once,
 * Prefetch does nothing, and while visible OnGUI draws a near-fullscreen window whose CLOSE button
 * hides it.
 */
using static GEvents;
using UnityEngine;

[PersistentSingleton]
public class DefaultStubAd : Singleton<DefaultStubAd>, IAdvertisement
{
    bool m_isVisible;

    void IAdvertisement.Show ()
    {
        m_isVisible = true;
        AdvertisementShowed.Call();
    }

    void IAdvertisement.Prefetch()
    {
    }

    bool IAdvertisement.IsVisible
    {
        get { return m_isVisible; }
    }

    void OnGUI()
    {
        if (!m_isVisible)
            return;
        var width = Screen.width - 20.0f;
        var height = Screen.height - 20.0f;
        // Centres a window 10 pixels inside each edge: on 800x600 it is 780x580 at (10, 10).
        var rect = new Rect((Screen.width - width) / 2.0f, (Screen.height - height) / 2.0f, width, height);
        GUI.Window(1, rect, _ =>
                                {
                                    // The button is half the window wide and 60 pixels tall,
                                    // centred in window coordinates.
                                    var buttonWidth = rect.width / 2.0f;
                                    var buttonHeight = 60.0f;
                                    if (GUI.Button(new Rect((rect.width - buttonWidth) / 2, (rect.height - buttonHeight) / 2, buttonWidth, buttonHeight), "CLOSE"))
                                    {
                                        m_isVisible = false;
                                    }
                                }, "Advertisement content");                 
    }
}
