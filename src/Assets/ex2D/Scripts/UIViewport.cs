/*
 * Each frame, fits this camera's viewport to the screen area between two corner transforms as seen
 * by the source camera, which is the main camera by default.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
[RequireComponent(typeof(Camera))]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	Camera mCam;

	void Start ()
	{
		mCam = camera;
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate ()
	{
		if (topLeft != null && bottomRight != null)
		{
			Vector3 p0 = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 p1 = sourceCamera.WorldToScreenPoint(bottomRight.position);

			// On a 1000x500 screen with corners at (100,400) and (300,100), this gives x 0.1, y
			// 0.2, width 0.2 and height 0.6, and a size of fullSize × 0.6.
			Rect rect = new Rect(p0.x / Screen.width, p1.y / Screen.height,
				(p1.x - p0.x) / Screen.width, (p0.y - p1.y) / Screen.height);

			float s = fullSize * rect.height;

			if (rect != mCam.rect) mCam.rect = rect;
			if (mCam.orthographicSize != s) mCam.orthographicSize = s;
		}
	}
}
