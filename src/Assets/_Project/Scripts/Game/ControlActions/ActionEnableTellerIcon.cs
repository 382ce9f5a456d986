/*
 * Shows or hides the teller icon according to EnableIcon, ignoring the target.
 */
using UnityEngine;

[ComponentDescription(Name = "Enable Teller Icon", TargetUnused = true)]
public class ActionEnableTellerIcon : ActionBase
{
	public bool EnableIcon = true;
	
	protected override void DoActionImpl(GameObject target)
	{
		TellerIcon.EnableIcon.Call(EnableIcon);
	}
}
