/*
 * Sends an icon action of the chosen type to the teller icon, with a flag saying whether it should
 * play its sound.
 */
using UnityEngine;

[ComponentDescription(Name = "Teller Icon", TargetUnused = true)]
public class ActionTellerIcon : ActionBase
{
	public TellerIcon.IconActionType ActionType;
	public bool PlaySound = true;
	
	protected override void DoActionImpl(GameObject target)
	{
		GEvents.ActionEvent<TellerIcon.IconAction>.Call(new TellerIcon.IconAction
		{
			Action = ActionType,
			PlaySound = PlaySound
		});
	}
}
