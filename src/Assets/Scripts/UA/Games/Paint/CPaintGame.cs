/*
 * Runs a colour-dragging game. It maps colour indexes to Colors entries, builds circle textures
 * for colour sources, and hands out one shared PaintDragableColor that each drag reuses. When the
 * start narration ends, it briefly shows every destination in its target colour as a hint, and the
 * first TakeColor cancels that hint. TakeColor, PutColor and DropColor events are forwarded to
 * inspector EventPoints. Progress completion raises OnDone half a second later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



[UserComponent, RequireComponent(typeof(AutoSubscriber))]
public class CPaintGame: ComponentBase
{
	public Material ColorMaterial;
	public List<ColorEntry> Colors = new List<ColorEntry>();
	
	public class TakeColor: GEvents.ActionEvent<TakeColor> {}
	public class PutColor: GEvents.ActionEvent<PutColor> 
	{
		public bool IsRight = false;
	}
	public class DropColor: GEvents.ActionEvent<DropColor> {}
	public class ShowColoredDestination: GEvents.ActionEvent<ShowColoredDestination>
	{
		public bool ShowColored = false;

		public static void Call(bool showColored)
		{
			GEvents.ActionEvent<ShowColoredDestination>.Call (new ShowColoredDestination() { ShowColored = showColored });
		}
	}

	
	[HideInInspector]
	public EventPoint 	OnTakeColor = new EventPoint();
	[HideInInspector]
	public EventPoint 	OnPutColorRight = new EventPoint();
	[HideInInspector]
	public EventPoint 	OnPutColorWrong = new EventPoint();
	[HideInInspector]
	public EventPoint 	OnDropColor = new EventPoint();
	[HideInInspector]
	public EventPoint 	OnDone = new EventPoint();
	[HideInInspector]
	public EventPoint 	OnHintDone = new EventPoint();
	
	static CPaintGame m_instance = null;

	/// <summary>
	/// Finds the scene instance on first access and caches it, and returns null if there is none. A
	/// destroyed instance compares equal to null, so the lookup then runs again.
	/// </summary>
	public static CPaintGame I
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = (CPaintGame)FindObjectOfType(typeof(CPaintGame));
			}
			return m_instance;
		}
	}
	
	public Color CircleBorderColor = new Color32(90, 177, 214, 255);
	public float CircleBorderWidth = 0.2f;
	public float DragableCircleScale = 0.9f;

	[UserProperty(Description = "Colored Hint Time")]
	public float	ShowHintTime = 2.0f;

	PaintDragableColor m_dragableColor = null;

	bool m_hintInProgress = false;

	IEnumerator ShowColored_HintRoutine()
	{
		m_hintInProgress = true;
		// A ShowHintTime of zero or less skips the coloured flash but still raises OnHintDone.
		if (ShowHintTime > 0)
		{
			ShowColoredDestination.Call(true);
			yield return new WaitForSeconds(ShowHintTime);
			ShowColoredDestination.Call(false);
		}

		OnHintDone.Raise(gameObject);
		m_hintInProgress = false;
	}

	public Color GetColor(int index)
	{
		// Matches on the entry's Index field, not its list position, and takes the first match if
		// indexes repeat. An unknown index gives black; for example, index 5 with entries 0 to 3
		// returns Color.black.
		ColorEntry entry = Colors.Find(c => c.Index == index);
		return (entry != null ? entry.Color : Color.black);
	}

	public Texture2D CreateCircleTexture (int colorIndex)
	{
		// Builds a 128-pixel radial texture in the colour for colorIndex, with the configured
		// border width and colour.
		return Tools.TextureGenerator.CreateRadialTextureWithSharpBorder(128, GetColor(colorIndex), CircleBorderWidth, CircleBorderColor, false, false);
	}

	public IDragSource GetDragableColor(PaintColorSource colorSource)
	{
		if (m_dragableColor == null)
		{
			// The object is created once and reused for every drag, so only one dragged colour
			// exists at a time.
			m_dragableColor = new GameObject("Dragable Color", typeof(PaintDragableColor)).GetComponent<PaintDragableColor>();
		}

		// It is reactivated here because the dragged colour deactivates itself whenever a drag
		// ends.
		m_dragableColor.gameObject.SetActiveRecursively(true);
		m_dragableColor.PrepareForSource(colorSource);

		return m_dragableColor;

	}

	[Serializable]
	public class ColorEntry
	{
		public int Index;
		public Color Color;
	}

	IEnumerator FinalizeGame_Routine()
	{
		yield return new WaitForSeconds(0.5f);
		OnDone.Raise(gameObject);
	}
	
	// events
	[GEvents.EventHandler]
	private void HandleStartTellerDone(Page.StartTellerIsDone ev)
	{
		StartCoroutine(ShowColored_HintRoutine());
	}
	
	[GEvents.EventHandler]
	private void HandleProgressDone(ProgressTextHelper.ProgressDone ev)
	{
		StartCoroutine(FinalizeGame_Routine());
	}
	
	[GEvents.EventHandler]
	private void HandleTakeColor(TakeColor ev)
	{
		if (m_hintInProgress)
		{
			// Taking a colour during the hint stops the hint early and fades the destinations back
			// to uncoloured. In that case OnHintDone is not raised.
			StopAllCoroutines();
			ShowColoredDestination.Call(false);
			m_hintInProgress = false;
		}
		
		OnTakeColor.Raise(gameObject);
	}

	[GEvents.EventHandler]
	private void HandlePutColor(PutColor ev)
	{
		if (ev.IsRight)
			OnPutColorRight.Raise(gameObject);
		else
			OnPutColorWrong.Raise(gameObject);
	}

	[GEvents.EventHandler]
	private void HandleDropColor(DropColor ev)
	{
		OnDropColor.Raise(gameObject);
	}
}
