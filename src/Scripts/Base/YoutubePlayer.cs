/*
 * Opens a YouTube watch URL through GameInfo's browser callback; on success it sets IsVisible and
 * sends a stat event, and it clears IsVisible when the app resumes or regains focus.
 */
using UnityEngine;

[PersistentSingleton]
public class YoutubePlayer : Singleton<YoutubePlayer>
{
    public bool IsVisible { get; private set; }

    public void Play(string id, string eventName)
    {
        GameInfo.OpenInBrowserWithCallback(Logs.Fmt("https://www.youtube.com/watch?v={0}", id), (isOk) => {
            if (isOk)
            {
                IsVisible = true;
                StatManager.Instance.SimpleEvent(eventName, "video", id);
            }
        });
    }

    void OnApplicationPause(bool paused)
    {
        if (!paused)
            IsVisible = false;
    }

    void OnApplicationFocus(bool focused)
    {
        if (focused)
            IsVisible = false;
    }
}
