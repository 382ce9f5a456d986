/*
 * Plays a named exSprite animation and/or a legacy Animation clip on the sender, and raises
 * OnAnimationDone once every started wait has finished. Each WaitAnimation_Routine bumps
 * m_animCounter, and DoActionImpl ignores new triggers while it is above zero. BreakAnimations is
 * reached by the BreakAnimations message that ActionStopAnimation sends to its sender. It sets
 * m_isBreaked so pending waits end without raising the event.
 */
using System;
using System.Collections;
using UnityEngine;

[ComponentDescription(Name = "Play Animation")]
public class ActionPlayAnimation : ActionBase
{
    public enum PlayType { Play, CrossFade, Blend }

    public string AnimationName = string.Empty;
    public WrapMode AnimationWrapMode = WrapMode.Once;
    public PlayType HowPlay = PlayType.Play;
    public string SpriteAnimationName = string.Empty;
    public bool PlayOnChildren = true;
    public EventPoint OnAnimationDone = new EventPoint();

    private int m_animCounter = 0;
    private bool m_isBreaked = false;

    protected override void DoActionImpl(GameObject sender)
    {
        if(m_animCounter > 0)
        {
            return;
        }

        PlayAnimationForObject(sender);
    }

    private void PlayAnimationForObject(GameObject targetObject)
    {
        m_animCounter = 0;

        exSpriteAnimation spriteAnimation = targetObject.GetComponent<exSpriteAnimation>();
        if(spriteAnimation != null && !string.IsNullOrEmpty(SpriteAnimationName))
        {
            spriteAnimation.Play(SpriteAnimationName);
            // The sprite wait is started whenever the sprite animation plays. The clip wait below
            // is only started when OnAnimationDone has attached actions.
            StartCoroutine(WaitAnimation_Routine(targetObject, delegate { return !spriteAnimation.IsPlaying(SpriteAnimationName); }));
        }

        Animation anim = targetObject.GetComponent<Animation>();
        if (anim != null)
        {
            string clipName = AnimationName;
            // An empty AnimationName falls back to the Animation's default clip; with neither, no
            // clip is played.
            if (string.IsNullOrEmpty(clipName) && anim.clip != null)
                clipName = anim.clip.name;

            if (!string.IsNullOrEmpty(clipName))
            {
                anim[clipName].wrapMode = AnimationWrapMode;
                switch (HowPlay)
                {
                    case PlayType.Play:
                        anim.Play(clipName);
                        break;
                    case PlayType.CrossFade:
                        anim.CrossFade(clipName);
                        break;
                    case PlayType.Blend:
                        anim.Blend(clipName);
                        break;
                    default:
                        break;
                }
                
                if(OnAnimationDone.AttachedActions.Count > 0)
                {
                    try
                    {
                        StartCoroutine(WaitAnimation_Routine(targetObject, delegate { return !anim.IsPlaying(clipName); }));
                    }
                    catch (Exception)
                    {
                        Debug.LogWarning(string.Format("Can't start coroutine for waiting for animation - possible object is inactive [{0}]", gameObject.name));
                    }
                }
            }
        }
    }

    private void BreakAnimations()
    {
        if(m_animCounter > 0)
        {
            m_isBreaked = true;
        }
    }

    private IEnumerator WaitAnimation_Routine(GameObject tagretObject, Func<bool> animationDone)
    {
        m_animCounter++;
        // Waiting to the end of the frame gives the animation a chance to start before IsPlaying
        // is first polled.
        yield return new WaitForEndOfFrame();
        while (!animationDone() && !m_isBreaked)
        {
            yield return null;
        }
        m_animCounter--;
        // Only the last finishing wait raises the event: with a sprite and a clip both waited on,
        // the counter goes 2, 1, 0 and the event fires once.
        if(!m_isBreaked && m_animCounter == 0)
            OnAnimationDone.Raise(tagretObject);
        // The break flag is cleared only when no waits remain, so one break cancels all waits
        // started together.
        if(m_animCounter == 0)
            m_isBreaked = false;
    }
}
