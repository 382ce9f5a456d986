/*
 * A paintable target that accepts only the shared dragged colour. A drop with the matching index
 * fades this object and its linked sprites to that colour and disables its collider, so it cannot
 * be painted again. A wrong index shows that colour for two seconds and then returns to white.
 * While enabled, it also listens for the hint event and fades between white and its own target
 * colour.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PaintColorDestination: MonoBehaviour 
	, IDragDestination
{
	public int ColorIndex = 0;
	public List<exSprite> ObjectsToColor = new List<exSprite>();
	
	bool IDragDestination.AcceptDrag (IDragSource source)
	{
		PaintDragableColor colorSource = source as PaintDragableColor;
		if (colorSource == null)
			return false;
		
		return true;
	}

	bool IDragDestination.PerformDrag(IDragSource source)
	{
		PaintDragableColor	colorSource = source as PaintDragableColor;
		Color	newColor = CPaintGame.I.GetColor(colorSource.ColorIndex);
		// For example, dropping colour index 2 on a destination whose ColorIndex is 2 makes this
		// true and the method returns true.
		bool colorIsRight = (this.ColorIndex == colorSource.ColorIndex);

		// Cancels any running hint fade or earlier wrong-colour flash, so two fades don't compete
		// over SetColor.
		StopAllCoroutines();

		if (colorIsRight)
		{
			StartCoroutine(MotionHelper.ChangeColor(gameObject.GetComponent<exSprite>().color, newColor, 0.1f, SetColor));
			this.gameObject.collider.enabled = false;
		}
		else
		{
			StartCoroutine(SetBadColor_Routine(newColor, 0.1f));
		}
		
		return colorIsRight;
	}

	GEvents.ISubscriber 		m_subscriber = null;

	void OnEnable()
	{
		m_subscriber = GEvents.I.Subscribe<CPaintGame.ShowColoredDestination>(
			ev => 
			{
				StopAllCoroutines();
				Color colored = CPaintGame.I.GetColor(ColorIndex);
				// Showing fades from white to the target colour; hiding fades from the target
				// colour back to white.
				Color fillColor = (ev.ShowColored)? Color.white: colored;
				Color finalColor = (ev.ShowColored)? colored: Color.white;

				StartCoroutine(MotionHelper.ChangeColor(fillColor, finalColor, 0.3f, SetColor));
			});
	}

	void OnDisable()
	{
		// Unsubscribing on disable stops a disabled destination from reacting to hints.
		if (m_subscriber != null)
		{
			m_subscriber.Unsubscribe();
			m_subscriber = null;
		}
	}
	
	void Start ()
	{
		Utils.SetupDefaultCollider(gameObject);
		// Null entries are removed so that SetColor's ForEach can assign a colour to each
		// remaining sprite.
		ObjectsToColor.RemoveAll(s => s == null);
	}

	void SetColor(Color color)
	{
		ObjectUtils.SafeAccessComponent<exSprite> (gameObject, sprite =>
		{
			sprite.color = color;
		});
		ObjectsToColor.ForEach(sprite => sprite.color = color);
	}

	IEnumerator SetBadColor_Routine(Color color, float time)
	{
		// Fades in the wrong colour, holds it for two seconds, then fades back to white, 0.1
		// seconds each way.
		StartCoroutine(MotionHelper.ChangeColor(gameObject.GetComponent<exSprite>().color, color, 0.1f, SetColor));
		yield return new WaitForSeconds (2.0f);
		StartCoroutine(MotionHelper.ChangeColor(gameObject.GetComponent<exSprite>().color, Color.white, 0.1f, SetColor));
	}
}
