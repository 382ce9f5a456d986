/*
 * Scrolls the renderer's main texture by adding Direction times Speed times frame time to its
 * offset every frame, so the surface appears to move. SetSpeed replaces the speed, and Disable and
 * Enable pause and resume scrolling through m_active.
 */
using UnityEngine;

[ComponentDescription(Name = "Area Object Logic (Texture Offset Move)")]
[UserComponent("ПАРАМЕТРЫ СКРОЛЛЕРА БЭКА")]
public class CAreaObjectLogic : ComponentBase
{
	[UserProperty("Скорость скроллирования")]
	public float							Speed;
	// x - (0 - и 1 - ось), y - - (0 - и 1 - ось)
	[UserProperty("Направление скроллирование по X и Y (0 - скроллирование по оси нет)")]
	public Vector2							Direction = new Vector2(0f, 1f);

	private bool 							m_active = true;

	private void Update()
	{
		if (m_active)
		{
			Vector2 Offset = GetComponent<Renderer>().material.GetTextureOffset("_MainTex");
			// Example: Direction (0, 1), Speed 0.5 and a 0.02 s frame move the offset 0.01 along
			// y, and x stays the same.
			Offset.x += Direction.x * Speed * Time.deltaTime;
			Offset.y += Direction.y * Speed * Time.deltaTime;

			GetComponent<Renderer>().material.SetTextureOffset("_MainTex", Offset);
		}
	}

	private void SetSpeed(float value)
	{
		Speed = value;
	}

	private void Disable()
	{
		m_active = false;
	}

	private void Enable()
	{
		m_active = true;
	}
}
