/*
 * On awake, places its object at the main camera's position, offset along world z by the near clip
 * distance plus 0.5.
 */
using UnityEngine;

public class InterfaceLocator : MonoBehaviour
{
	private void Awake()
	{
		Camera cam = Camera.main;
		transform.position = cam.transform.position + new Vector3( 0, 0, cam.nearClipPlane + 0.5f );
	}
	
	void Start()
	{
	
	}
}
