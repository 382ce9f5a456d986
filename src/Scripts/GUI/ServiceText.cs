/*
 * Drives a task caption and an optional progress caption through events. SetTaskText writes the
 * task caption, and SetProgressText writes the progress caption. SetProgressText also stores a
 * format that SetDefaultProgress later fills with the processed and total counts. The progress
 * caption is activated only when UseProgressText is set, and the task caption gets a punch
 * rotation each time a page appears.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[RequireComponent(typeof(AutoSubscriber))]
public class ServiceText : MonoBehaviour
{
	public class SetTaskText : GEvents.ActionEvent<SetTaskText>
	{
		public string Text = string.Empty;
	}

	public class SetProgressText : GEvents.ActionEvent<SetProgressText>
	{
		public string FormattedText = string.Empty;
		public string Text = string.Empty;
	}

	public class SetDefaultProgress : GEvents.ActionEvent<SetDefaultProgress>
	{
		public int Total;
		public int Processed;
	}

	public GameObject TaskText;
	public GameObject ProgressText;
	public bool UseProgressText = true;

	/// <summary>
	/// This stays empty until a SetProgressText event brings a format, and SetDefaultProgress only
	/// logs a warning while it is empty.
	/// </summary>
	private string m_progressTextFormat = string.Empty;

	private void Awake()
	{
		if (TaskText != null)
			TaskText.SetActiveRecursively(true);
		if (ProgressText != null)
			ProgressText.SetActiveRecursively(UseProgressText);
	}

	[GEvents.EventHandler]
	private void HandlePageAppear([NotNull] Page.PageAppear ev)
	{
		if (TaskText != null)
			iTween.PunchRotation(TaskText, Vector3.forward*15.0f, 3.0f);
	}

	[GEvents.EventHandler]
	private void HandleSetTaskText([NotNull] SetTaskText ev)
	{
		TaskText.SafeAccessComponent<TextArea>(text => text.SetText(ev.Text));
	}

	[GEvents.EventHandler]
	private void HandleSetProgressText([NotNull] SetProgressText ev)
	{
		m_progressTextFormat = ev.FormattedText;
		// A null Text keeps the current caption and changes only the stored format.
		if (ev.Text != null)
			ProgressText.SafeAccessComponent<TextArea>(text => text.SetText(ev.Text));
	}

	[GEvents.EventHandler]
	private void HandleSetDefaultProgress([NotNull] SetDefaultProgress ev)
	{
		if (string.IsNullOrEmpty(m_progressTextFormat))
		{
			Logs.LogW("Attempt to set default progress text, but formatted isn't specified" +
				" - call ServiceText.SetProgressText with FormattedText property !");
			return;
		}

		try
		{
			// {0} receives Processed and {1} receives Total, so "{0} of {1}" with 3 and 10 gives
			// "3 of 10". A placeholder such as {2} throws FormatException, which is caught below.
			string progressText = string.Format(m_progressTextFormat, ev.Processed, ev.Total);
			ProgressText.SafeAccessComponent<TextArea>(text => text.SetText(progressText));
		}
		catch (FormatException)
		{
			Logs.LogE("Fail to set progress text, because format is invalid [{0}]", m_progressTextFormat);
		}
	}
}
