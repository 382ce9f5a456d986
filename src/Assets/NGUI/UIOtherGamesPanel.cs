/*
 * Scrolls a horizontal strip of game icons by moving this transform along x, between its starting
 * x and a left bound set by MaxIconIndex. Drags come in through DragStart, UpdateDrag and DragEnd.
 * During a drag, Update samples the position into a VelocityCalculator. On release, the strip
 * eases to the nearest icon slot, offset by inertia. Page buttons jump four icon slots at a time.
 * A scrollbar fades in while moving, and Update keeps its value matched to the position.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIOtherGamesPanel : iTweenHelper
{
	public UIScrollBar Scrollbar;
	/// <summary>
	/// The rightmost x of the strip; scrolling forward moves it left to more negative x.
	/// </summary>
	private float m_initialPosition;
	private OtherGamesPanel2 m_hostPanel;
	private bool m_dragInProgress;
	private VelocityCalculator m_velocity;
	private float m_lastOffset;

	private int IconsPerPage
	{
		get { return 4; }
	}

	private int MaxIconIndex
	{
		// This is how many icon slots the strip can scroll. For example, 7 icons per line give 3,
		// and 4 or fewer give 0, which turns scrolling off.
		get { return Mathf.Max(0, m_hostPanel.IconsPerLine - IconsPerPage); }
	}

	private void Start()
	{
		m_initialPosition = transform.localPosition.x;
		m_hostPanel = NGUITools.FindInParents<OtherGamesPanel2>(gameObject);
		Scrollbar.alpha = 0f;
		Scrollbar.value = 0f;
	}

	public void ResetPosition()
	{
		Vector3 position = transform.localPosition;
		position.x = m_initialPosition;
		transform.localPosition = position;
	}

	private void ShowScrollbar(bool show)
	{
		float from = Scrollbar.alpha;
		float to = show ? 1f : 0f;
		// The fade runs on the shared CoroutineHost, so StopAllCoroutines in DragStart does not
		// cut it short.
		Singleton<CoroutineHost>.Instance.StartCoroutine(MotionHelper.ChangeLinear(from, to, 0.2f, MotionHelper.GetRealtimeDelta(), (float alpha) =>
		{
			Scrollbar.alpha = alpha;
		}));
	}

	public void DragStart()
	{
		StopAllCoroutines();
		m_dragInProgress = true;
		ShowScrollbar(true);
		// The bar size is one page over the page count; for example, 10 icons per line give 3
		// pages and a bar size of 1/3.
		int pages = Mathf.CeilToInt((float)m_hostPanel.IconsPerLine / IconsPerPage);
		Scrollbar.barSize = 1f / pages;
		m_velocity = new VelocityCalculator(0.05f, transform.localPosition.x);
		m_lastOffset = 0f;
	}

	public void UpdateDrag(Vector2 delta)
	{
		StopMotionIfExists();
		float maxPosition = m_initialPosition;
		// With a starting x of 0, MaxIconIndex 3 and IconOffset 170, x is clamped to the range
		// [-510, 0].
		float minPosition = m_initialPosition - MaxIconIndex * m_hostPanel.IconOffset;
		float x = Mathf.Clamp(transform.localPosition.x + delta.x, minPosition, maxPosition);
		transform.localPosition = new Vector3(x, transform.localPosition.y, transform.localPosition.z);
		// Keeps the last nonzero drag direction as a fallback for DragEnd.
		if (delta.x != 0f)
			m_lastOffset = delta.x;
	}

	public void DragEnd()
	{
		m_dragInProgress = false;
		ShowScrollbar(false);

		float velocity = m_velocity.GetVelocity();
		if (velocity == 0f)
			velocity = Mathf.Sign(m_lastOffset) * (m_hostPanel.IconOffset / 2f);
		if (Mathf.Abs(velocity) > 1000f)
			velocity = 1000f * Mathf.Sign(velocity);
		m_velocity = null;

		float inertia = velocity * 0.3f;
		float maxPosition = m_initialPosition;
		float minPosition = m_initialPosition - MaxIconIndex * m_hostPanel.IconOffset;
		float targetX = Mathf.Clamp(transform.localPosition.x + inertia, minPosition, maxPosition);
		// For example, with a starting x of 0 and IconOffset 170, x at -200 and velocity -500 give
		// inertia -150 and targetX -350. That maps to index 2, because the remainder of 10 is
		// under 20, and the strip settles at -340.
		int iconIndex = GetNearestIconIndex(targetX, velocity);

		Vector3 position = transform.localPosition;
		position.x = GetIconPosition(iconIndex);
		// This tween has no completion callback, so the scrollbar was already told to hide above.
		iTween.MoveTo(gameObject, Utils.Hash("position", position, "time", 0.5f, "isLocal", true, "easetype", iTween.EaseType.easeOutCubic, "movetopath", false));
	}

	private void ScrollToIconIndex(int iconIndex, iTween.EaseType easeType = iTween.EaseType.easeInOutCubic)
	{
		StopMotionIfExists();
		Vector3 position = transform.localPosition;
		position.x = GetIconPosition(iconIndex);

		float maxDistance = 600f;
		float distance = (transform.localPosition - position).magnitude;
		if (distance > maxDistance)
			distance = maxDistance;

		float minSpeed = 20f;
		float maxSpeed = 500f;
		// Speed grows with distance, capped at 600; for example, a distance of 300 gives Lerp(20,
		// 500, 0.5) = 260.
		float speed = Mathf.Lerp(minSpeed, maxSpeed, distance / maxDistance);
		iTween.MoveTo(gameObject, Utils.Hash("position", position, "speed", speed, "isLocal", true, "easetype", easeType, "movetopath", false, "oncomplete", "OnTweenComplete", "oncompletetarget", gameObject));
	}

	/// <summary>
	/// iTween calls this through the oncomplete message set in ScrollToIconIndex.
	/// </summary>
	private void OnTweenComplete()
	{
		if (!m_dragInProgress)
			ShowScrollbar(false);
	}

	private void StopMotionIfExists()
	{
		iTween.Stop(gameObject);
	}

	public void ScrollToNextIconsPage()
	{
		int current = GetNearestIconIndex(transform.localPosition.x, 0f);
		// A page is IconsPerPage slots, clamped so it never goes past the last scroll slot.
		int target = Mathf.Min(current + IconsPerPage, MaxIconIndex);
		ScrollToIconIndex(target, iTween.EaseType.easeOutCubic);
		ShowScrollbar(true);
	}

	public void ScrollToPrevIconsPage()
	{
		int current = GetNearestIconIndex(transform.localPosition.x, 0f);
		int target = Mathf.Max(current - IconsPerPage, 0);
		ScrollToIconIndex(target, iTween.EaseType.easeOutCubic);
		ShowScrollbar(true);
	}

	/// <summary>
	/// Casting to int truncates toward zero, which counts the whole slots passed. A leftward
	/// velocity rounds up once more than 20 units into the next slot. Any position right of the
	/// start gives 0.
	/// </summary>
	private int GetNearestIconIndex(float position, float velocity = 0f)
	{
		if (position > m_initialPosition)
			return 0;

		float offset = position - m_initialPosition;
		int index = (int)(offset / m_hostPanel.IconOffset);
		float remainder = Mathf.Abs(offset - index * m_hostPanel.IconOffset);
		index = Mathf.Abs(index);
		if (velocity < 0f && remainder > 20f)
			index++;
		index = Mathf.Clamp(index, 0, MaxIconIndex);
		return index;
	}

	private float GetIconPosition(int iconIndex)
	{
		return m_initialPosition - iconIndex * m_hostPanel.IconOffset;
	}

	private void Update()
	{
		// The velocity is sampled only during a drag, because m_velocity exists only between
		// DragStart and DragEnd.
		if (m_dragInProgress)
			m_velocity.Update(transform.localPosition.x);

		if (Scrollbar.alpha > 0f && MaxIconIndex > 0)
		{
			float start = -m_initialPosition;
			float end = MaxIconIndex * m_hostPanel.IconOffset - m_initialPosition;
			float current = Mathf.Clamp(Mathf.Abs(transform.localPosition.x), start, end);
			// With a starting x of 0 and an end of 510, x at -255 gives 1 - 255/510 = 0.5.
			Scrollbar.value = 1f - Mathf.Abs(end - current) / Mathf.Abs(end - start);
		}
	}

	/// <summary>
	/// Samples the position every m_dt seconds of scaled time. Each sample divides the distance by
	/// the time since the last one, and only samples from the last 0.5 s of real time are kept.
	/// </summary>
	private class VelocityCalculator
	{
		private class DistanceEntry
		{
			public float Timer;
			public float Velocity;
		}

		private float m_dt;
		private float m_previous;
		private float m_calculationPeriod;
		private float m_timer;
		private List<DistanceEntry> m_distances = new List<DistanceEntry>();

		public VelocityCalculator(float dt, float current)
		{
			m_dt = dt;
			m_previous = current;
			m_calculationPeriod = 0.5f;
		}

		public void Update(float value)
		{
			m_timer += Time.deltaTime;
			if (m_timer >= m_dt)
			{
				m_distances.RemoveAll((DistanceEntry d) => Time.realtimeSinceStartup - d.Timer >= m_calculationPeriod);
				DistanceEntry entry = new DistanceEntry { Timer = Time.realtimeSinceStartup, Velocity = (value - m_previous) / m_timer };
				m_distances.Add(entry);
				m_previous = value;
				m_timer = 0f;
			}
		}

		/// <summary>
		/// Averages only the latest run of nonzero samples that share a sign. For example, +100,
		/// -200, -400 reset at -200 and give -300, and zero samples are skipped.
		/// </summary>
		public float GetVelocity()
		{
			m_distances.RemoveAll((DistanceEntry d) => Time.realtimeSinceStartup - d.Timer >= m_calculationPeriod);

			float accum = 0f;
			float prev = 0f;
			int counter = 0;
			foreach (DistanceEntry d in m_distances)
			{
				if (prev != 0f && Mathf.Sign(d.Velocity) != Mathf.Sign(prev))
				{
					counter = 0;
					accum = 0f;
				}
				if (d.Velocity != 0f)
				{
					accum += d.Velocity;
					counter++;
					prev = d.Velocity;
				}
			}
			return counter == 0 ? 0f : accum / counter;
		}
	}
}
