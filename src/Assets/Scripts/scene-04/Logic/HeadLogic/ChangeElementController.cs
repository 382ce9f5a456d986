/*
 * Lets the player cycle through shuffled candidate elements for five body parts, keyed 0 to 4.
 * ChangeCurrentPart stores the selection of the part being left and restores the one for the part
 * entered. ElementLeft and ElementRight step through the current part's list with wraparound,
 * hiding the old element and showing the new one through events. Each part records whether its
 * shown element is marked isTrue, and once all five are, further steps are ignored.
 */
using UnityEngine;
using System.Collections.Generic;

[ComponentDescription(Name = "Change Element Controller", WorkingScene = "scene-04")]
public class ChangeElementController : ComponentBase
{
	public EventPoint						OnShowElement				= new EventPoint();
	public EventPoint						OnHideElement				= new EventPoint();
	public EventPoint						OnTrueElement				= new EventPoint();
	public EventPoint						OnFalseElement				= new EventPoint();

	[System.Serializable]
	public class BodyElementData
	{
		public GameObject					Element;
		public bool							isTrue;
		public GameObject					Contour;
	}

	public BodyElementData					Head;
	public List<BodyElementData>			Hair;
	public List<BodyElementData>			Eye;
	public List<BodyElementData>			Nose;
	public List<BodyElementData>			Mouth;
	public List<BodyElementData>			Body;

	/// <summary>
	/// Part index 0 to 4 mapped to the shuffled Hair, Eye, Nose, Mouth and Body lists. Any other
	/// part index fails the lookup.
	/// </summary>
	private Dictionary<int, List<BodyElementData>> m_dictElements		= new Dictionary<int, List<BodyElementData>>();
	private int								m_currentPart;
	private bool							m_headActivate;
	/// <summary>
	/// -1 means nothing has been shown for the current part yet, so the first step hides nothing.
	/// </summary>
	private int								m_currentElement			= -1;
	private List<BodyElementData>			m_currentElementList;
	/// <summary>
	/// Whether each part currently shows an element marked isTrue. When no entry is false, element
	/// changes stop.
	/// </summary>
	private List<bool>						m_partState					= new List<bool> {false, false, false, false, false};
	/// <summary>
	/// Last shown element index saved for each part, or -1 if none.
	/// </summary>
	private List<int>						m_elementByPart				= new List<int> {-1, -1, -1, -1, -1};

	private void Start()
	{
		// список всех элементов для изменения на сцене 
		m_dictElements.Add(0, Randomizer.PermutateList(Hair));
		m_dictElements.Add(1, Randomizer.PermutateList(Eye));
		m_dictElements.Add(2, Randomizer.PermutateList(Nose));
		m_dictElements.Add(3, Randomizer.PermutateList(Mouth));
		m_dictElements.Add(4, Randomizer.PermutateList(Body));

		// первоначальный список (в 1 части)
		m_currentElementList = m_dictElements[m_currentPart];
	}

	private void ChangeCurrentPart(int part)
	{
		// Saving before the switch lets a return to a part continue from its last shown element.
		m_elementByPart[m_currentPart] = m_currentElement;

		m_currentPart = part;
		m_currentElementList = m_dictElements[m_currentPart];

		// парт с определенным элементом
		m_currentElement = m_elementByPart[m_currentPart];
	}

	private void ElementLeft()
	{
		if (!m_partState.Contains(false))
		{
			return;
		}

		// On the first step in parts 0 to 3, the head contour is swapped for the head itself. This
		// happens only once.
		if (m_currentPart <= 3 && !m_headActivate)
		{
			Head.Contour.SetActiveRecursively(false);
			Head.Element.SetActiveRecursively(true);
			m_headActivate = true;
		}

		// Example: from -1 the step goes to the last element, and with 3 elements index 0 also
		// wraps to 2.
		int newElement = m_currentElement - 1;
		if (newElement < 0)
		{
			newElement = m_currentElementList.Count - 1;
		}

		// скрытие текущего
		if (m_currentElement >= 0)
		{
			OnHideElement.Raise(m_currentElementList[m_currentElement].Element);
		}

		// активация нового
		BodyElementData r_currentElement = m_currentElementList[newElement];
		if (r_currentElement.Contour != null)
		{
			r_currentElement.Contour.SetActiveRecursively(false);
		}
		OnShowElement.Raise(r_currentElement.Element);

		// Tutorial значения вкл/выкл
		if (r_currentElement.isTrue && !m_partState[m_currentPart])
		{
			// Raised only when the part changes from wrong to correct. OnFalseElement below is
			// raised only from correct to wrong, so repeated choices with the same flag raise
			// neither event.
			OnTrueElement.Raise(gameObject);
		}
		else if (!r_currentElement.isTrue && m_partState[m_currentPart])
		{
			OnFalseElement.Raise(gameObject);
		}

		m_partState[m_currentPart] = r_currentElement.isTrue;

		m_currentElement = newElement;
	}

	private void ElementRight()
	{
		if (!m_partState.Contains(false))
		{
			return;
		}
		
		if (m_currentPart <= 3 && !m_headActivate)
		{
			Head.Contour.SetActiveRecursively(false);
			Head.Element.SetActiveRecursively(true);
			m_headActivate = true;
		}

		int newElement = m_currentElement + 1;
		// Example: with 3 elements, -1 steps to 0 and 2 wraps to 0.
		if (newElement == m_currentElementList.Count)
		{
			newElement = 0;
		}

		// скрытие текущего
		if (m_currentElement >= 0)
		{
			OnHideElement.Raise(m_currentElementList[m_currentElement].Element);
		}

		// активация нового
		BodyElementData r_currentElement = m_currentElementList[newElement];
		if (r_currentElement.Contour != null)
		{
			r_currentElement.Contour.SetActiveRecursively(false);
		}
		OnShowElement.Raise(r_currentElement.Element);

		// Tutorial значения вкл/выкл
		if (r_currentElement.isTrue && !m_partState[m_currentPart])
		{
			OnTrueElement.Raise(gameObject);
		}
		else if (!r_currentElement.isTrue && m_partState[m_currentPart])
		{
			OnFalseElement.Raise(gameObject);
		}

		m_partState[m_currentPart] = r_currentElement.isTrue;

		m_currentElement = newElement;
	}
}
