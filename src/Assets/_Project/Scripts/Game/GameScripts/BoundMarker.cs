/*
 * Draws editor gizmo lines through the object's position: vertical, horizontal or both as
 * UsedBounds selects. Each line is 2000 units long in its chosen colour, and nothing is drawn for
 * None.
 */
using UnityEngine;

public class BoundMarker : MonoBehaviour
{
	public enum BoundsType{ None, Vertical, Horizontal, Both };
	public Color VerticalColor = Color.red;
	public Color HorizontalColor = Color.red;
	public BoundsType UsedBounds = BoundsType.Both;
	
	private void OnDrawGizmos()
	{
		if(UsedBounds == BoundsType.Both || UsedBounds == BoundsType.Vertical)
		{
			Gizmos.color = VerticalColor;
			Gizmos.DrawLine(transform.position + new Vector3(0,-1000,0), transform.position + new Vector3(0,1000,0));
		}
		if(UsedBounds == BoundsType.Both || UsedBounds == BoundsType.Horizontal)
		{
			Gizmos.color = HorizontalColor;
			Gizmos.DrawLine(transform.position + new Vector3(-1000,0,0), transform.position + new Vector3(1000,0,0));
		}
	}
}
