/*
 * Enables or disables the teller icon and the help icon, each only when its bit is set in Flags.
 */
using System;
using UnityEngine;

[ComponentDescription(Name = "Enable Interface", TargetUnused = true)]
public class ActionEnableInterface : ActionBase
{
	[Flags]
	public enum ElementFlag
	{
		Teller = 1 << 0,
		Help = 1 << 1,
	}
	public ElementFlag Flags = ElementFlag.Teller | ElementFlag.Help;
	public bool Enable = true;

	protected override void DoActionImpl(GameObject target)
	{
		// Bit test: with Flags set to Help only, this is 0 and the teller icon is left as it is.
		if((Flags&ElementFlag.Teller) != 0)
		{
			TellerIcon.EnableIcon.Call(Enable);
		}
		if((Flags&ElementFlag.Help) != 0)
		{
			HelpControl.EnableIcon.Call(Enable);
		}
	}
}
