/*
 * Computes world-space axis-aligned bounds of game objects from their child Renderers, and derives
 * rectangles and camera volumes from them. GetBounds for one object merges renderer bounds,
 * skipping objects marked with ExcludeFromBBox or rejected by the filter. The collection overload
 * merges those per-object results and skips empty ones. The screen-rect helpers delegate to a
 * GetBoundsScreenRect overload that takes a filter, always passing null for it.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public static partial class BoundsEvaluator
{
	/// <summary>
	/// Only the renderer's own game object is checked for the marker, not its parents.
	/// </summary>
	private static bool IsExcludedFromBox(GameObject gameObject) {
		return gameObject.GetComponent<ExcludeFromBBox>()!=null;
	}
	
    public static Bounds GetBounds(GameObject go, Predicate<GameObject> filter) {
		
        // If no renderer qualifies, this default Bounds (zero centre, zero size) is returned.
        Bounds bounds = new Bounds();
		
        bool boundsIsNew = true;
		
		foreach(var renderer in go.GetComponentsInChildren<Renderer>()) {
            if((filter==null || filter(renderer.gameObject)) && !IsExcludedFromBox(renderer.gameObject)) {
				// The first accepted renderer seeds the bounds. Encapsulating into the default
				// Bounds would instead pull the world origin into the result.
				if(boundsIsNew) {
					boundsIsNew = false;
					bounds = renderer.bounds;
				} else {
					bounds.Encapsulate(renderer.bounds);
				}
			}
		}
        return bounds;
    }

    public static Bounds GetBounds(GameObject go) {
		return GetBounds(go, null);
    }
	
    public static Bounds GetBounds(IEnumerable<GameObject> objects) {
		
		Bounds bounds = new Bounds();
		
		bool boundsIsNew = true;
		
		foreach(GameObject go in objects) {
			
			Bounds currentBound = GetBounds(go);
			// An object with no qualifying renderer returns the default Bounds and is skipped. An
			// object whose real bounds equal zero centre and zero size is skipped too.
			if(currentBound == new Bounds()) {
				continue;
			}
			
	        if (boundsIsNew) {
	        	boundsIsNew = false;
				bounds = currentBound;
			} else {
				bounds.Encapsulate(currentBound);
			}
			
		}
		
		// When no object contributes, the result is set explicitly to zero min and max.
		if(boundsIsNew) {
			bounds.SetMinMax(Vector3.zero, Vector3.zero);
		}
		
		return bounds;
    }

    /// <summary>
    /// Lists the eight box corners: the first four at min z, the last four at max z.
    /// </summary>
    private static Vector3[] GetBoxCorners(Vector3 p_min, Vector3 p_max) {
		
		var cornerPoints = new Vector3[] {
			p_min,
			new Vector3 (p_min.x, p_max.y, p_min.z),
			new Vector3 (p_max.x, p_max.y, p_min.z),
			new Vector3 (p_max.x, p_min.y, p_min.z),
			
			p_max,
			new Vector3 (p_min.x, p_max.y, p_max.z),
			new Vector3 (p_max.x, p_min.y, p_max.z),
			new Vector3 (p_min.x, p_min.y, p_max.z)
        };
		
		return cornerPoints;
	}
	
	public static Rect GetBoundsScreenRect(Camera p_camera, IEnumerable<GameObject> objects, float border) {
		Vector2 min, max;
		GetBoundsScreenRect(p_camera, objects, border, null, out min, out max);
		return new Rect(min.x, min.y, max.x-min.x, max.y-min.y);
	}
	
    /// <summary>
    /// Converts to GUI-style coordinates measured from the top of the screen by subtracting min.y
    /// from Screen.height.
    /// </summary>
    public static Rect GetBoundsScreenRectGui(Camera p_camera, IEnumerable<GameObject> objects, float border) {
        Vector2 min, max;
        GetBoundsScreenRect(p_camera, objects, border, null, out min, out max);
        return new Rect(min.x, Screen.height - min.y, max.x - min.x, min.y - max.y);
    }

	public static void GetBoundsScreenRect(Camera p_camera, IEnumerable<GameObject> objects, float border, out Vector2 minPos, out Vector2 maxPos) {
		GetBoundsScreenRect(p_camera, objects, border, null, out minPos, out maxPos);
	}

    /// <summary>
    /// Takes the four viewport corners at the near plane and keeps their x/y extent. Depth spans
    /// the far clip distance, centred at the camera z plus half of it. For example, corners from x
    /// -5 to 5 and y -3 to 3 give centre (0,0) and size (10, 6, far).
    /// </summary>
    public static Bounds GetOrthoCameraBounds(Camera cam)
    {
         
        Vector3 bl = cam.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, cam.nearClipPlane));
        Vector3 br = cam.ViewportToWorldPoint(new Vector3(1.0f, 0.0f, cam.nearClipPlane));
        Vector3 tl = cam.ViewportToWorldPoint(new Vector3(0.0f, 1.0f, cam.nearClipPlane));
        Vector3 tr = cam.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, cam.nearClipPlane));
 
        
        Vector3 [] vec = new Vector3[4] { bl, br, tl, tr };
        Vector2 max = Vector2.one * float.NegativeInfinity;
        Vector2 min = Vector2.one * float.PositiveInfinity;
 
        foreach (var v in vec) {
            if (max.x < v.x) max.x = v.x;
                if (max.y < v.y) max.y = v.y;
                if (min.x > v.x) min.x = v.x;
                if (min.y > v.y) min.y = v.y;
        }
     
        var center = Vector2.Lerp(min, max, 0.5f);
        return new Bounds(new Vector3(center.x, center.y, cam.transform.position.z + cam.farClipPlane / 2), new Vector3(Mathf.Abs(max.x - min.x), Mathf.Abs(max.y-min.y), cam.farClipPlane));
        
    }
}
