/*
 * Resolves a display string. Without a holder, Text is the literal result. With a holder, Text is
 * a key, and a missing key logs a warning and yields empty.
 */
using System;

[Serializable]
public class TextReference
{
	public TextHolder HolderReference;
	public string Text = string.Empty;

	public string GetText()
	{
		string resultText = string.Empty;
		if (HolderReference == null)
		{
			resultText = Text;
		}
		else
		{
			if (!string.IsNullOrEmpty(Text))
			{
				resultText = HolderReference.GetText(Text);
				if (resultText == null)
				{
					Logs.LogW("No text [{0}] within holder [{1}]", Text, HolderReference);
				}
			}
		}
		// Callers never receive null.
		return resultText == null ? string.Empty : resultText;
	}
}
