/*
 * Spins its object about the negative Z axis at RotationSpeed degrees per second.
 */
using UnityEngine;

public class LoadingIndicator : MonoBehaviour
{
	public float RotationSpeed = 150.0f;

	private void Update()
	{
		transform.Rotate(-Vector3.forward, Time.deltaTime*RotationSpeed);
	}
}
