/*
 * The circle that moves during a colour drag. PrepareForSource copies size, position, material and
 * colour index from the swatch. Drag outcomes become teller feedback, PutColor, progress and
 * DropColor events. The circle deactivates itself after a successful drop or when the drag stops,
 * and GetDragableColor reactivates it.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class PaintDragableColor : MonoBehaviour 
	, IDragSource
	, IDragSource2
{
	public int ColorIndex;

	IDragSource IDragSource.StartDrag ()
	{
		return null;
	}
	
	void IDragSource.DragPerformed (IDragDestination dst)
	{
		TellerIcon.IconAction.Good();

		CPaintGame.PutColor.Call(new CPaintGame.PutColor() { IsRight = true });
		// Each correct drop adds one step of progress, and progress completion is what finishes
		// the game.
		ProgressTextHelper.ProgressAdd.Call();
		
		gameObject.SetActiveRecursively(false);
	}
	
	void IDragSource.DragStoped ()
	{
		gameObject.SetActiveRecursively(false);
		CPaintGame.DropColor.Call();
	}

	void IDragSource2.DragRejected ()
	{
		TellerIcon.IconAction.Wrong();
		CPaintGame.PutColor.Call(new CPaintGame.PutColor() { IsRight = false });
	}


	void Awake()
	{
		Mesh m = GeomUtils.CreatePlaneMesh (1, 1);
		ObjectUtils.GetOrAddComponent<MeshFilter>(gameObject).mesh = m;
	}

	// must be called from source before drag
	public void PrepareForSource(PaintColorSource source)
	{
		// The mesh is a 1 by 1 plane, so the scale is the diameter in world units; for example,
		// Radius 38 and DragableCircleScale 0.9 give 68.4.
		float diameter = source.Radius * 2 * CPaintGame.I.DragableCircleScale;
		transform.localScale = new Vector3 (diameter, diameter, 1f);
		transform.position = source.transform.position;
		// Sharing the swatch's material instance makes the dragged circle show the same circle
		// texture.
		renderer.sharedMaterial = source.renderer.material;
		ColorIndex = source.ColorIndex;
	}
}
