/*
 * Resolves the TextReference when the action fires and sends the string to ServiceText as the
 * current task text.
 */
using UnityEngine;

[ComponentDescription(Name = "Set Task Text", TargetUnused = true)]
public class ActionSetTaskText : ActionBase
{
	public TextReference Text = new TextReference();
	
	protected override void DoActionImpl(GameObject target)
	{
		GEvents.ActionEvent<ServiceText.SetTaskText>.Call(new ServiceText.SetTaskText
		{
			Text = Text.GetText()
		});
	}
}
