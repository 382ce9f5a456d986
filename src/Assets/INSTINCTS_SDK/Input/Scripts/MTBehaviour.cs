/*
 * Turns multi-touch state changes into an accumulated transform matrix: translation when every
 * touch moved, plus rotation and uniform scaling when exactly two touches are held. Each update
 * first broadcasts PreviewUpdatedTransform, whose Reject callback lets a handler veto it; an
 * accepted result is broadcast as TransformUpdated, a rejected one restores the previous matrix.
 * The previous region, touch count and two-finger vector persist between calls so each update
 * compares against the last. Start publishes an identity transform and adds MTInputState if none
 * exists yet.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(AutoSubscriber))]
public class MTBehaviour : MonoBehaviour
{
	private int m_prevTouchesCount = 0;
	private TransformHelper m_transform = new TransformHelper();
	private Rect m_prevRegion = new Rect();
	private Vector2 m_prevVec = new Vector2();

	public bool DoTranslate = true;
	public bool DoRotate = true;
	public bool DoScale = true;


	void Start()
	{
		m_transform.Matrix = Matrix4x4.identity;

		GEvents.ActionEvent<TransformUpdated>.Call(new TransformUpdated
		{
			CurrentMatrix = m_transform.Matrix,
			DeltaMatrix = Matrix4x4.identity,
		});

		if (MTInputState.I == null)
		{
			gameObject.AddComponent<MTInputState>();
			// the AutoSubscriber subscribed this object's components when enabled: subscribe the added one too
			GetComponent<AutoSubscriber>().enabled = false;
			GetComponent<AutoSubscriber>().enabled = true;
		}

	}

	[GEvents.EventHandler]
	private void HandleTouchingStateChanged(MTInputState.TouchingStateChanged ev)
	{
		UpdateTransform(ev.Touches);
	}

	public static Rect EvaluateRegion(IEnumerable<MTInputState.Touch> touches)
	{
		// An empty sequence leaves both at the infinities, giving a rect at +infinity with width
		// and height of -infinity.
		Vector2 min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
		Vector2 max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);

		foreach (MTInputState.Touch t in touches)
		{
			max = Vector2.Max(t.Position, max);
			min = Vector2.Min(t.Position, min);
		}
		
		return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
	}

	private Vector2 EvaluateVector(IEnumerable<MTInputState.Touch> touches)
	{
		// Returns the first touch's position minus the second's and throws if fewer than two
		// touches are given.
		var e = touches.GetEnumerator();
		
		if (!e.MoveNext())
		{
			throw new BrokenLogicException("There is less than two touches");
		}
		var t1 = e.Current;
		if (!e.MoveNext())
		{
			throw new BrokenLogicException("There is less than two touches");
		}
		var t2 = e.Current;

		return (t1.Position - t2.Position);
	}

	private Vector2 CenterOf(Vector2 p1, Vector2 p2)
	{
		Vector2 dir = p2 - p1;

		// Equals the midpoint (p1 + p2) / 2; for coincident points the normalized vector is zero,
		// so the result is p1.
		return p1 + dir.normalized * dir.magnitude * 0.5f;
	}

	private Vector2 CenterOf(Rect r)
	{
		Vector2 pos = Vector2.zero;
		pos.x = r.x + (r.width / 2f);
		pos.y = r.y + (r.height / 2f);
		return pos;
	}



	private void UpdateTransform(List<MTInputState.Touch> touches)
	{
		Matrix4x4 oldTransform = m_transform.Matrix;
		
		Rect region = EvaluateRegion(touches);

		bool someoneMoved = false;
		bool everyoneMoved = true;
		// A changed count means a finger was added or removed, so the previous region is not
		// comparable and no translation is applied this update.
		if (m_prevTouchesCount != touches.Count)
		{
			someoneMoved = everyoneMoved = false;
		}
		else
		{
			foreach (MTInputState.Touch t in touches)
			{
				someoneMoved |= t.IsMoved;
				everyoneMoved &= t.IsMoved;
			}
		}

		// Translation is the shift of the bounding-box centre, e.g. centres (100,100) then
		// (110,95) give an offset of (10,-5).
		if(everyoneMoved && DoTranslate)
		{
			Vector2 prevCenter = CenterOf(m_prevRegion);
			Vector2 center = CenterOf(region);

			Vector2 delta = center - prevCenter;
			m_transform.ScreenSpaceOffset(delta);
		}
	

		if (touches.Count == 2)
		{

			// List order is the order touches began in MTInputState, not their Index.
			MTInputState.Touch primary = touches[0];
			MTInputState.Touch second = touches[1];

			Vector2 curVec = primary.Position - second.Position;

			bool prMoved = primary.IsMoved;
			bool secMoved = second.IsMoved;

			// Rotate
			if (prMoved || secMoved)
			{
				// Pivot is the region centre when both fingers move, otherwise the finger that
				// stayed still.
				Vector2 center = Vector2.one;
				if (prMoved && secMoved)
				{
					center = CenterOf(region);
				}
				else if (prMoved)
				{
					center = second.Position;
				}
				else
				{
					center = primary.Position;
				}

				bool doRotate = false;
				// m_prevVec is zero on the first update with two touches, so that update only
				// records the vector; angle magnitudes of 0.5 or less are ignored.
				if (DoRotate && m_prevVec != Vector2.zero)
				{
					float angle = MathUtils.AngleBetweenXYVectors(curVec.normalized, m_prevVec.normalized);

					doRotate = Mathf.Abs(angle) > 0.5f;
					if (doRotate)
					{
						m_transform.RotateAroundScreenPoint(center, angle);
					}

				}

				if(DoScale && m_prevVec != Vector2.zero)
				{
					// Scaling always pivots on the region centre, replacing the rotation pivot
					// chosen above.
					center = CenterOf(region);
					// Ratio of finger distances, e.g. 200 then 210 gives 1.05, applied since |1 -
					// 1.05| >= 0.008, while 200 then 201 gives 0.005 and is skipped; m_prevVec is
					// overwritten either way, so skipped changes do not build up.
					float scaling = curVec.magnitude / m_prevVec.magnitude;
					float delta = Mathf.Abs(1f - scaling);

					if (delta >= 0.008f)
					{
						m_transform.UniformScaleAtScreenPoint(center, scaling);
					}
				}

			}

			m_prevVec = curVec;
		}
		else
		{
			m_prevVec = Vector2.zero;
		}

		Matrix4x4 curTransform = m_transform.Matrix;
		// Change from this update alone, so curTransform equals delTransform * oldTransform.
		Matrix4x4 delTransform = curTransform * oldTransform.inverse;

	
		bool newTransformAccepted = true;

		// The flag is read right after Call returns, so only a Reject invoked during the call has
		// any effect; one call is enough to veto.
		GEvents.ActionEvent<PreviewUpdatedTransform>.Call(new PreviewUpdatedTransform
		{
			CurrentMatrix = curTransform,
			DeltaMatrix = delTransform,

			Reject = () =>
			{
				newTransformAccepted = false;
			},
		});

		if (newTransformAccepted)
		{
		GEvents.ActionEvent<TransformUpdated>.Call(new TransformUpdated
		{
			CurrentMatrix = curTransform,
			DeltaMatrix = delTransform,
		});
		}
		else
		{
			// A rejected step leaves the matrix unchanged, but region and touch count below are
			// still recorded.
			m_transform.Matrix = oldTransform;
		}
		
		m_prevRegion = region;
		m_prevTouchesCount = touches.Count;
	}


	[GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
	public class TransformUpdated : GEvents.ActionEvent<TransformUpdated>
	{
		public Matrix4x4 CurrentMatrix;
		public Matrix4x4 DeltaMatrix;
	}

	[GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
	public class PreviewUpdatedTransform : GEvents.ActionEvent<PreviewUpdatedTransform>
	{
		public Matrix4x4 CurrentMatrix;
		public Matrix4x4 DeltaMatrix;
		public System.Action Reject;
	}

	

}
