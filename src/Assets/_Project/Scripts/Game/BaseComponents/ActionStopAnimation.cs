/*
 * Stops the assigned Animation and exSpriteAnimation, or the sender's own Animation when neither
 * is assigned. It then tells the sender's components to break any pending animation waits.
 */
using UnityEngine;

[ComponentDescription(Name = "Stop Animation")]
public class ActionStopAnimation : ActionBase
{
    public Animation Animation;
    public exSpriteAnimation SpriteAnimation;

	public bool WaitLastFrame = true;
    protected override void DoActionImpl(GameObject sender)
    {
        bool hasAnims = false;

        if (Animation != null)
        {
            hasAnims = true;
            Animation.Stop();
        }

        if (SpriteAnimation != null)
        {
            hasAnims = true;
            SpriteAnimation.Stop();
        }

        if (!hasAnims)
        {
            Animation anim = sender.GetComponent<Animation>();
            if (anim != null)
                anim.Stop();
        }
		
		// Lets an ActionPlayAnimation on the sender skip its OnAnimationDone; objects without that
		// method ignore the message.
		sender.SendMessage("BreakAnimations", SendMessageOptions.DontRequireReceiver);
    }
}
