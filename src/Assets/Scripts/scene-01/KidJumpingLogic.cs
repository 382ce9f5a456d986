/*
 * Lets the player aim a jump by touch and then flies this object along the aimed arc. While
 * control is active and no flight is running, each touch start or move does three things: it
 * clamps the touched world point into the rectangle formed by the four board transforms, treats
 * that point as the top of the arc, and lays a row of dot objects along a parabola through
 * ParabollaStartPoint. On release, the dot positions become the flight path and the dots are
 * destroyed. Jump then drives iTween.PutOnPath along that path over JumpTime. Landing, hitting a
 * Finish-tagged trigger and restarting each reset some of the shared flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ComponentDescriptionAttribute(Name = "Jumping Kid Logic", WorkingScene = "scene-1")]
public class KidJumpingLogic : ComponentBase, ITouchHelper
{
    public bool isFirst;
    public bool isRight = true;

	public GameObject DotObj;

    public Transform ParabollaStartPoint;
    public Transform UpperBoard;
    public Transform BottomBoard;
    public Transform LeftBoard;
    public Transform RightBoard;

    public float JumpTime;
	public int DotCount;

    /// <summary>
    /// Dot objects are reused between redraws. Index 0 is the rightmost dot when isRight is set and
    /// the leftmost otherwise, and the flight path follows the same order.
    /// </summary>
    private List<GameObject> m_dotList = new List<GameObject>();
    /// <summary>
    /// World positions copied from the dots on release and walked in order during the flight.
    /// </summary>
    private List<Vector3> m_pathFlying = new List<Vector3>();
	
	public EventPoint OnMoveToStartPos = new EventPoint();
	public EventPoint OnJump = new EventPoint();
    public EventPoint OnFly = new EventPoint();
	public EventPoint OnLanding = new EventPoint();
	public EventPoint OnFail = new EventPoint();
    public EventPoint OnShowFlyPath = new EventPoint();
	
	private bool m_flyingMode;
    /// <summary>
    /// The clamped touch point, used as the vertex of the parabola.
    /// </summary>
    private Vector2 m_topVertex = Vector3.zero;
	private bool m_controlActive;
	
	/// <summary>
	/// Position at the moment of the jump. Vector3.zero means no jump has happened yet, and
	/// OnRestartGame uses that to decide whether control comes back.
	/// </summary>
	private Vector3 m_storePosition = Vector3.zero;
    private bool m_showHelp = true;

    private void Activate()
    {
        m_controlActive = true;
	}
	
	private void MoveToStartPos()
    {
		OnMoveToStartPos.Raise(gameObject);
	}

    [GEvents.EventHandler]
    void OnMashaHided(Page.StartTellerIsDone ev)
    {
        if (isFirst)
        {
            OnMoveToStartPos.Raise(gameObject);
        }
    }
	
	[GEvents.EventHandler]
    public void OnTouchBegan(InputEvents.TouchBegan ev)
    {
		// Aiming is ignored during a flight, and also until Activate runs or a restart finds a
		// stored position.
		if (m_flyingMode || !m_controlActive)
        {
			return;
		}
		
		DrawParabollaWithCalculateTopVertex(ev.Position);

        OnShowFlyPath.Raise(gameObject);
    }
	
    [GEvents.EventHandler]
    public void OnTouchUpdate(InputEvents.TouchUpdated ev)
    {
		if (ev.IsMoved && !m_flyingMode && m_controlActive)
        {
			DrawParabollaWithCalculateTopVertex(ev.Position);
		}
	}

	private void DrawParabollaWithCalculateTopVertex(Vector3 pos)
    {
        Vector3 touchPointPos = Camera.main.ScreenToWorldPoint(pos);

		m_topVertex = touchPointPos;
		
		// check if point is out of bounds of screen
		if (touchPointPos.y < BottomBoard.position.y)
        {
			m_topVertex.y = BottomBoard.position.y;
		}
		else if (touchPointPos.y > UpperBoard.position.y)
        {
			m_topVertex.y = UpperBoard.position.y;
		}

		// X is clamped independently of y, so a touch beyond a corner snaps to that board corner.
		if (touchPointPos.x < LeftBoard.position.x)
        {
			m_topVertex.x = LeftBoard.position.x;
		}
		else if (touchPointPos.x > RightBoard.position.x)
        {
			m_topVertex.x = RightBoard.position.x;
		}
		
		DrawParabolla();
	}
	
	[GEvents.EventHandler]
    public void OnTouchEnd(InputEvents.TouchEnded ev)
    {
		// With no dots drawn there is no path, so a release without prior aiming does nothing.
		if (m_flyingMode || !m_controlActive || m_dotList.Count == 0)
        {
			return;
		}

        // hack: скрываем точки, так как, в данной игре это не нужно.
        if (isFirst && m_showHelp)
        {
            // Only the first release on the first kid is consumed this way: the dots go away, no
            // jump starts, and control stays active for the next aim.
            m_showHelp = false;
            foreach (GameObject go in m_dotList)
            {
                Destroy(go);
            }

            m_dotList.Clear();

            return;
        }
		
		m_pathFlying.Clear();
        foreach (GameObject go in m_dotList)
        {
            Vector3 goPos = go.transform.position;
            // The path uses this object's z instead of each dot's z, so the flight stays at the
            // object's depth.
            goPos.z = transform.position.z;
			m_pathFlying.Add(goPos);
            Destroy(go);
        }

		m_dotList.Clear();

		m_flyingMode = true;
		
		m_storePosition = transform.position;
		
		OnJump.Raise(gameObject);
    }
	
	void OnTriggerEnter(Collider colliderInfo)
    {
		if (colliderInfo.gameObject.tag == "Finish")
        {
			// Stopping the tween means OnFlyEnd never runs, so flying mode stays on and input
			// stays blocked until OnRestartGame clears it.
			iTween.Stop(gameObject);
			OnFail.Raise(gameObject);
		}
	}
	
	private void Jump()
    {
        // Tweens a plain 0 to 100 value linearly, and OnFlyUpdate turns it into a path fraction,
        // so the whole path takes JumpTime seconds.
        iTween.ValueTo(gameObject, Utils.Hash("from", 0f, "to", 100f,
                                        "time", JumpTime, "easetype", iTween.EaseType.linear,
                                        "onupdate", "OnFlyUpdate",
                                        "onupdatetarget", gameObject,
                                        "oncomplete", "OnFlyEnd", "force_ignore_physics", true,
                                        "oncompletetarget", gameObject));

		OnFly.Raise(gameObject);
    }

    private void OnFlyUpdate(float value)
    {
        if (m_pathFlying.Count != 0)
        {
            // PutOnPath expects a fraction from 0 to 1; for example, a value of 25 places the
            // object a quarter of the way along the path.
            iTween.PutOnPath(gameObject, m_pathFlying.ToArray(), value / 100f);
        }
    }

    private void OnFlyEnd()
    {
		m_flyingMode = false;
		// Control stays off after landing; only Activate, or a restart with a stored position,
		// turns it back on.
		m_controlActive = false;
		OnLanding.Raise(gameObject);
	}

    [GEvents.EventHandler]
    void OnRestartGame(ActionRestartGame.RestartGame ev)
    {
        iTween.Stop(gameObject);

		if (m_storePosition != Vector3.zero)
        {
			transform.position = m_storePosition;
			m_controlActive = true;
		}
		else
        {
			m_controlActive = false;
		}
		
		m_flyingMode = false;
    }

    private void DrawParabolla()
    {
		// The spacing puts DotCount/2 dots on each side of the vertex, reaching as far as the
		// start point is from it. For example, DotCount 10 with the start 3 units from the vertex
		// gives an offset of 0.6 and 11 dots from vertex.x - 3 to vertex.x + 3. With an odd
		// DotCount, such as 5, the row spans only ±2.4 and falls short of the start point.
		float offset = 2 * Mathf.Abs(ParabollaStartPoint.position.x - m_topVertex.x) / DotCount;
		float dirPointX = m_topVertex.x;
		Vector3 koef = GetKoefParabolla();

        if (isRight)
        {
            // The dot number counts from the rightmost x here and from the leftmost x in the other
            // branch, so dot 0 is always where the flight path begins.
            for (int i=DotCount/2; i>=-DotCount/2; i--)
            {
                float curX = dirPointX + i * offset;
                float curY = koef.x * Mathf.Pow(curX, 2) + koef.y * curX + koef.z;

                CreateDot(new Vector3(curX, curY, transform.position.z), 
                        (DotCount/2 - i));
            }
        }
        else
        {
            for (int i=-DotCount/2; i<=DotCount/2; i++)
            {
                float curX = dirPointX + i * offset;
                float curY = koef.x * Mathf.Pow(curX, 2) + koef.y * curX + koef.z;

                CreateDot(new Vector3(curX, curY, transform.position.z),
                        (i + DotCount/2));
            }
        }
	}
	
	private Vector3 GetKoefParabolla()
    {
        Vector2 p1 = m_topVertex;
        Vector2 p0 = ParabollaStartPoint.position;
		
		// Uses the vertex form through two points, a = (y0 - yv) / (xv - x0)^2, expanded to ax^2 +
		// bx + c. For example, start (0,0) and vertex (2,4) give a = -1, b = 4 and c = 0, so y =
		// -x^2 + 4x, which peaks at (2,4).
		float koef1 = (p0.y - p1.y) / Mathf.Pow(p1.x - p0.x, 2);
        float koef2 = -2 * koef1 * p1.x;
        float koef3 = p0.y - koef1 * Mathf.Pow(p0.x, 2) + 2 * koef1 * p1.x * p0.x;
		
		return new Vector3(koef1, koef2, koef3);
	}

    private void CreateDot(Vector3 position, int number)
    {
        // On the first draw, dots are requested in number order, so each new one lands in the list
        // at index number; later draws only move the existing dots.
        if (number >= m_dotList.Count)
        {
            GameObject newDot = (GameObject)Instantiate(DotObj, position, Quaternion.identity);
            Color col = newDot.GetComponent<exSprite>().color;
            // Alpha fades along the arc: number 0 gets 1.3 and number DotCount gets 0, so with
            // DotCount 10, number 5 gets 0.65.
            col.a = Mathf.Abs((float)(number - DotCount) / DotCount) * 1.3f;
            newDot.GetComponent<exSprite>().color = col;
            m_dotList.Add(newDot);
        }
        else
        {
            m_dotList[number].transform.position = position;
        }
    }
}
