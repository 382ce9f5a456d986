/*
 * Holds rectangles given in world XY and tests whether a screen rectangle overlaps any of them
 * once each is projected through a camera. Selected objects draw their regions with DrawInEditor
 * set as a wire outline plus a translucent fill.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputRegions : MonoBehaviour
{
	public List<Region> Regions = new List<Region>();
	public bool UseIt = true;
	
	[System.Serializable]
	public class Region
	{
		public bool DrawInEditor;
		public Vector2 MinPos = Vector2.zero;
		public Vector2 MaxPos = Vector2.zero;
		public Color EditorColor = Color.green;

		public Rect GetScreenRect(Camera cam)
		{
			
			Vector3 min = cam.WorldToScreenPoint(new Vector3(MinPos.x, MinPos.y, cam.transform.position.z + cam.farClipPlane + 0.1f));
			Vector3 max = cam.WorldToScreenPoint(new Vector3(MaxPos.x, MaxPos.y, cam.transform.position.z + cam.farClipPlane + 0.1f));

			// If the projected max corner lies left of or below the min corner, width or height
			// comes out negative.
			return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
		}
	}

	public bool IsOverlapped(Camera cam, Rect screenRect)
	{
		foreach (Region r in Regions)
		{
			// Returns on the first overlap; an empty Regions list yields false.
			if(MathUtils.RectanglesIsOverlap(r.GetScreenRect(cam), screenRect))
			{
				return true;
			}
		}

		return false;
	}


	private void OnDrawGizmosSelected()
	{

		// UseIt gates only this gizmo drawing; IsOverlapped ignores it.
		if (!UseIt)
		{
			return;
		}

		Regions.ForEach((Region region) =>
		{
			if (region.DrawInEditor)
			{
				Rect r = new Rect(region.MinPos.x, region.MinPos.y, region.MaxPos.x - region.MinPos.x, region.MaxPos.y - region.MinPos.y);
				Color c = region.EditorColor;

				Gizmos.color = c;
				Gizmos.DrawWireCube(new Vector3(r.center.x, r.center.y, transform.position.z), new Vector3(r.width, r.height, 2));
				// Same colour at quarter alpha for the solid fill drawn after the outline.
				c.a = 0.25f;
				Gizmos.color = c;
				Gizmos.DrawCube(new Vector3(r.center.x, r.center.y, transform.position.z), new Vector3(r.width, r.height, 2));
			}

		});

		
	}
}
