/*
 * Sends a ProgressReset event with the Processed and Total counts; Total defaults to -1 and is
 * passed through as is.
 */
using UnityEngine;

[ComponentDescription(Name = "Progress Reset")]
public class ActionProgressReset : ActionBase
{
	public int Processed;
	public int Total = -1;

	protected override void DoActionImpl(GameObject target)
	{
		GEvents.ActionEvent<ProgressTextHelper.ProgressReset>.Call (new ProgressTextHelper.ProgressReset
		{
            Processed = Processed, Total = Total
		});
	}
}
