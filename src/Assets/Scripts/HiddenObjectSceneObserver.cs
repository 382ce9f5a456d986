/*
 * Coordinates a hidden-object scene. On start it resolves the objects listed for the current
 * screen aspect and lowers the progress total by their count. It ends the game when progress is
 * done and plays click sounds. A touch gets ClickSound unless a HiddenObjectTouched event arrives
 * before the end of that frame, in which case only ObjectClickSound plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static GEvents;
using UnityEngine;

[RequireComponent(typeof(AutoSubscriber))]
public class HiddenObjectSceneObserver : MonoBehaviour
{
    [Serializable]
    public class ExcludeFilter
    {
        public float ScreenAspectRatio;
        public List<HiddenObject> Objects;
    }

    public class HiddenObjectTouched : ActionEvent<HiddenObjectSceneObserver.HiddenObjectTouched>
    {
    }

    public AudioClip ClickSound;
    public AudioClip ObjectClickSound;

    bool m_soundRoutineStarted;
    bool m_objectIsTouched;

    /// <summary>
    /// With a positive progress total the total is reset lower, otherwise the scene's
    /// PageInterfaceData.TotalItems is reduced; e.g. total 10 with 2 excluded resets the total to
    /// 8.
    /// </summary>
    static void DecrementProgress(int count)
    {
        if (count <= 0)
            return;

        var progressData = FuncEvent<ProgressTextHelper.GetProgressInfo, ProgressTextHelper.ProgressInfo>.Call();
        if (progressData.Total > 0)
        {
            ActionEvent<ProgressTextHelper.ProgressReset>.Call(
                new ProgressTextHelper.ProgressReset()
                {
                    Total = progressData.Total - count,
                });
        }
        else
        {
            PageInterfaceData pageData = (PageInterfaceData)FindObjectOfType(typeof(PageInterfaceData));
            pageData.TotalItems = pageData.TotalItems - count;
        }
    }

    public List<ExcludeFilter> Filter = new List<ExcludeFilter>();

    void Start()
    {
        float aspect = (float)Screen.width / (float)Screen.height;
        const float eps = 0.1f;

        // Only the first filter within 0.1 of the current aspect is used.
        ExcludeFilter filter = Filter.Find(f => Mathf.Abs(aspect - f.ScreenAspectRatio) <= eps);
        int subtractCount = 0;

        if (filter != null)
        {
            filter.Objects.ForEach(o =>
            {
                // Every listed object is counted, so the total drops by the length of the list.
                ++subtractCount;
                if (o.ShowHiddenObject)
                {
                    o.HiddenCopy.gameObject.SetActiveRecursively(true);
                    // Shown objects appear at once in full white and full alpha, without a fade.
                    o.HiddenCopy.gameObject.GetComponent<exSprite>().color = Color.white;
                }
                else
                {
                    o.HiddenCopy.gameObject.SetActiveRecursively(false);
                }
                // Marks the object as found so that touching it later does nothing.
                o.SetReady();
            });
        }

        DecrementProgress(subtractCount);
    }

    [EventHandler]
    void HandleProgressDone(ProgressTextHelper.ProgressDone ev)
    {
        ActionEvent<Page.GameIsDone>.Call();
    }

    [EventHandler]
    void HandleTouchBegan(InputEvents.TouchBegan ev)
    {
        if (ClickSound != null && !m_soundRoutineStarted)
        {
            m_soundRoutineStarted = true;
            StartCoroutine(TryPlayClickSoundLater_Routine());
        }
    }

    IEnumerator TryPlayClickSoundLater_Routine()
    {
        // Waiting lets a HiddenObjectTouched event from the same frame set m_objectIsTouched
        // before the plain click is decided.
        yield return new WaitForEndOfFrame();
        if (!m_objectIsTouched)
        {
            FuncEvent<SoundCalls.PlaySingle, AudioSource>.Call(new SoundCalls.PlaySingle()
            {
                Channel = "Default",
                Clip = ClickSound
            });
        }
        // Both flags are reset so the next touch starts fresh.
        m_objectIsTouched = false;
        m_soundRoutineStarted = false;
    }

    [EventHandler]
    void HandleHiddenObjectTouched(HiddenObjectTouched ev)
    {
        m_objectIsTouched = true;
        if (ObjectClickSound != null)
        {
            FuncEvent<SoundCalls.PlaySingle, AudioSource>.Call(new SoundCalls.PlaySingle()
            {
                Channel = "Default",
                Clip = ObjectClickSound
            });
        }
    }
}
