/*
 * When the action runs, each child part of the target flies off in a straight line while spinning.
 * Each part's direction is the previous one turned by a random angle, and each part is destroyed
 * once its position leaves the main camera's pixel rect.
 */
using UnityEngine;
using System.Collections;

[ComponentDescription(Name = "Figure Destruction", WorkingScene = "scene-02")]
public class ActionFigureDestruction : ActionBase
{
	public float PartSpeed = 1250f;
	public float PartRotation = 10f;

	protected override void DoActionImpl(GameObject target)
	{
		Vector3 direction = new Vector3(1f, 1f, 0f);
		foreach (Transform part in target.transform)
		{
			float angle = Mathf.Deg2Rad * UnityEngine.Random.Range(-180f, 180f);
			// A standard 2D rotation of the direction by the angle. Because the direction is
			// overwritten, each part's direction builds on the previous part's.
			float x = -direction.y * Mathf.Sin(angle) + direction.x * Mathf.Cos(angle);
			direction.y = direction.y * Mathf.Cos(angle) + direction.x * Mathf.Sin(angle);
			direction.x = x;
			StartCoroutine(MovePart(part, direction.normalized));
		}
	}

	private IEnumerator MovePart(Transform part, Vector3 direction)
	{
		bool screenOut = false;
		do
		{
			// Yielding first means the part moves starting the frame after the action.
			yield return null;
			part.Translate(direction * PartSpeed * Time.deltaTime, Space.World);
			part.RotateAround(Vector3.forward, PartRotation * Time.deltaTime);
			screenOut = CheckPosition(part.position);
		}
		while (!screenOut);

		Destroy(part.gameObject);
	}

	private bool CheckPosition(Vector3 position)
	{
		// A part counts as gone once its screen point falls outside the main camera's pixel rect.
		Vector3 screenPoint = Camera.mainCamera.WorldToScreenPoint(position);
		if (Camera.mainCamera.pixelRect.Contains(screenPoint))
			return false;
		return true;
	}
}
