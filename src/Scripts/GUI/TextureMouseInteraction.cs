/*
 * Turns its object into a plane the size of DefaultTexture in pixels, with a matching box
 * collider. It shows OnCursorTexture while the mouse is over it and DefaultTexture after the mouse
 * leaves. It runs in the editor as well, so Awake builds the mesh there too. Nothing is set up
 * without DefaultTexture.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class TextureMouseInteraction : MonoBehaviour, IScreenMouseInteraction
{
	public Material		ElementMaterial;
	public Texture2D	DefaultTexture;
	public Texture2D	OnCursorTexture;

	void IScreenMouseInteraction.HandleMouseEnter()
	{
		renderer.material.mainTexture = OnCursorTexture;
	}

	void IScreenMouseInteraction.HandleMouseLeave()
	{
		renderer.material.mainTexture = DefaultTexture;
	}

	private void Awake()
	{
		Initialize();
	}

	private void Initialize()
	{
		if (DefaultTexture == null)
			return;

		var collider = gameObject.GetOrAddComponent<BoxCollider>();
		collider.size = new Vector3(DefaultTexture.width, DefaultTexture.height, 1.0f);

		gameObject.GetComponent<MeshFilter>().mesh =
				GeomUtils.CreatePlaneMesh(DefaultTexture.width, DefaultTexture.height);
		if (ElementMaterial != null)
		{
			// Play mode sets a per-renderer material copy, while edit mode assigns sharedMaterial
			// instead.
			if (Application.isPlaying)
			{
				renderer.material = new Material(ElementMaterial);
				renderer.material.mainTexture = DefaultTexture;
			}
			else
			{
				renderer.sharedMaterial = new Material(ElementMaterial);
				renderer.sharedMaterial.mainTexture = DefaultTexture;
			}
		}
	}
}
