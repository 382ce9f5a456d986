/*
 * Resolves the TextReference when the action fires and sends the resulting string to the help
 * control as its new text.
 */
using UnityEngine;

[ComponentDescription(Name = "Set Help Text", TargetUnused = true)]
public class ActionSetHelpText : ActionBase
{
	public TextReference Text = new TextReference();
	
	protected override void DoActionImpl(GameObject target)
	{
		GEvents.ActionEvent<HelpControl.SetHelpText>.Call(new HelpControl.SetHelpText
		{
			Text = Text.GetText()
		});
	}
}
