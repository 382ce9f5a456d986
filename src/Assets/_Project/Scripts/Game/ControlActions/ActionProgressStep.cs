/*
 * Adds a positive Step to progress, removes the size of a negative one (Step -3 removes 3), and
 * ignores zero.
 */
using UnityEngine;

[ComponentDescription(Name = "Progress Step")]
public class ActionProgressStep : ActionBase
{
	public int Step = 1;

	protected override void DoActionImpl(GameObject target)
	{
		if(Step > 0)
		{
			ProgressTextHelper.ProgressAdd.Call(Step);
		}
		else if(Step < 0)
		{
			ProgressTextHelper.ProgressRemove.Call(-(Step));
		}
	}
}
