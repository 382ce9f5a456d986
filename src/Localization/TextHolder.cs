using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Srore and gives texts by names
/// </summary>
[ComponentDescription(Name = "Text Holder Component")]
public class TextHolder : ComponentBase
{
	/// <summary>
	/// Link to the text asset (file like "*.name")
	/// </summary>
	public TextAsset Text;

	// dictionary of plain text data; key = text identificator, value = actual text
	private Dictionary<string, string> m_text = new Dictionary<string, string>();

	// dictionary of text options(like pack line or color etc.); key = text identificator, value = dict.(key = option name, value = option value)
	private Dictionary<string, Dictionary<string, string>> m_textOptions = new Dictionary<string, Dictionary<string, string>>();

	private string m_currentLineName = string.Empty;
	private string m_currentLineValue = string.Empty;
	// fields for parsing text options
	private bool m_currentPackLine = false;
	private Dictionary<string, string> m_currentOptions;

	/// <summary>
	/// Get text from TextHolder object by name
	/// </summary>
	public static string GetText(GameObject obj, string textName)
	{
		if (obj == null) return string.Empty;

		TextHolder tHolder = obj.GetComponent<TextHolder>();
		if (tHolder == null)
		{
			Logs.LogW("Attempt to get named text '{0}', but TextHolder component not found", textName);
		}
		return tHolder == null ? string.Empty : tHolder.GetText(textName);
	}

	private void Awake()
	{
		Refresh();
	}

	/// <summary>
	/// Re-Parse(Re-Load) current text asset
	/// </summary>
	public void Refresh()
	{
		if (Text != null)
		{
			string source = Text.text;

			// Skip UTF-BOM if exists
			if (source.Length > 0 && (byte)source[0] == 0xff)
			{
				// U+FEFF truncates to byte 0xff, so a leading BOM passes the test above and is cut
				// off.
				source = source.Substring(1);
			}

			ParseText(source);
		}
	}

	/// <summary>
	/// Get array of text keys
	/// </summary>
	public string[] GetAllTextKeys()
	{
		string[] keys = new string[m_text.Count];
		int idx = 0;
		foreach (string key in m_text.Keys)
		{
			keys[idx++] = key;
		}
		return keys;
	}

	/// <summary>
	/// Gets the text with the name specified. Text names are defines in original text. Options are part of text names(if any)
	/// </summary>
	/// <returns>
	/// Returns specified text or null if specified text not exists
	/// </returns>
	/// <param name='p_text_name'>
	/// Text name. For example: text=Hello -> Text name to call is "text"
	/// </param>
	public string GetText(string p_text_name)
	{
		string value = string.Empty;
		if (!m_text.TryGetValue(p_text_name, out value))
		{
			// A missing name gives null here, while the static overload gives an empty string.
			value = null;
		}
		return value;
	}

    /// <summary>
    /// Checks if there is text with the name specified.
    /// </summary>
    public bool HasText(string textName)
    {
        return m_text != null && m_text.ContainsKey(textName);
    }

    /// <summary>
	/// Get the options of defined text.
	/// </summary>
	/// <returns>
	/// Dictionary of options or null if specified text option does not exists
	/// </returns>
	/// <param name='p_text_name'>
	/// Text name. For example: text=Hello -> Text name to call is "text"
	/// </param>
	public Dictionary<string, string> GetTextOptions(string p_text_name)
	{
		Dictionary<string, string> value;
		if (!m_textOptions.TryGetValue(p_text_name, out value))
		{
			value = null;
		}
		return value;
	}
	/// <summary>
	/// Parses the text.
	/// </summary>
	/// <returns>
	/// Success flag
	/// </returns>
	/// <param name='text'>
	/// Text to parse
	/// </param>
	private bool ParseText(string text)
	{
		int offset = 0;
		string line = string.Empty;
		string optSymbol = "%%text";	// text options symbol
		char[] lineSeparator = { '\n', '\r' };

		m_currentLineName = string.Empty;
		m_text.Clear();
		m_textOptions.Clear();

		// NextLine keeps each line's '\n', so blank lines are not empty. Only the end of the text
		// returns an empty string, which also keeps line[0] in range.
		while ((line = NextLine(text, ref offset)) != string.Empty)
		{
			// Skip comments
			if (line[0] == '#')
			{
				// Skip comment lines
			}
			else if (line.Length > optSymbol.Length && line.Substring(0, optSymbol.Length) == optSymbol)
			{	// It is text options
				// A "%%text" header ends the previous entry, so its value is committed before
				// ParseTextOpt replaces the current name. Text before the first header has no name
				// and is dropped.
				if (m_currentLineName != string.Empty)
				{
					m_currentLineValue = m_currentLineValue.TrimEnd(lineSeparator);
					if (!m_text.ContainsKey(m_currentLineName))
						m_text.Add(m_currentLineName, m_currentLineValue);
					else
						Logs.LogE("Text key duplication [{0}]", m_currentLineName);
				}
				m_currentLineValue = string.Empty;
				string opt = line.Substring(optSymbol.Length, line.Length - optSymbol.Length).TrimEnd(lineSeparator);
				opt = opt.TrimStart(new char[] { ' ' });
				ParseTextOpt(opt);
				// Options are stored under the new name; for a repeated name the first header's
				// options are kept.
				if (!m_textOptions.ContainsKey(m_currentLineName))
					m_textOptions.Add(m_currentLineName, m_currentOptions);
			}
			else
			{	// It is just text line
				// With packline the line break becomes one space: "Hello\n" and "world\n" build
				// "Hello world ", since only line breaks are trimmed on commit.
				string format = m_currentPackLine ? string.Format("{0} ", line.TrimEnd('\r', '\n')) : line;
				m_currentLineValue = (m_currentLineValue + format);
			}
		}

		if (!m_text.ContainsKey(m_currentLineName))
		{
			m_text.Add(m_currentLineName, m_currentLineValue.TrimEnd('\r', '\n'));
		}
		else
		{
			Logs.LogE("Text key duplication [{0}]", m_currentLineName);
		}
		return true;
	}

	/// <summary>
	/// Finds next line term(end of line, '\n' char)
	/// </summary>
	/// <returns>
	/// Next line string
	/// </returns>
	/// <param name='text'>
	/// Text to search last line in
	/// </param>
	/// <param name='offset'>
	/// Offset to start search
	/// </param>
	private static string NextLine(string text, ref int offset)
	{
		// Returned lines include their '\n' and any '\r' before it. At the end, offset equals
		// text.Length and an empty string comes back.
		int line_term = text.IndexOf('\n', offset);
		string str = string.Empty;
		if (line_term == (-1))
		{
			str = text.Substring(offset, text.Length - offset);
			offset = text.Length;
		}
		else
		{
			int size = line_term - offset;
			str = text.Substring(offset, size + 1);
			offset = line_term + 1;
		}
		return str;
	}

	/// <summary>
	/// Parses the text options.
	/// </summary>
	/// <param name='opt'>
	/// Options string
	/// </param>
	private void ParseTextOpt(string opt)
	{
		// Reset per header so name and packline never carry over from the previous entry.
		m_currentPackLine = false;
		m_currentLineName = string.Empty;
		m_currentOptions = new Dictionary<string, string>();
		string[] opts = opt.Split(';');
		foreach (string sOpt in opts)
		{
			if (string.IsNullOrEmpty(sOpt))
				continue;
			// Options are "key=value" pairs split on ';', and parts without exactly one '=' are
			// ignored.
			string[] options = sOpt.Split('=');
			if (options.Length != 2)
				continue;
			string optName = options[0].TrimEnd('\r', '\n', ' ').TrimStart(' ');
			string optValue = options[1].TrimEnd('\r', '\n', ' ').TrimStart(' ');
			// Dictionary.Add throws if one header repeats an option name.
			m_currentOptions.Add(optName, optValue);
			switch (optName)
			{
				case "name":
					m_currentLineName = optValue;
					break;
				case "packline":
					m_currentPackLine = (optValue == "true");
					break;
			}
		}
	}
}
