/*
 * Holds position, rotation and scale, and converts them to and from a Transform or a TRS matrix.
 */
using UnityEngine;
using System;

[Serializable]
public class TransformState {
	
	public Vector3 position = Vector3.zero;
	
	public Quaternion rotation = Quaternion.identity;
	
	public Vector3 scale    = Vector3.one;
	
	public TransformState() {
		
	}
	
	public TransformState(Transform tm) {
		transform = tm;
	}
	
	public TransformState(Matrix4x4 m) {
		matrix = m;
	}
	
	public Transform transform {
		set {
			position   = value.position;
			rotation   = value.rotation;
			// Takes the world-space values, using lossyScale for scale.
			scale      = value.lossyScale;
		}
	}
	
	public Matrix4x4 matrix {
		get { 
			return Matrix4x4.TRS(position, rotation, scale);
		}
		set {
            
            // Decomposes the matrix: the column lengths give scale, the normalized z and y columns
            // give the rotation, and column 3 gives the position. Lengths are never negative, so a
            // mirrored matrix comes back with positive scale.
            Vector3 column2 = value.GetColumn(2);
            scale[2] = column2.magnitude;
            column2.Normalize();
            
            Vector3 column1 = value.GetColumn(1);
            scale[1] = column1.magnitude;
            column1.Normalize();
            
            Vector3 column0 = value.GetColumn(0);
            scale[0] = column0.magnitude;
            
            rotation.SetLookRotation(column2, column1);

            position = value.GetColumn(3);
		}
	}
}
