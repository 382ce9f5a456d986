/*
 * Accumulates one matrix that maps local points to screen. Rotation and uniform scaling happen
 * around a screen point converted to local space; offsets apply in screen space. LocalPoint uses
 * the inverse of the current matrix, so every call depends on the operations applied before it.
 */
using UnityEngine;

public class TransformHelper
{
    Matrix4x4 m_matrix  = Matrix4x4.identity;
    
    public Vector2 LocalPoint(Vector2 screenPoint) {
        return Matrix.inverse.MultiplyPoint(screenPoint);
    }

    /// <summary>
    /// Conjugating T(p)·R·T(-p) about the local point and multiplying it on the right keeps that
    /// screen point fixed while turning the rest around it.
    /// </summary>
    public void RotateAroundScreenPoint (Vector2 screenPoint, float angle)
    {
        var point = LocalPoint(screenPoint);
        var matrixW = Matrix4x4.TRS(point, Quaternion.identity, Vector3.one);
        var matrixW_1 = Matrix4x4.TRS(-point, Quaternion.identity, Vector3.one);

        var rot = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(angle, Vector3.forward), Vector3.one);
        var m = matrixW * rot * matrixW_1;
        m_matrix = (m_matrix * m);
    }       
	
	/// <summary>
	/// Only x and y are scaled; z stays at 1.
	/// </summary>
	public void UniformScaleAtScreenPoint(Vector2 screenPoint, float scale) {
		var point = LocalPoint(screenPoint);
        var matrixW = Matrix4x4.TRS(point, Quaternion.identity, Vector3.one);
        var matrixW_1 = Matrix4x4.TRS(-point, Quaternion.identity, Vector3.one);

		var localScale = Vector3.one;
		localScale.x = scale;
		localScale.y = scale;
        var scaleMat = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, localScale);
        var m = matrixW * scaleMat * matrixW_1;
        m_matrix = (m_matrix * m);
	}

    public void ScreenSpaceOffset(Vector2 offset) {
        var m = Matrix4x4.TRS(new Vector3(offset.x, offset.y, 0), Quaternion.identity, Vector3.one);
        // Multiplying on the left applies the shift after the existing transform, so it moves the
        // result in screen pixels.
        m_matrix = (m * m_matrix);
    }

    public Matrix4x4 Matrix {
        set {
            m_matrix = value;
        }

        get {
            return m_matrix;
        }
    }



}
