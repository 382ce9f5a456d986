/*
 * Runs a narrator icon. Showing a tale grows the icon and opens a text area while the tale's clips
 * play in order on a dedicated speech channel, and hiding shrinks both back. SetTale or
 * SetMultipartTale supplies the tale, and TaleEvent shows, hides or toggles it. Any touch, or the
 * end of the last clip, hides it. ShowTale ignores calls while the icon tween runs, and sizes come
 * from the CustomSizes entry that matches the screen aspect, or else from the public fields.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[RequireComponent(typeof(AutoSubscriber))]
public class TellerControl : MonoBehaviour
{
	public enum TaleEventType
	{
		Show,
		Hide,
		Switch,
	}

	[Serializable]
	public class TalePart
	{
		public AudioClip    Sound;
		public string       Text = string.Empty;
	}

	/// <summary>
	/// One size override for a screen aspect ratio. A negative size in it falls back to the
	/// control's own field.
	/// </summary>
	[Serializable]
	public class ElementsCustomSize
	{
		public bool     UsePosition = false;
		public float    ScreenAspectRatio = 1.0f;
		public float    IconDefaultSize = 1.0f;
		public float    IconGrowSize = 1.0f;
		public float    TaleAreaGrowSize = -1.0f;
		public Vector3  ControlPosition = Vector3.zero;

		/// <summary>
		/// Copies only the three size fields GetElementsSize reads, so it can patch negatives
		/// without changing the list entry.
		/// </summary>
		public ElementsCustomSize Clone()
		{
			return new ElementsCustomSize
					{
						TaleAreaGrowSize = TaleAreaGrowSize,
						IconDefaultSize = IconDefaultSize,
						IconGrowSize = IconGrowSize
					};
		}
	}

	public class TaleEvent : GEvents.ActionEvent<TaleEvent>
	{
		public TaleEventType Event = TaleEventType.Show;
		public Action DoneCallback;

		public static void Show(Action callback = null)
		{
			Call(new TaleEvent { DoneCallback = callback });
		}

		public static void Hide(Action callback = null)
		{
			Call(new TaleEvent { Event = TaleEventType.Hide, DoneCallback = callback });
		}

		public static void Switch(Action callback = null)
		{
			Call(new TaleEvent { Event = TaleEventType.Switch, DoneCallback = callback });
		}
	}

	[GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
	public class TellerStarted : GEvents.ActionEvent<TellerStarted>
	{
	}

	[GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
	public class TellerFinished : GEvents.ActionEvent<TellerFinished>
	{
	}

	[GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.Required)]
	public class SetTale : GEvents.ActionEvent<SetTale>
	{
		public AudioClip TaleSound;
		public string TaleText = string.Empty;
	}

	[GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.Required)]
	public class SetMultipartTale : GEvents.ActionEvent<SetMultipartTale>
	{
		public IEnumerable<TalePart> TaleParts;

		public static void Call(IEnumerable<TalePart> tale)
		{
			Call(new SetMultipartTale { TaleParts = tale });
		}
	}

	/// <summary>
	/// All tale clips play on this channel; Start creates it once as a single-sound channel without
	/// duplicates and with a one-second fade.
	/// </summary>
	public const string TellerSpeechChannel = "TellerSpeech";

	public GameObject TellerIcon;
	public GameObject TaleArea;

	public bool UseSpeechAsLoudestChannel = false;

	public float IconDefaultSize = 0.75f;
	public float IconGrowSize = 1.0f;
	public float TaleAreaGrowSize = 1.0f;
	public float ProcessingTime = 0.5f;
	public float SpeechVolume = 1.0f;

	public List<ElementsCustomSize> CustomSizes = new List<ElementsCustomSize>();

	private bool m_taleIsActive = false;
	/// <summary>
	/// Set when hiding starts, so a clip that stops then ends the chain instead of starting the
	/// next part.
	/// </summary>
	private bool m_stopTaleMode = false;
	/// <summary>
	/// True while the icon tween runs; every ShowTale call in that time, touches included, is
	/// dropped.
	/// </summary>
	private bool m_isProcessed = false;

	/// <summary>
	/// This is the callback of the Show that opened the tale; it runs once on the next completed
	/// hide and is then cleared.
	/// </summary>
	private Action m_currentDoneCallback;
	private List<TalePart> m_tale = new List<TalePart>();

	/// <summary>
	/// Lets Page.StartTellerIsDone fire only after the first completed hide.
	/// </summary>
	private bool m_isFirstTime = true;

	private void Awake()
	{
		if (TaleArea == null || TellerIcon == null)
		{
			Logs.LogE("Taller Control isn't initialized - controlled objects isn't specified ! Check [{0}]",
						gameObject);
			gameObject.SetActiveRecursively(false);
			return;
		}

		// The area starts at zero scale and inactive so the first show grows it from nothing.
		TaleArea.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
		TaleArea.SetActiveRecursively(false);
		TellerIcon.SetActiveRecursively(true);

		float iconScaleFactor = GetIconDefaultSize();
		TellerIcon.transform.localScale = new Vector3(iconScaleFactor, iconScaleFactor, 1.0f);
	}

	private void Start()
	{
		// Only the control that finds the channel missing creates and configures it.
		bool needAddChannel = SoundCalls.GetChannel.Call(TellerSpeechChannel) == null;
		if (needAddChannel)
		{
			SoundChannel channel = GEvents.FuncEvent<SoundCalls.AddChannel, SoundChannel>
					.Call(new SoundCalls.AddChannel { ChannelName = TellerSpeechChannel });
			channel.AllowSoundsDuplication = false;
			channel.IsSingleSound = true;
			channel.FadeOutTime = 1.0f;
		}
	}

	[GEvents.EventHandler]
	private void HandleBeforeSoundStarted([NotNull] SoundCalls.BeforeSoundStarted ev)
	{
		if (ev.ChannelName == TellerSpeechChannel && UseSpeechAsLoudestChannel)
			SoundCalls.SetLoudestChannel.Call(TellerSpeechChannel);
	}

	[GEvents.EventHandler]
	private void HandleAfterSoundStoped([NotNull] SoundCalls.AfterSoundStoped ev)
	{
		if (ev.ChannelName == TellerSpeechChannel && UseSpeechAsLoudestChannel)
			SoundCalls.SetLoudestChannel.Call(string.Empty);
	}

	[GEvents.EventHandler]
	private void HandleSetTale([NotNull] SetTale ev)
	{
		// A single-part tale sets its text at once, because PlayTalePart skips the text of part 0
		// and ShowTale writes it only for tales of two or more parts.
		m_tale = new List<TalePart> { new TalePart { Sound = ev.TaleSound, Text = ev.TaleText } };
		SetTaleText(ev.TaleText);
	}

	[GEvents.EventHandler]
	private void HandleSetMultipartTale([NotNull] SetMultipartTale ev)
	{
		m_tale = new List<TalePart>(ev.TaleParts);
	}

	private void SetTaleText(string text)
	{
		TaleArea.GetComponent<TextArea>().SetText(text);
	}

	[GEvents.EventHandler]
	private void HandleShowTale([NotNull] TaleEvent ev)
	{
		switch (ev.Event)
		{
		case TaleEventType.Hide:
			ShowTale(false, ev.DoneCallback);
			break;
		case TaleEventType.Show:
			ShowTale(true, ev.DoneCallback);
			break;
		case TaleEventType.Switch:
			// Switch uses the target state, so it opens a hidden tale and closes an open one.
			ShowTale(!m_taleIsActive, ev.DoneCallback);
			break;
		}
	}

	[GEvents.EventHandler]
	private void HandleTouchBegan([NotNull] InputEvents.TouchBegan ev)
	{
		ShowTale(false);
	}

	private ElementsCustomSize GetElementsSize()
	{
		// Aspect is width over height; 1024x768 gives 1.333, which matches an entry of 1.33 but
		// not 1.5 (off by 0.167 > 0.1). The first matching entry wins.
		float currentAspect = (float)Screen.width/Screen.height;
		const float eps = 0.1f;

		ElementsCustomSize result = CustomSizes.Find(e => Mathf.Abs(currentAspect - e.ScreenAspectRatio) <= eps);

		// A match is cloned so the fallbacks below don't write into CustomSizes.
		result = result == null ? new ElementsCustomSize
									{
										IconDefaultSize = IconDefaultSize,
										IconGrowSize = IconGrowSize,
										TaleAreaGrowSize = TaleAreaGrowSize
									} : result.Clone();

		// Custom sizes when missing some entries
		if (result.IconDefaultSize < 0.0f)
			result.IconDefaultSize = IconDefaultSize;
		if (result.IconGrowSize < 0.0f)
			result.IconGrowSize = IconGrowSize;
		if (result.TaleAreaGrowSize < 0.0f)
			result.TaleAreaGrowSize = TaleAreaGrowSize;

		return result;
	}

	/// <summary>
	/// Each getter recomputes from the current screen size, so a changed aspect applies on the next
	/// show or hide.
	/// </summary>
	private float GetIconDefaultSize()
	{
		return GetElementsSize().IconDefaultSize;
	}

	private float GetIconGrowSize()
	{
		return GetElementsSize().IconGrowSize;
	}

	private float GetTaleAreaGrowSize()
	{
		return GetElementsSize().TaleAreaGrowSize;
	}

	/// <summary>
	/// Chains parts through each clip's stop callback: in a three-part tale, parts 0 and 1 start
	/// parts 1 and 2, and part 2 ending hides the tale.
	/// </summary>
	private void PlayTalePart(int index)
	{
		TalePart part = m_tale[index];
		if (index > 0)
			SetTaleText(part.Text);

		GEvents.FuncEvent<SoundCalls.PlaySingle, AudioSource>
				.Call(new SoundCalls.PlaySingle
						{
							Channel = TellerSpeechChannel,
							Clip = part.Sound,
							Volume = SpeechVolume,
							StopedCallback = () =>
							{
								if (m_stopTaleMode)
									return;

								if (index == m_tale.Count - 1)
									ShowTale(false);
								else
									PlayTalePart(index + 1);
							}
						});
	}

	public void ShowTale(bool showIt, Action doneCallback)
	{
		// A call asking for the current state, or arriving mid-tween, is dropped and its
		// doneCallback never runs.
		if (m_taleIsActive == showIt || m_isProcessed) return;

		// The area is scaled only when the first part has text; otherwise only the icon animates.
		bool showText = m_tale.Count > 0 && !string.IsNullOrEmpty(m_tale[0].Text);

		// Only the icon tween reports completion, through TransformationComplete, which clears
		// m_isProcessed and then runs callback.
		Action<float, float, Action> process = (iconTargetSize, areaTargetSize, callback) =>
		{
			Action doneCb = () =>
			{
				m_isProcessed = false;
				if (callback != null)
					callback();
			};

			m_isProcessed = true;
			if (showText)
			{
				iTween.ScaleTo(TaleArea, Utils.Hash("scale", new Vector3(areaTargetSize, areaTargetSize, 1.0f),
													"time", ProcessingTime,
													"easetype", iTween.EaseType.easeOutQuad));
			}
			iTween.ScaleTo(TellerIcon, Utils.Hash("scale", new Vector3(iconTargetSize, iconTargetSize, 1.0f),
													"time", ProcessingTime,
													"easetype", iTween.EaseType.easeOutQuad,
													"oncomplete", "TransformationComplete",
													"oncompletetarget", gameObject,
													"oncompleteparams", doneCb));
		};

		m_taleIsActive = showIt;
		if (m_taleIsActive)
		{
			m_stopTaleMode = false;

			GEvents.ActionEvent<TellerStarted>.Call();

			// The show's callback is held until the tale is next hidden, not run when the grow
			// tween ends.
			m_currentDoneCallback = doneCallback;
			TaleArea.SetActiveRecursively(true);
			TalePart talePart = m_tale.Count == 0 ? null : m_tale[0];
			if (m_tale.Count > 1)
				SetTaleText(talePart.Text);

			if (talePart != null)
				PlayTalePart(0);
			process(GetIconGrowSize(), GetTaleAreaGrowSize(), null);
		}
		else
		{
			// Set before the channel request below so the stop callback of the playing clip
			// doesn't continue the tale.
			m_stopTaleMode = true;
			GEvents.FuncEvent<SoundCalls.PlaySingle, AudioSource>
					.Call(new SoundCalls.PlaySingle { Channel = TellerSpeechChannel });
			// After the shrink, the area is deactivated, the show's callback runs before this
			// hide's own, and TellerFinished fires.
			process(GetIconDefaultSize(), 0.0f, () =>
			{
				TaleArea.SetActiveRecursively(false);

				if (m_currentDoneCallback != null)
				{
					Action callback = m_currentDoneCallback;
					m_currentDoneCallback = null;
					callback();
				}
				if (doneCallback != null)
					doneCallback();

				GEvents.ActionEvent<TellerFinished>.Call();

				if (m_isFirstTime)
				{
					m_isFirstTime = false;
					GEvents.ActionEvent<Page.StartTellerIsDone>.Call();
				}
			});
		}
	}

	public void ShowTale(bool showIt)
	{
		ShowTale(showIt, null);
	}

	/// <summary>
	/// iTween calls this by name through oncomplete, with doneCb as its parameter.
	/// </summary>
	[UsedImplicitly]
	private void TransformationComplete([NotNull] Action callback)
	{
		callback();
	}
}
