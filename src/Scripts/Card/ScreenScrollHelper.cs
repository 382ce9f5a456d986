/*
 * Pages a screen of OtherGameIcon objects sideways. InitializeElements records each icon's
 * position as its base and shows the current page, placing the icons left of their base by the
 * page index times the OtherGamesSceneMaker area width. The touch handlers follow one touch at a
 * time: a short move is a tap, which raycasts and sends OnTap, and a horizontal swipe beyond the
 * threshold turns the page.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(AutoSubscriber))]
public class ScreenScrollHelper : MonoBehaviour
{
    public int PagesCount = 1;
    public bool Enabled = false;
    public float SwipeThreshold = 50.0f;

    private List<Transform> m_elements = new List<Transform>();
    private List<Vector3> m_basePositions = new List<Vector3>();
    private int m_page = 0;

    private bool m_touchDown = false;
    private int m_touchUid;
    private Vector2 m_touchStart;

    public void InitializeElements()
    {
        m_elements.Clear();
        m_basePositions.Clear();
        foreach (OtherGameIcon icon in (OtherGameIcon[])FindObjectsOfType(typeof(OtherGameIcon)))
        {
            m_elements.Add(icon.transform);
            m_basePositions.Add(icon.transform.position);
        }

        m_page = Mathf.Clamp(m_page, 0, PagesCount - 1);
        ShowPage();
    }

    private void ShowPage()
    {
        // On page 2 with an area width of 10, every icon sits 20 units left of its base; destroyed
        // icons are skipped.
        Vector3 offset = new Vector3(m_page * Singleton<OtherGamesSceneMaker>.Instance.Area.width, 0, 0);
        for (int i = 0; i < m_elements.Count; ++i)
        {
            if (m_elements[i] != null)
            {
                m_elements[i].position = m_basePositions[i] - offset;
            }
        }
    }

    [GEvents.EventHandler]
    private void HandleTouchBegan(InputEvents.TouchBegan ev)
    {
        if (!m_touchDown)
        {
            m_touchDown = true;
            m_touchUid = ev.TouchUid;
            m_touchStart = ev.Position;
        }
    }

    [GEvents.EventHandler]
    private void HandleTouchEnded(InputEvents.TouchEnded ev)
    {
        if (!m_touchDown || ev.TouchUid != m_touchUid)
        {
            return;
        }
        m_touchDown = false;

        Vector2 move = ev.Position - m_touchStart;
        // Taps still work while paging is disabled.
        if (move.magnitude <= SwipeThreshold)
        {
            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(ev.Position), out hit))
            {
                hit.collider.SendMessageUpwards("OnTap", SendMessageOptions.DontRequireReceiver);
            }
        }
        else if (Enabled && Mathf.Abs(move.x) > SwipeThreshold)
        {
            // With a threshold of 50, a move of (-80, 10) goes to the next page, but (30, 60) is
            // too long for a tap and too short sideways for a swipe, so it does nothing.
            m_page = Mathf.Clamp(m_page + (move.x < 0 ? 1 : -1), 0, PagesCount - 1);
            ShowPage();
        }
    }
}
