/*
 * Routes trigger entries: a collider tagged "Finish" raises OnTarget, and anything else raises
 * OnCollision.
 */
using UnityEngine;

[ComponentDescription(Name = "Redirect OnTrigger", WorkingScene = "scene-02")]
public class RedirectOnTrigger : ComponentBase
{
	public EventPoint OnTarget = new EventPoint();
	public EventPoint OnCollision = new EventPoint();

	private void OnTriggerEnter(Collider colliderInfo)
	{
		if (colliderInfo.gameObject.tag == "Finish")
			OnTarget.Raise(gameObject);
		else
			OnCollision.Raise(gameObject);
	}
}
