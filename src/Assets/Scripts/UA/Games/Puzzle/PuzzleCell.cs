/*
 * A puzzle tile that can be both dragged and dropped on. Dropping one cell on another swaps their
 * CellIndex values and bind positions, tweens both cells to their new places, and sends
 * CellSwapped once both tweens finish. A drag that ends without a swap tweens the cell back to its
 * bind position, which Start records from where the cell was placed.
 */
using UnityEngine;

public class PuzzleCell : MonoBehaviour
	, IDragDestination
	, IDragSource
{
	public int CellIndex = 0;
	Vector3 	m_bindPosition;

	protected Vector3 BindPosition {
		get {
			return m_bindPosition;
		}
	}

	void Start()
	{
		// Start runs after the creating code has set the shuffled position, so that shuffled slot
		// is what gets captured.
		m_bindPosition = transform.position;
	}

	IDragSource IDragSource.StartDrag ()
	{
		return this;
	}

	void IDragSource.DragPerformed (IDragDestination dst)
	{
		// do not call anything here
	}

	void IDragSource.DragStoped ()
	{
		// we should move to backward position
		System.Action act = () => {};
		MoveToBindPos(act);
	}

	bool IDragDestination.AcceptDrag (IDragSource source)
	{
		// Only another cell may be dropped here.
		if (source is PuzzleCell)
			return true;
		return false;
	}

	bool IDragDestination.PerformDrag (IDragSource source)
	{
		PuzzleCell otherCell = source as PuzzleCell;
		
		// swap indexes
		int idx = otherCell.CellIndex;
		otherCell.CellIndex = this.CellIndex;
		this.CellIndex = idx;
		
		Vector3 bindPos = otherCell.m_bindPosition;
		otherCell.m_bindPosition = this.m_bindPosition;
		this.m_bindPosition = bindPos;

		// Each tween's completion decrements this count, so CellSwapped is sent only when the
		// second move finishes and the solved check sees both cells settled.
		int counter = 2;

		CPuzzleGame.BeginCellSwap.Call(new CPuzzleGame.BeginCellSwap () {
			Cell1 = otherCell,
			Cell2 = this,
		});

		System.Action act = () => 
		{ 
			if (--counter == 0)
			{
				CPuzzleGame.CellSwapped.Call(new CPuzzleGame.CellSwapped() 
                {
				    Cell1 = otherCell,
					Cell2 = this,
				 });
			}
		};

		otherCell.MoveToBindPos(act);
		MoveToBindPos(act);
	
		return true;              
	}

	void Touched()
	{
		CPuzzleGame.NotifyCellPicked.Call(new CPuzzleGame.NotifyCellPicked() { Cell = this });
	}
	
	void MoveToBindPos(System.Action callback)
	{
		// After 0.5 seconds, iTween calls iTweenDone on this object with the callback.
		iTween.MoveTo(gameObject, Utils.Hash("position", m_bindPosition, "time", 0.5f, 
		                                     "oncomplete", "iTweenDone", "oncompletetarget", gameObject, 
		                                     "oncompleteparams", callback));
	}
	
	void iTweenDone(System.Action callback)
	{
		// call operation completed
		callback();
	}
}
