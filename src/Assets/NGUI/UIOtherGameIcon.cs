/*
 * Forwards NGUI drag messages from an icon to the nearest UIOtherGamesPanel above it, but only
 * while IsEnabled is set, so that dragging on an icon scrolls the strip.
 */
using UnityEngine;

public class UIOtherGameIcon : MonoBehaviour
{
	public bool IsEnabled;
	private UIOtherGamesPanel m_panel;

	private UIOtherGamesPanel GetPanel()
	{
		// The parent lookup runs on first use and is cached after that.
		if (m_panel == null)
			m_panel = NGUITools.FindInParents<UIOtherGamesPanel>(gameObject);
		return m_panel;
	}

	private void OnDragStart()
	{
		if (IsEnabled)
			GetPanel().DragStart();
	}

	private void OnDrag(Vector2 delta)
	{
		if (IsEnabled)
			GetPanel().UpdateDrag(delta);
	}

	private void OnDragEnd()
	{
		if (IsEnabled)
			GetPanel().DragEnd();
	}
}
