/*
 * Rewinds the default animation clip to its first frame by playing it frozen at time zero, waiting
 * for the end of the frame, then restoring normal speed and stopping it.
 */
using System.Collections;
using UnityEngine;

public class SetToAnimationTime : MonoBehaviour
{
    private IEnumerator Start()
    {
        if (animation != null && animation.clip != null)
        {
            animation[animation.clip.name].speed = 0.0f;
            animation.Play(animation.clip.name);
            animation[animation.clip.name].normalizedTime = 0.0f;
            yield return new WaitForEndOfFrame();
            animation[animation.clip.name].speed = 1.0f;
            animation.Stop();
        }

        yield break;
    }
}
