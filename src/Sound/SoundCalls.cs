using static GEvents;
using UnityEngine;

public static class SoundCalls
{
	/// <summary>
	/// Play audio clip
	/// </summary>
	public class PlaySingle : FuncEvent<PlaySingle, AudioSource>
	{
		public AudioClip Clip;
		public string Channel = string.Empty;
		/// <summary>
		/// Volume and Repeats default to one full-volume play when left unset.
		/// </summary>
		public float Volume = 1f;
		public int Repeats = 1;
		public System.Action StopedCallback;
	};

	/// <summary>
	/// Get list of channel names
	/// </summary>
	public class GetChannels : GEvents.FuncEvent<GetChannels, string[]> { }

	public class GetChannel : FuncEvent<GetChannel, SoundChannel>
	{
		public string ChannelName;

		/// <summary>
		/// Shorthand that builds the event with only ChannelName set and returns the handler's
		/// result.
		/// </summary>
		public static SoundChannel Call(string channelName)
		{
			return FuncEvent<GetChannel, SoundChannel>.Call(new GetChannel { ChannelName = channelName });
		}
	};

	/// <summary>
	/// Marked as needing a handler, unlike the before and after notifications, which may go
	/// unanswered.
	/// </summary>
	[EventDescription(HandlerRequirement = HandlerRequirementType.Required)]
	public class AddChannel : FuncEvent<AddChannel, SoundChannel>
	{
		public string ChannelName;
	}

	[EventDescription(HandlerRequirement = HandlerRequirementType.Required)]
	public class SetLoudestChannel : ActionEvent<SetLoudestChannel>
	{
		public string ChannelName;

		/// <summary>
		/// Shorthand that raises the event with only ChannelName set.
		/// </summary>
		public static void Call(string channelName)
		{
			ActionEvent<SetLoudestChannel>.Call(new SetLoudestChannel { ChannelName = channelName });
		}
	}

	/// <summary>
	/// Event to be fired when new sound started & if somebody needs more control over AudioSource
	/// </summary>
	[EventDescription(HandlerRequirement = HandlerRequirementType.NotRequired)]
	public class BeforeSoundStarted : ActionEvent<BeforeSoundStarted>
	{
		public string ChannelName;
		public AudioSource Source;
	}

	/// <summary>
	/// Event to be fired after AudioSources became free
	/// </summary>
	[EventDescription(HandlerRequirement = HandlerRequirementType.NotRequired)]
	public class AfterSoundStoped : ActionEvent<AfterSoundStoped>
	{
		public string ChannelName;
		public AudioSource Source;
	}
}
