/*
 * Helpers for 2D rectangles and vectors. Rectangles are handled as corner lists: corners are
 * produced, transformed or combined, and reduced back to an axis-aligned rectangle by taking their
 * min and max.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class MathUtils
{
    /// <summary>
    /// Writes the corners (x,y), (x+w,y), (x+w,y+h), (x,y+h) into p_result from p_offset onward, so
    /// p_offset+3 must be inside the array.
    /// </summary>
    public static void RectVertices(Rect p_rect, Vector2[] p_result, int p_offset)
    {
        p_result[p_offset] = new Vector2(p_rect.x, p_rect.y);
        p_result[p_offset + 1] = new Vector2(p_rect.x + p_rect.width, p_rect.y);
        p_result[p_offset + 2] = new Vector2(p_rect.x + p_rect.width, p_rect.y + p_rect.height);
        p_result[p_offset + 3] = new Vector2(p_rect.x, p_rect.y + p_rect.height);
    }

    public static Vector2[] RectVertices(Rect p_rect)
    {
        var vertices = new Vector2[4];
        RectVertices(p_rect, vertices, 0);
        return vertices;
    }

    /// <summary>
    /// With no points, min and max stay at the opposite infinities.
    /// </summary>
    private static Rect RectOfPointsCloud(IEnumerable<Vector2> p_points)
    {
        var max = Vector2.one * float.NegativeInfinity;
        var min = Vector2.one * float.PositiveInfinity;

        foreach (Vector2 vertex in p_points)
        {
            if (max.x < vertex.x) max.x = vertex.x;
            if (max.y < vertex.y) max.y = vertex.y;
            if (vertex.x < min.x) min.x = vertex.x;
            if (vertex.y < min.y) min.y = vertex.y;
        }

        return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }

    public static Rect CombineRects(Rect p_r1, Rect p_r2)
    {
        var vertices = new Vector2[8];
        RectVertices(p_r1, vertices, 0);
        RectVertices(p_r2, vertices, 4);
        return RectOfPointsCloud(vertices);
    }

	/// <summary>
	/// Only zero width or zero height counts as empty; a negative size does not.
	/// </summary>
	public static bool IsEmptyRect(Rect r) {
		return r.width == 0 || r.height == 0;
	}

	/// <summary>
	/// Corner containment alone misses crossing shapes, which the final interval test catches. For
	/// a bar (0,4,10,2) and a bar (4,0,2,10), no corner lies inside the other rectangle, yet
	/// 0&lt;6, 4&lt;10, 4&lt;10 and 0&lt;6 give true.
	/// </summary>
	public static bool RectanglesIsOverlap(Rect r1, Rect r2) {
		foreach (var iter in RectVertices(r1)){
			if (r2.Contains(iter)) {
				return true;
			}
		}
		
		foreach (var iter in RectVertices(r2)){
			if (r1.Contains(iter)) {
				return true;
			}
		}
		
		return r1.xMin < r2.xMax && r2.xMin < r1.xMax && r1.yMin < r2.yMax && r2.yMin < r1.yMax;
	}

	public static Vector2 V2FromV3(this Vector3 v) {
		return new Vector2(v.x, v.y);
	}

	/// <summary>
	/// Gives a signed angle in degrees. The sign comes from the z side of the cross product of v1
	/// and the direction from v2 to v1. The result is 0 when that direction has almost no x/y part.
	/// </summary>
	public static float AngleBetweenXYVectors( Vector3 v1, Vector3 v2) {
		var eps = 0.0001f;
		var v3 = (v1 - v2).normalized;
		if(Mathf.Abs(v3.x) < eps && Mathf.Abs(v3.y) < eps) {
			return 0f;
		}

		var crossVector = Vector3.Cross(v1, v3).normalized;
		var delta = (Vector3.Dot(crossVector, Vector3.forward) > 0) ? 1 : -1;

		var dot = Vector3.Dot(v1.normalized, v2.normalized);
		// The dot product is clamped to [-1,1] so rounding cannot push Acos outside its domain and
		// produce NaN.
		dot = dot > 1 ? 1 : (dot < -1 ?  -1 : dot);
		var angle = Mathf.Acos(dot) * delta;

		return Mathf.Rad2Deg * angle;
	}

	/// <summary>
	/// Transforms the four corners and returns their bounding rectangle, so a rotation enlarges the
	/// result.
	/// </summary>
	public static Rect TransformRect(Rect r, Matrix4x4 m) {
		var corners = new Vector2[4];
		RectVertices(r, corners, 0);
		for(int i=0; i<corners.Length; i++) {
			corners[i] = V2FromV3(m.MultiplyPoint(corners[i]));
		}
		return RectOfPointsCloud(corners);
	}
	
	/// <summary>
	/// Uses only the x/y of the Bounds' size and centre; z is dropped.
	/// </summary>
	public static Rect RectFromBounds(Bounds b) {
		return new Rect(0,0, b.size.x, b.size.y) {
			center = b.center
		};
	}
}
