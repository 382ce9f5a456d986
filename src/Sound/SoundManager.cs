/*
 * Routes SoundCalls events to SoundChannel components on this object or its children, matching by
 * ChannelName; the first match wins. The handlers are marked with GEvents.EventHandler, and
 * RequireComponent keeps an AutoSubscriber on the same object.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(AutoSubscriber))]
public class SoundManager : MonoBehaviour
{
	/// <summary>
	/// The Volume2 given to every other channel, unless it ignores the loudest, when one channel is
	/// made loudest.
	/// </summary>
	public float AttenuationFactor = 0.15f;
	/// <summary>
	/// Only read in this class, so it stays 1.
	/// </summary>
	private float m_overallVolume = 1f;

	private SoundChannel FindNamedChannel(string channelName)
	{
		return Array.Find(GetComponentsInChildren<SoundChannel>(), (SoundChannel c) => { return c.ChannelName == channelName; });
	}

	[GEvents.EventHandler]
	private AudioSource HandlePlaySound(SoundCalls.PlaySingle ev)
	{
		AudioSource source = null;
		// A missing or unknown channel returns null.
		if (string.IsNullOrEmpty(ev.Channel))
		{
			Debug.LogWarning("Call SoundCalls.PlaySingle, but channel isn't specified !");
		}
		else
		{
			SoundChannel channel = FindNamedChannel(ev.Channel);
			if (channel == null)
			{
				Debug.LogWarning(Logs.Fmt("Named sound channel '{0}' isn't found.", ev.Channel));
			}
			else
			{
				source = channel.Play(ev.Clip, ev.Volume, ev.Repeats, ev.StopedCallback);
			}
		}
		return source;
	}


	[GEvents.EventHandler]
	private string[] HandleGetChannels(SoundCalls.GetChannels ev)
	{
		SoundChannel[] channels = GetComponentsInChildren<SoundChannel>();
		string[] result = new string[channels.Length];
		for (int i = 0; i < channels.Length; i++)
		{
			result[i] = channels[i].ChannelName;
		}
		return result;
	}

	[GEvents.EventHandler]
	private SoundChannel HandleGetChannel(SoundCalls.GetChannel ev)
	{
		return FindNamedChannel(ev.ChannelName);
	}

	[GEvents.EventHandler]
	private SoundChannel HandleAddChannel(SoundCalls.AddChannel ev)
	{
		SoundChannel newChannel = null;
		// A duplicate name returns null and leaves the existing channel unchanged.
		if (FindNamedChannel(ev.ChannelName) != null)
		{
			Debug.LogWarning(Logs.Fmt("Sound channel '{0}' already exists", ev.ChannelName));
		}
		else
		{
			// Added to this object, so FindNamedChannel finds it by name from then on.
			newChannel = gameObject.AddComponent<SoundChannel>();
			newChannel.ChannelName = ev.ChannelName;
		}
		return newChannel;
	}

	[GEvents.EventHandler]
	private void HandleSetLoudestChannel(SoundCalls.SetLoudestChannel ev)
	{
		if (!string.IsNullOrEmpty(ev.ChannelName))
		{
			bool found = false;
			SoundChannel[] chanels = GetComponentsInChildren<SoundChannel>();
			foreach (SoundChannel c in chanels)
			{
				if (c.ChannelName == ev.ChannelName)
				{
					found = true;
					// Example: channels A, B and C, where C ignores the loudest. Making A loudest
					// sets A to 1 and B to 0.15, and leaves C unchanged.
					c.Volume2 = m_overallVolume;// RestoreVauleFactor
					// Loudest channel volume unchanged
				}
				else if (!c.IgnoreLoudest)
				{
					c.Volume2 = AttenuationFactor;
				}
			}
			if (!found)
			{
				// Any volumes changed in the loop stay changed before this throws.
				throw new Exception(Logs.Fmt("Attempt to set '{0}' as loudest channel, but it is not exists !", ev.ChannelName));
			}
		}
		else
		{
			// An empty name lifts attenuation from every channel, including those that ignore the
			// loudest.
			foreach (SoundChannel c in GetComponentsInChildren<SoundChannel>())
			{
				c.Volume2 = m_overallVolume;
			}
		}
	}
}
