/*
 * Asks the screen fader to run a fade and forwards its callbacks to the three event points. If the
 * fade request throws GEvents.EventRequirementException, the callbacks are raised at once instead.
 */
using UnityEngine;

[ComponentDescription(Name = "Fade Screen", TargetUnused = true)]
public class ActionFadeScreen : ActionBase
{
    public ScreenFader.FadeType FadeType = ScreenFader.FadeType.Out;
	public EventPoint FadeDone = new EventPoint();
	public EventPoint FadeInDone = new EventPoint();
	public EventPoint FadeOutDone = new EventPoint();

    protected override void DoActionImpl(GameObject target)
    {
	    try
	    {
	        GEvents.ActionEvent<ScreenFader.StartFade>.Call(new ScreenFader.StartFade
	        {
	            HowFade = FadeType,
	            FadeDone = delegate
	            {
	                // FadeDone is raised with the target, while the in and out callbacks pass this
	                // component's own gameObject.
	                FadeDone.Raise(target);
	            },
	            FadeInDone = delegate
	            {
	                FadeInDone.Raise(gameObject);
	            },
	            FadeOutDone = delegate
	            {
	                FadeOutDone.Raise(gameObject);
	            }
	        });
	    }
	    catch (GEvents.EventRequirementException)
	    {
	        // Raises the phase events in the order the fade type implies, then FadeDone, so
	        // listeners still continue. For example, OutIn raises FadeOutDone, then FadeInDone.
	        switch (FadeType)
	        {
	            case ScreenFader.FadeType.In:
                    FadeInDone.Raise(gameObject);
	                break;
                case ScreenFader.FadeType.Out:
                    FadeOutDone.Raise(gameObject);
	                break;
                case ScreenFader.FadeType.InOut:
                    FadeInDone.Raise(gameObject);
                    FadeOutDone.Raise(gameObject);
	                break;
                case ScreenFader.FadeType.OutIn:
                    FadeOutDone.Raise(gameObject);
                    FadeInDone.Raise(gameObject);
	                break;
	        }
	        FadeDone.Raise(target);
	    }

    }
}
