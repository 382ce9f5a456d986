/*
 * Shows and hides a help panel in response to global events. Show, Hide and Switch requests, and
 * any touch while the panel is open, animate the panel's scale between zero and HelpAreaGrowSize
 * with iTween. SetHelpText pushes text into the panel's TextArea. m_helpIsVisible holds the
 * requested state, and m_isProcessed stays set until the running tween's completion callback
 * clears it; requests that arrive during an animation are dropped, not queued. EnableIcon resets
 * the panel to zero scale and hidden state and toggles the icon.
 */
using UnityEngine;

[RequireComponent (typeof (AutoSubscriber))]
public class HelpControl : MonoBehaviour {

    public enum HelpEventType { Show, Hide, Switch }

    public class HelpEvent : GEvents.ActionEvent<HelpEvent>
    {
        public HelpEventType Event = HelpEventType.Switch;
    }

    public class SetHelpText : GEvents.ActionEvent<SetHelpText>
    {
        public string Text = string.Empty;
    }

    public class EnableIcon : GEvents.ActionEvent<EnableIcon>
    {
        public bool Enable = false;

        public static void Call(bool enableIcon)
        {
            GEvents.ActionEvent<EnableIcon>.Call(new EnableIcon() { Enable = enableIcon });
        }
    }

    public GameObject HelpArea;
    public GameObject HelpIcon;

    public float HelpAreaGrowSize = 1f;
    public float ProcessingTime = 0.5f;

    bool m_helpIsVisible;
    bool m_isProcessed;

    void Awake()
    {
        // Every handler uses HelpArea, so without it the whole object is deactivated and the rest
        // of the setup is skipped.
        if (HelpArea == null)
        {
            Logs.LogE("Help Control isn't initialized");
            gameObject.SetActiveRecursively(false);
            return;
        }

        if (HelpIcon != null)
            HelpIcon.SetActiveRecursively(true);

        // The panel starts collapsed to zero width and height, with z kept at 1, so the first Show
        // grows it from nothing.
        HelpArea.transform.localScale = new Vector3(0f, 0f, 1f);
        HelpArea.SetActiveRecursively(false);
    }

    // events
    [GEvents.EventHandler]
    private void HandleEnableIcon(EnableIcon ev)
    {
        // reset help area scale
        HelpArea.transform.localScale = new Vector3(0f, 0f, 1f);
        // Enabling activates the area but leaves it invisible at zero scale; clearing the flag
        // makes the next Switch a Show.
        HelpArea.SetActiveRecursively(ev.Enable);
        m_helpIsVisible = false;
        if (HelpIcon != null)
            HelpIcon.GetComponent<HelpIcon>().IsEnabled = ev.Enable;
    }

    [GEvents.EventHandler]
    private void HandleTouchBegan(InputEvents.TouchBegan ev)
    {
        // A touch only closes an open panel; a touch while the panel is hidden does nothing.
        if (m_helpIsVisible)
            ShowHelp(false);
    }

    [GEvents.EventHandler]
    private void HandleSetHelpText(SetHelpText ev)
    {
        ObjectUtils.SafeAccessComponent<TextArea> (HelpArea, text =>
        {
            text.SetText(ev.Text);
        });
    }

    [GEvents.EventHandler]
    private void HandleHelpEvent(HelpEvent ev)
    {
        switch (ev.Event)
        {
            case HelpEventType.Hide:
                ShowHelp(false);
                break;
            case HelpEventType.Show:
                ShowHelp(true);
                break;
            case HelpEventType.Switch:
                ShowHelp(!m_helpIsVisible);
                break;
        }
    }

    void ShowHelp(bool showIt)
    {
        // Requests for the state already shown are ignored, as are requests while a tween runs.
        // For example, pressing Switch twice within ProcessingTime runs only the first press.
        if (m_helpIsVisible == showIt || m_isProcessed)
            return;

        // Marks processing and starts a scale tween. iTween then calls TransformationComplete on
        // this object with the oncomplete closure, which clears m_isProcessed before running the
        // optional callback.
        System.Action<float, System.Action> ProcessHelp = (targetSize, callback) =>
        {
            System.Action oncomplete = () => 
            { 
                m_isProcessed = false;
                SafeAction.Execute(callback);
            };

            m_isProcessed = true;
            iTween.ScaleTo(HelpArea, Utils.Hash(
            "scale", new Vector3(targetSize, targetSize, 1f),
            "time", ProcessingTime,
            "easetype", iTween.EaseType.easeOutQuad,
            "oncomplete", "TransformationComplete", "oncompletetarget", gameObject,
            "oncompleteparams", oncomplete));
        };

        // The flag is set before the tween starts, so it records the target state, not the state
        // currently on screen.
        m_helpIsVisible = showIt;
        if (m_helpIsVisible)
        {
            HelpArea.SetActiveRecursively(true);
            ProcessHelp(HelpAreaGrowSize, null);
        }
        else
        {
            // When hiding, the area is deactivated only after it has shrunk to zero, so the shrink
            // stays visible.
            ProcessHelp(0f, () => 
            {
                HelpArea.SetActiveRecursively(false);
            });
        }
    }

    /// <summary>
    /// This is the oncomplete receiver; iTween passes in the oncompleteparams action as its
    /// argument.
    /// </summary>
    void TransformationComplete(System.Action callback)
    {
        callback();
    }
}
