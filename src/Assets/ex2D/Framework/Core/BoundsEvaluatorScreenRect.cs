/*
 * Projects each object's world bounds through the camera and returns the enclosing screen
 * rectangle, padded by a border.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static partial class BoundsEvaluator
{
	// Screen rect of the objects' bounds (filtered renderers), widened by border pixels on each side.
	public static void GetBoundsScreenRect(Camera p_camera, IEnumerable<GameObject> objects, float border, Predicate<GameObject> filter, out Vector2 minPos, out Vector2 maxPos) {
		minPos = Vector2.one * float.PositiveInfinity;
		maxPos = Vector2.one * float.NegativeInfinity;
		foreach(GameObject go in objects) {
			Bounds bounds = GetBounds(go, filter);
			// A default Bounds (zero center and size) counts as nothing to measure, so the object
			// is skipped.
			if(bounds == new Bounds()) {
				continue;
			}
			foreach(Vector3 corner in GetBoxCorners(bounds.min, bounds.max)) {
				Vector3 p = p_camera.WorldToScreenPoint(corner);
				minPos = Vector2.Min(minPos, new Vector2(p.x, p.y));
				maxPos = Vector2.Max(maxPos, new Vector2(p.x, p.y));
			}
		}
		// If min is still above max, no object counted, and both corners become zero with no
		// border added.
		if(minPos.x > maxPos.x) {
			minPos = maxPos = Vector2.zero;
			return;
		}
		minPos -= Vector2.one * border;
		maxPos += Vector2.one * border;
	}
}
