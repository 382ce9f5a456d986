/*
 * Any trigger entering this object's trigger, whatever its tag, raises OnDestruct with this object
 * as the sender.
 */
using UnityEngine;

[ComponentDescription(Name = "Figure Logic", WorkingScene = "scene-02")]
public class FigureLogic : ComponentBase
{
	public EventPoint OnDestruct = new EventPoint();

	private void OnTriggerEnter(Collider colliderInfo)
	{
		OnDestruct.Raise(gameObject);
	}
}
