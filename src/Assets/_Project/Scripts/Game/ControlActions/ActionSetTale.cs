/*
 * Sends the tale text, resolved when the action fires, and its sound to the teller control. With
 * ShowTeller, it then also raises a TaleEvent after the tale is set.
 */
using UnityEngine;

[ComponentDescription(Name = "Set Tale", TargetUnused = true)]
public class ActionSetTale : ActionBase
{
	public TextReference Text = new TextReference();
	public AudioClip TaleSound;
	public bool ShowTeller = false;
	
	protected override void DoActionImpl(GameObject target)
	{
		GEvents.ActionEvent<TellerControl.SetTale>.Call(new TellerControl.SetTale
		{
			TaleSound = TaleSound,
			TaleText = Text.GetText()
		});
		
		if(ShowTeller)
		{
			GEvents.ActionEvent<TellerControl.TaleEvent>.Call(new TellerControl.TaleEvent());
		}
	}
}
