/*
 * Handles the first touch on a hidden object. It reports the find through observer and progress
 * events, then either fades HiddenCopy in or out or passes it to a custom IAction1 component.
 * Awake can hide the copy and make it transparent so that it fades in later. m_isReady blocks
 * further touches; the observer sets it through SetReady for objects excluded by screen aspect.
 * When a fade ends, this component and any HiddenObject on the copy are destroyed.
 */
using System.Collections;
using static GEvents;
using UnityEngine;

public class HiddenObject : MonoBehaviour
{
    public GameObject HiddenCopy;
    public GameObject CustomAction;

    public bool HideCopyOnStart = true;
    public bool ShowHiddenObject = true;

    bool m_isReady = false;

    static void SetAlpha(GameObject go, float a)
    {
        // Only an exSprite colour is changed; objects without one are left as they are.
        exSprite copySprite = go.GetComponent<exSprite>();
        if (copySprite != null)
        {
            Color col = copySprite.color;
            col.a = a;
            copySprite.color = col;
        }
    }

    public void SetReady()
    {
        m_isReady = true;
    }

    void Awake()
    {
        if (HideCopyOnStart && HiddenCopy != null)
        {
            SetAlpha(HiddenCopy, 0.0f);
            HiddenCopy.SetActiveRecursively(false);
        }
        Utils.SetupDefaultCollider(gameObject);
    }

    void Touched()
    {
        // Set before any calls, so a second touch during the fade does nothing.
        if (m_isReady) return;
        m_isReady = true;

        if (HiddenCopy != null)
        {
            ActionEvent<HiddenObjectSceneObserver.HiddenObjectTouched>.Call();
            ActionEvent<ProgressTextHelper.ProgressAdd>.Call();

            TellerIcon.IconAction.Good();

            if (CustomAction == null)
            {
                // The copy is reactivated only when inactive, e.g. after Awake hid it.
                if (!HiddenCopy.active)
                    HiddenCopy.SetActiveRecursively(true);

                if (ShowHiddenObject)
                {
                    ShowObject(HiddenCopy);
                }
                else
                {
                    HideObject(HiddenCopy);
                }
            }
            else
            {
                IAction1<GameObject> action = ObjectUtils.GetInterface<IAction1<GameObject>>(CustomAction);
                action.DoAction(HiddenCopy);
            }
        }
    }

    void HideObject(GameObject obj)
    {
        StartCoroutine(FadeObject_Routine(obj, true, 1.0f));
    }

    void ShowObject(GameObject obj)
    {
        StartCoroutine(FadeObject_Routine(obj, false, 1.0f));
    }

    IEnumerator FadeObject_Routine(GameObject obj, bool fadeOut, float time)
    {
        // Alpha goes from 1 to 0 over time seconds when fading out, and from 0 to 1 when fading
        // in.
        yield return StartCoroutine(MotionHelper.ChangeLinear(fadeOut ? 1.0f : 0.0f, fadeOut ? 0.0f : 1.0f, time, null, a => SetAlpha(obj, a)));

        if (fadeOut)
            obj.SetActiveRecursively(false);

        Destroy(this);
        Destroy(HiddenCopy.GetComponent<HiddenObject>());
    }
}
