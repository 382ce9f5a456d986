/*
 * A channel plays clips through a pool of AudioSource components added to its own GameObject, each
 * wrapped in a SoundSource record. Play applies the clip, duplication and volume rules, claims a
 * free source and sets its volume to base times both channel factors. It then posts
 * BeforeSoundStarted and picks how playback ends: an endless loop, a watched loop, counted
 * repeats, or a single play polled through a shared queue. The watched and polled paths end in
 * SoundSource.StopPlayback, which runs the caller's callback and posts AfterSoundStoped once per
 * claim.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Draws audible tone from some AudioClips; like Doom PCspeaker handles
/// </summary>
public class SoundChannel : ComponentBase
{
	public bool AllowSoundsDuplication;
	public bool IsSingleSound;

	public EventPoint OnStartSound = new EventPoint();
	public EventPoint OnStopSound = new EventPoint();

	public string ChannelName = "SoundChannel";
	public float FadeOutTime = 1.5f;
	/// <summary>
	/// Read by SoundManager: such a channel keeps its Volume2 when another channel is made loudest.
	/// </summary>
	public bool IgnoreLoudest;

	private float m_volumeFactor1 = 1.0f;
	private float m_volumeFactor2 = 1.0f;

	/// <summary>
	/// Sources are only ever added, never removed, so the pool grows to the peak number of
	/// simultaneous sounds.
	/// </summary>
	private List<SoundSource> m_sources = new List<SoundSource>();
	/// <summary>
	/// Single-play sources waiting for their clip to finish; StopPlayback_Routine polls this list.
	/// </summary>
	private List<SoundSource> m_playedQueue = new List<SoundSource>();

	#region SoundSource

	private class SoundSource
	{
		public bool IsInWork;
		public float BaseVolume = 1f;

		/// <summary>
		/// Must be fired after stop playing event;
		/// do not emmidiatly stop sound !
		/// </summary>
		public Action PlaybackCallback;

		private AudioSource m_source;

		public SoundSource(AudioSource source)
		{
			m_source = source;
			m_source.playOnAwake = false;
		}

		public AudioSource Source { get { return m_source; } }

		public void StopPlayback()
		{
			m_source.Stop();
			// The IsInWork guard makes the callback fire at most once. Clearing PlaybackCallback
			// before invoking it means a repeated or re-entrant stop does nothing.
			if (IsInWork)
			{
				IsInWork = false;
				if (PlaybackCallback != null)
				{
					Action action = PlaybackCallback;
					PlaybackCallback = null;
					action();
				}
			}
		}
	} // SoundSource
	#endregion //SoundSource

	private void UpdateVolume()
	{
		m_sources.ForEach((SoundSource src) =>
			{
				if (src.IsInWork)
				{
					// Only claimed sources are updated; idle ones get their volume when Play
					// claims them.
					src.Source.volume = (src.BaseVolume * VolumeFactor);
				}
			}
		);
	}

	private float VolumeFactor { get { return (m_volumeFactor1 * m_volumeFactor2); } }

	/// <summary>
	/// Set first factor of the volume (volume from UI, specific volume etc.)
	/// </summary>
	public float Volume1
	{
		get { return m_volumeFactor1; }
		set
		{
			m_volumeFactor1 = value;
			UpdateVolume();
		}
	}
	/// <summary>
	/// Set second factor of the volume (dynamical volume, for example which decreases when something happened)
	/// </summary>
	public float Volume2
	{
		get { return m_volumeFactor2; }
		set
		{
			m_volumeFactor2 = value;
			UpdateVolume();
		}
	}

	private SoundSource GetFreeSoundSource()
	{
		SoundSource ss = m_sources.Find((SoundSource s) => { return !s.IsInWork; });
		if (ss == null)
		{
			ss = new SoundSource(gameObject.AddComponent<AudioSource>());
			m_sources.Add(ss);
		}

		// Stops any leftover playback before the source is reused.
		if (ss.Source.clip != null && ss.Source.isPlaying)
		{
			ss.Source.Stop();
		}

		ss.IsInWork = true;
		ss.PlaybackCallback = null;
		return ss;
	}

	private bool AlreadyInProgress(AudioClip clip)
	{
		return (m_sources.FindIndex((SoundSource s) => { return s.IsInWork && s.Source.clip == clip; }) >= 0);
	}

	public AudioSource Play(AudioClip clip, float volume, int repeats, Action callback)
	{
		if (clip == null)
		{
			if (IsSingleSound)
			{
				StopAll();
			}
			return null;
		}

		// A clip already on a claimed source is rejected with null. A fading source is still
		// claimed, so it counts too.
		if (!AllowSoundsDuplication || IsSingleSound)
		{
			if (AlreadyInProgress(clip))
			{
				return null;
			}
		}

		// Zero volume or zero repeats returns before any source is claimed.
		if (volume <= 0f || repeats == 0)
		{
			return null;
		}

		if (IsSingleSound)
		{
			StopAll();
		}

		SoundSource source = GetFreeSoundSource();

		source.BaseVolume = volume;
		source.PlaybackCallback = () =>
		{
			// Post event
			if (callback != null)
			{
				callback();
			}
			GEvents.ActionEvent<SoundCalls.AfterSoundStoped>.Call(new SoundCalls.AfterSoundStoped { ChannelName = this.ChannelName, Source = source.Source });
		};

		source.Source.clip = clip;
		source.Source.time = 0;
		source.Source.volume = VolumeFactor * source.BaseVolume;

		// Post event
		GEvents.ActionEvent<SoundCalls.BeforeSoundStarted>.Call(new SoundCalls.BeforeSoundStarted { ChannelName = this.ChannelName, Source = source.Source });

		// int.MinValue loops with no watcher, so the source stays claimed until StopAll. Other
		// negative values also loop but are watched by a coroutine. Values above 1 are counted,
		// and 1 plays once.
		if (repeats < 0)
		{
			if (repeats == int.MinValue)
			{
				source.Source.loop = true;
				source.Source.Play();
			}
			else
			{
				StartCoroutine(StartLooped_Routine(source));
			}
		}
		else
		{
			source.Source.loop = false;
			if (repeats > 1)
			{
				StartCoroutine(StartPlaybackLoopsCounter(source, repeats));
			}
			else
			{
				PendingSourceToStop(source);
			}
		}
		return source.Source;
	}

	private void PendingSourceToStop(SoundSource p_source)
	{
		p_source.Source.Play();

		m_playedQueue.Add(p_source);
		// Only one polling coroutine runs at a time. It exits when the queue empties, and the next
		// queued source starts it again.
		if (m_playedQueue.Count == 1)	// start coroutine if first elem in the queue only
		{
			StartCoroutine(StopPlayback_Routine());
		}
		// Coroutine will be destroyed after SoundChannel will be destroyed
	}

	private IEnumerator StopPlayback_Routine()
	{
		while (m_playedQueue.Count > 0)
		{
			// RemoveAll both stops finished sources and drops them from the queue in one pass.
			m_playedQueue.RemoveAll((SoundSource s) =>
			{
				bool stopSound = !s.Source.isPlaying;
			{
				if (stopSound)
				{
					s.StopPlayback();
				}
			}
				return stopSound;
			});
			if (m_playedQueue.Count == 0)
			{
				break;
			}
			yield return null;
		}
		yield break;
	}

	private IEnumerator StartPlaybackLoopsCounter(SoundSource p_source, int p_loops)
	{
		int counter = p_loops;

		AudioSource audioSrc = p_source.Source;
		audioSrc.Play();
		while (true)
		{
			// A source stopped elsewhere, for example by StopAll, ends this loop. The StopPlayback
			// call after the loop then does nothing because of its guard.
			if (!p_source.IsInWork)
				break;

			if (!audioSrc.isPlaying)
			{
				// With p_loops 3, the clip plays once, restarts while the counter falls to 2 and
				// then 1, and stops when it reaches 0, giving 3 plays.
				if (--counter > 0)
				{
					audioSrc.time = 0;
					audioSrc.Play();
				}
				else break;
			}
			yield return null;
	}
		p_source.StopPlayback();
	}

	private IEnumerator StartLooped_Routine(SoundSource source)
	{
		source.Source.loop = true;
		source.Source.Play();

		while (source.Source.isPlaying)
		{
			yield return null;
		}

		source.StopPlayback();
	}

	private IEnumerator FadeoutVolume(SoundSource source, float time)
	{
		yield return new WaitForEndOfFrame();

		float t = time;
		float baseVolume = source.BaseVolume;

		while (source.Source.isPlaying && t > 0)
		{
			// Linear fade: with time 1.5 and t at 0.75, volume is half the base volume times both
			// channel factors.
			source.Source.volume = ((t / time) * baseVolume) * VolumeFactor;	// reproduce FadeOut
			yield return null;
			t -= Time.deltaTime;
		}

		source.StopPlayback();
	}

	private void StopPlayback(SoundSource source)
	{
		if (!source.IsInWork)
		{
			return;
		}

		// With a positive FadeOutTime the source stays claimed until the fade ends.
		if (FadeOutTime <= 0)
		{
			source.StopPlayback();
		}
		else
		{
			StartCoroutine(FadeoutVolume(source, FadeOutTime));
		}
	}

	private void StopAll()
	{
		m_sources.ForEach(StopPlayback);
	}

} // SoundChannel
