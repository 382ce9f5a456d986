/*
 * Scales Target, or the sender when Target is empty, to TargetScale with iTween, keeping z at 1,
 * and raises OnComplete when the tween ends.
 */
using UnityEngine;

[ComponentDescription (Name = "Scale To")]
public class ActionScaleTo : ActionBase 
{
	public GameObject Target;
	public Vector2 TargetScale = Vector2.one * 2;
	public float ScaleTime = 1.0f;
	public iTween.EaseType EasyType = iTween.EaseType.linear;
	public EventPoint OnComplete = new EventPoint();
	private bool m_inProgress;

	protected override void DoActionImpl (GameObject sender)
	{
		// m_inProgress blocks new triggers until iTween calls OnScaleComplete by name on this
		// object.
		if(m_inProgress)
			return;
		
		m_inProgress = true;
		GameObject scaleTarget = Target == null ? sender : Target;
		iTween.ScaleTo (scaleTarget, 
			Utils.Hash (
				"scale", new Vector3(TargetScale.x, TargetScale.y, 1.0f), 
				"easetype", EasyType, 
				"time", ScaleTime,
				"oncomplete", "OnScaleComplete",
				"oncompletetarget", gameObject,
				"oncompleteparams", gameObject));
	}

	private void OnScaleComplete(GameObject sender)
	{
		m_inProgress = false;
		// The sender passed on is this component's own gameObject, supplied as the oncomplete
		// parameter.
		OnComplete.Raise(sender);
	}
}
