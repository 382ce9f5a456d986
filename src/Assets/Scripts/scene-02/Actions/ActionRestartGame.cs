/*
 * Running the action raises a RestartGame event through GEvents, and that event type is declared
 * as requiring a handler.
 */
using UnityEngine;

[ComponentDescription(Name = "Restart Game Action")]
public class ActionRestartGame : ActionBase
{
	protected override void DoActionImpl(GameObject sender)
	{
		GEvents.ActionEvent<RestartGame>.Call(new RestartGame());
	}

	[GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.Required)]
	public class RestartGame : GEvents.ActionEvent<RestartGame>
	{
	}
}
