/*
 * Lets the player aim and throw a snowball along a parabola. In shoot mode, a touch sets the
 * parabola's top, with y kept between BottomBoard and UpperBoard. A row of dots is then drawn
 * along the curve from ParabollaStartPoint. Releasing the touch turns the dot positions into the
 * flight path, destroys the dots and raises OnThrow. SnezhokThrow tweens a new snowball along that
 * path, a target hit ends shoot mode, and a collision stops the flight. Build hands out the
 * Figures in order, one per call.
 */
using UnityEngine;
using System.Collections.Generic;

[UserComponent("ПАРАМЕТРЫ БРОСАЮЩЕГО")]
[ComponentDescription(Name = "Throwing Kid Logic", WorkingScene = "scene-02")]
public class ThrowingKidLogic : ComponentBase, ITouchHelper
{
	public GameObject[] Figures;
	public GameObject Snezhok;
	public GameObject DotObj;
	public Transform ParabollaStartPoint;
	public Transform UpperBoard;
	public Transform BottomBoard;
	[UserProperty("Скорость полета снежка")]
	public float FlySpeed;
	public int DotCount;

	/// <summary>
	/// m_shootMode allows aiming, and m_flyingMode blocks aiming while a throw is in progress.
	/// </summary>
	private bool m_flyingMode;
	private bool m_shootMode;
	private GameObject m_throwingObj;
	private int m_currentFigure;

	public EventPoint OnShowFlyPath = new EventPoint();
	public EventPoint OnThrow = new EventPoint();
	public EventPoint OnFlySnow = new EventPoint();
	public EventPoint OnTarget = new EventPoint();
	public EventPoint OnBuildFigure = new EventPoint();
	public EventPoint OnBuild = new EventPoint();

	public bool isRight = true;

	private List<GameObject> m_dotList = new List<GameObject>();
	private List<Vector3> m_pathFlying = new List<Vector3>();
	private Vector2 m_topVertex = Vector2.zero;

	private void BuildFigure()
	{
		OnBuildFigure.Raise(gameObject);
	}

	private void Build()
	{
		// After the last figure, Build does nothing.
		if (m_currentFigure == Figures.Length)
			return;

		// The event is raised with the figure itself as the sender, not this object.
		OnBuild.Raise(Figures[m_currentFigure]);
		m_currentFigure++;
	}

	private void ShootMode()
	{
		m_shootMode = true;
	}

	[GEvents.EventHandlerAttribute]
	public void OnTouchBegan(InputEvents.TouchBegan ev)
	{
		if (m_flyingMode || !m_shootMode)
			return;

		DrawParabollaWithCalculateTopVertex(ev.Position);
		OnShowFlyPath.Raise(gameObject);
	}

	[GEvents.EventHandlerAttribute]
	public void OnTouchUpdate(InputEvents.TouchUpdated ev)
	{
		if (ev.IsMoved && !m_flyingMode && m_shootMode)
			DrawParabollaWithCalculateTopVertex(ev.Position);
	}

	private void DrawParabollaWithCalculateTopVertex(Vector3 position)
	{
		Vector3 worldPosition = Camera.mainCamera.ScreenToWorldPoint(position);
		// The touch's x is used as is, and y is clamped between the two boards.
		m_topVertex = worldPosition;
		if (worldPosition.y < BottomBoard.position.y)
			m_topVertex.y = BottomBoard.position.y;
		else if (worldPosition.y > UpperBoard.position.y)
			m_topVertex.y = UpperBoard.position.y;

		DrawParabolla();
	}

	[GEvents.EventHandlerAttribute]
	public void OnTouchEnd(InputEvents.TouchEnded ev)
	{
		if (m_flyingMode || !m_shootMode)
			return;

		m_pathFlying.Clear();
		foreach (GameObject dot in m_dotList)
		{
			Vector3 point = dot.transform.position;
			// Path points take this object's z, so the snowball stays in its plane.
			point.z = transform.position.z;
			m_pathFlying.Add(point);
			Destroy(dot);
		}
		m_dotList.Clear();

		m_flyingMode = true;
		OnThrow.Raise(gameObject);
	}

	private void SnezhokThrow()
	{
		m_throwingObj = (GameObject)Instantiate(Snezhok, transform.position, Quaternion.identity);
		// The tween animates a value from 0 to 100 at FlySpeed, and each update puts the snowball
		// at that percentage of the path.
		iTween.ValueTo(m_throwingObj, Utils.Hash("from", 0f, "to", 100f, "speed", FlySpeed, "easetype", iTween.EaseType.linear, "onupdate", "OnFlySnezhokUpdate", "onupdatetarget", gameObject, "oncomplete", "OnFlySnezhokEnd", "force_ignore_physics", true, "oncompletetarget", gameObject));
		OnFlySnow.Raise(gameObject);
	}

	private void OnFlySnezhokUpdate(float value)
	{
		// With no recorded path, the snowball is not moved.
		if (m_pathFlying.Count != 0)
			iTween.PutOnPath(m_throwingObj, m_pathFlying.ToArray(), value / 100f);
	}

	private void OnFlySnezhokEnd()
	{
		m_flyingMode = false;
		Destroy(m_throwingObj);
	}

	private void OnTargetHit()
	{
		if (m_shootMode)
		{
			// Stopping the tween skips OnFlySnezhokEnd, so m_flyingMode is cleared here as well.
			iTween.Stop(m_throwingObj);
			m_flyingMode = false;
			m_shootMode = false;
			OnTarget.Raise(gameObject);
		}
	}

	private void OnCollision()
	{
		if (m_shootMode)
		{
			iTween.Stop(m_throwingObj);
			m_flyingMode = false;
		}
	}

	private void DrawParabolla()
	{
		// The dots span twice the horizontal gap between the start point and the top, so one end
		// lands on the start. For example, a start x of -5, a top x of 0 and DotCount 10 give step
		// 1 and 11 dots from x -5 to 5. isRight makes dot 0 the rightmost point, and otherwise the
		// leftmost.
		float step = 2f * Mathf.Abs(ParabollaStartPoint.position.x - m_topVertex.x) / DotCount;
		float centerX = m_topVertex.x;
		Vector3 koef = GetKoefParabolla();

		if (isRight)
		{
			for (int i = DotCount / 2; i >= -DotCount / 2; i--)
			{
				float x = centerX + i * step;
				float y = koef.x * Mathf.Pow(x, 2f) + koef.y * x + koef.z;
				CreateDot(new Vector3(x, y, 0f), DotCount / 2 - i);
			}
		}
		else
		{
			for (int i = -DotCount / 2; i <= DotCount / 2; i++)
			{
				float x = centerX + i * step;
				float y = koef.x * Mathf.Pow(x, 2f) + koef.y * x + koef.z;
				CreateDot(new Vector3(x, y, 0f), i + DotCount / 2);
			}
		}
	}

	/// <summary>
	/// Expands y = a(x - h)^2 + k, where the top (h, k) is the vertex, with a chosen so the curve
	/// passes through the start point. This gives a = (ys - k)/(h - xs)^2, b = -2ah and c = ys -
	/// a*xs^2 + 2ah*xs.
	/// </summary>
	private Vector3 GetKoefParabolla()
	{
		Vector2 top = m_topVertex;
		Vector2 start = ParabollaStartPoint.position;
		float a = (start.y - top.y) / Mathf.Pow(top.x - start.x, 2f);
		float b = -2f * a * top.x;
		float c = start.y - a * Mathf.Pow(start.x, 2f) + 2f * a * top.x * start.x;
		return new Vector3(a, b, c);
	}

	private void CreateDot(Vector3 position, int number)
	{
		// Dots are made on the first draw and only moved on later redraws, so the dot list keeps
		// its order by number.
		if (number >= m_dotList.Count)
		{
			GameObject dot = (GameObject)Instantiate(DotObj, position, Quaternion.identity);
			Color color = dot.GetComponent<exSprite>().color;
			// Alpha falls along the dot order; with DotCount 10, dot 0 gets 1.3, dot 5 gets 0.65
			// and dot 10 gets 0.
			color.a = Mathf.Abs(((float)number - DotCount) / DotCount) * 1.3f;
			dot.GetComponent<exSprite>().color = color;
			m_dotList.Add(dot);
		}
		else
		{
			m_dotList[number].transform.position = position;
		}
	}
}
