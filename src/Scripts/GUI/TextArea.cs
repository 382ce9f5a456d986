/*
 * Holds a string and copies it into the first child exSpriteFont on each SetText and whenever the
 * object is enabled.
 */
using UnityEngine;

public class TextArea : MonoBehaviour
{
	private string m_text = string.Empty;

	public void SetText(string text)
	{
		m_text = text;
		RefreshText();
	}

	public string GetText()
	{
		return m_text;
	}

	public void RefreshText()
	{
		var textElement = GetComponentInChildren<exSpriteFont>();
		if (textElement != null)
			textElement.text = m_text;
	}

	private void OnEnable()
	{
		RefreshText();
	}
}
