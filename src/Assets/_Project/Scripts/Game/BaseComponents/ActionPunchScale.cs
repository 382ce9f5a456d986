/*
 * Applies an iTween punch-scale of Amount over PunchTime seconds with the chosen easing to the
 * target object.
 */
using UnityEngine;

[ComponentDescription(Name = "Punch Scale")]
public class ActionPunchScale : ActionBase
{
	public Vector3 Amount = new Vector3(1.5f, 1.5f, 0);
	public iTween.EaseType Easing = iTween.EaseType.easeOutElastic;
	public float PunchTime = 1.0f;
	protected override void DoActionImpl(GameObject target)
	{
		iTween.PunchScale (target, Utils.Hash ("amount", Amount, "time", PunchTime, "easetype", Easing));
	}
}
