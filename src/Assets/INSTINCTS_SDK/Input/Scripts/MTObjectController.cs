/*
 * Applies MTBehaviour's gesture matrix to this object's local transform, wrapped by a shift of the
 * initial bounds extents, and vetoes previews whose scale leaves the [MinScaling, MaxScaling]
 * range or whose transformed rect stops covering the initial bounds rect.
 */
using UnityEngine;

[RequireComponent(typeof(AutoSubscriber))]
public class MTObjectController : MonoBehaviour
{
	public Camera ControlledCamera;
	public float MaxScaling = 4f;
	public float MinScaling = 0.2f;

	private float m_initialCameraSize;
	private Matrix4x4 m_preTransform;
	private Bounds m_initialBounds;

	private void Start()
    {
		m_initialBounds = BoundsEvaluator.GetBounds(gameObject);
		// Offset by minus the bounds extents; wrapping the gesture as pre * M * pre.inverse
		// expresses it relative to that shifted origin.
		m_preTransform = Matrix4x4.TRS(new Vector3(-m_initialBounds.extents.x, -m_initialBounds.extents.y, 0), Quaternion.identity, Vector3.one);
	}

	[GEvents.EventHandler]
	private void HandleMTTransformUpdated(MTBehaviour.TransformUpdated ev)
	{
		TransformState tr = new TransformState(m_preTransform * ev.CurrentMatrix * m_preTransform.inverse);

		transform.localPosition = tr.position;
		transform.localRotation = tr.rotation;

		transform.localScale = tr.scale;
	}


	[GEvents.EventHandler]
	private void HandlePreviewMTTransform(MTBehaviour.PreviewUpdatedTransform ev)
	{
		TransformState tr = new TransformState(m_preTransform * ev.CurrentMatrix * m_preTransform.inverse);

		// Only the x scale is checked, e.g. 4.5 with MaxScaling 4 is rejected.
		float k = tr.scale.x;
		if (k > MaxScaling || k < MinScaling)
		{
			ev.Reject();
			return;
		} 

		Rect initialRect = MathUtils.RectFromBounds(m_initialBounds);
		Rect trRect = MathUtils.TransformRect(initialRect, tr.matrix);
		// Rejects when any edge moves inside the initial rect, so the object must keep covering
		// its starting area; e.g. xMin moving from 0 to 5 is rejected.
		if( trRect.xMin > initialRect.xMin
			|| trRect.xMax < initialRect.xMax
			|| trRect.yMin > initialRect.yMin
			|| trRect.yMax < initialRect.yMax)
		{
			ev.Reject();
			return;
		}
	}

}
