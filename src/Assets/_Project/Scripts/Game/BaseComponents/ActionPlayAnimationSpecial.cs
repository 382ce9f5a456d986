/*
 * Plays one legacy Animation clip on the sender at a set speed, optionally backward, and raises
 * OnAnimationDone when it stops playing. animCounter counts pending waits and blocks new triggers
 * until they finish. Unlike ActionPlayAnimation, it has no break flag, so a wait can only end when
 * the clip stops.
 */
using System;
using System.Collections;
using UnityEngine;

[ComponentDescription(Name = "Play Animation Special")]
public class ActionPlayAnimationSpecial : ActionBase
{
    public string AnimationName = string.Empty;
	public WrapMode AnimationWrapMode;
	public float Speed = 1.0f;
	public bool Rewind;
	public EventPoint OnAnimationDone = new EventPoint();

	private int animCounter = 0;

    protected override void DoActionImpl(GameObject sender)
    {
		if(animCounter > 0)
		{
			return;
		}
		
		PlayAnimationForObject(sender);
    }

    private void PlayAnimationForObject(GameObject targetObject)
    {
		animCounter = 0;
		
        Animation anim = targetObject.GetComponent<Animation>();
        if (anim != null)
        {
            string clipName = AnimationName;
            if (string.IsNullOrEmpty(clipName) && anim.clip != null)
                clipName = anim.clip.name;

            if (!string.IsNullOrEmpty(clipName))
            {
				// Rewind plays backward from the end: speed becomes negative and time starts at
				// the clip length. With Speed 2, a 3 second clip starts at 3 and runs at -2.
				if(Rewind)
				{
					anim[clipName].speed = -Speed;
					anim[clipName].time = anim[clipName].length;
				}
				else
				{
					anim[clipName].speed = Speed;
				}
                anim[clipName].wrapMode = AnimationWrapMode;
                anim.Play(clipName);
	            StartCoroutine(WaitAnimation_Routine(targetObject, delegate { return !anim.IsPlaying(clipName); }));
            }
        }
    }

    private IEnumerator WaitAnimation_Routine(GameObject tagretObject, Func<bool> animationDone)
    {
        animCounter++;
        yield return new WaitForEndOfFrame();
        while (!animationDone())
        {
            yield return null;
        }
        animCounter--;

		// The event is raised only when the last pending wait ends.
		if(animCounter == 0)
        	OnAnimationDone.Raise(tagretObject);
    }
}
