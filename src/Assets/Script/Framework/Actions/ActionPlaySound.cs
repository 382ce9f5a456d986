/*
 * Plays a clip or a named sound for the target and raises OnSoundDone when playback ends. With a
 * Clip and a negative Repeats, it loops on a hidden object that it creates and reuses. Otherwise
 * GetPlayMethod chooses among a CSoundHost, the target's AudioSource, a one-shot at the target's
 * position, and a SoundManager channel reached through an event call. After the sound starts, the
 * source used gets Pitch and an optional fade-in. While the component is enabled,
 * SetLoudestChannel events duck or restore the volume of the looping object.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

[ComponentDescription( Name = "Play Sound" )]
public class	ActionPlaySound : ActionBase
{
	/// <summary>
	/// These values are the play paths chosen in DoActionImpl.
	/// </summary>
	public enum	PlayMethodType		{ Unknown, SoundManager, SoundHost, AudioSource, OneShoot }
	
	public	AudioClip				Clip = null;
	
	/// <summary>
	/// This name is used only on the CSoundHost path.
	/// </summary>
	public	string					SoundName = null;
	
	public	string					SoundChannel = null;
	
	/// <summary>
	/// A value of 0 does nothing. A negative value with a Clip loops on the hidden object. Other
	/// values are passed on to the host or the manager.
	/// </summary>
	public	int						Repeats = 1;
	
	public	float					Volume = 1.0f;
	
	public	float					Pitch = 1.0f;
	
	/// <summary>
	/// The fade-in runs only when this is above zero, so the default of -1 disables it.
	/// </summary>
	public	float					FadeInTime	= -1;
	
	
	public	EventPoint				OnSoundDone = new EventPoint();
	
	
	/// <summary>
	/// This is the source from the latest play. The done callbacks clear it, and AttemptToStopSound
	/// uses it.
	/// </summary>
	private	AudioSource				m_usedAudioSource = null;
	
	/// <summary>
	/// A looping restart sets this so that a running FadeVolume_Routine ends at its next frame.
	/// </summary>
	private	bool					m_forceStopFade = false;
	private	bool					m_fadeInProcess	= false;
	
	/// <summary>
	/// Created lazily for looping playback and reused afterwards. It is also the only object whose
	/// volume SetVolume changes.
	/// </summary>
	private	GameObject				m_objectWithSound = null;
	
	
	/// <summary>
	/// A Clip with no channel picks AudioSource if the target has an AudioSource, otherwise
	/// OneShoot. A Clip with a channel picks SoundManager. Without a Clip, a CSoundHost on the
	/// target picks SoundHost, and anything else gives Unknown.
	/// </summary>
	public	PlayMethodType			GetPlayMethod( GameObject target )
										{
											PlayMethodType	playMethod = PlayMethodType.Unknown;
											
											if ( Clip != null )
											{
												if ( string.IsNullOrEmpty( SoundChannel ) )
													playMethod = target.audio == null ? PlayMethodType.OneShoot : PlayMethodType.AudioSource;
												else
													playMethod = PlayMethodType.SoundManager;
											}
											else if ( target.GetComponent< CSoundHost >() != null )
											{
												playMethod = PlayMethodType.SoundHost;
											}
											
											return playMethod;
										}
	
	/// <summary>
	/// The volume is set to from at once and then moves linearly once per frame, with t clamped to
	/// time. Example: from 1 to 0.15 over 0.35 s gives 0.575 at 0.175 s.
	/// </summary>
	private	IEnumerator				Attenuation_Routine( AudioSource source, float from, float to, float time )
										{
											source.volume = from;
											
											float	t = 0;
											
											do
											{
												yield return null;
												
												t += Time.deltaTime;
												
												if ( t > time )
													t = time;
												
												source.volume = Mathf.Lerp( from, to, t / time );
											}
											while ( t < time );
										}
	
	
	private	GEvents.ISubscriber		m_subscriber = null;
	
	/// <summary>
	/// This holds the running ducking coroutine, so a new volume change can break it before
	/// starting its own.
	/// </summary>
	private	Utils.ICoroutineInfo	m_currentAttenuation = null;
	
	/// <summary>
	/// This remembers the ducked state, so a looping object created later starts at the ducked
	/// volume.
	/// </summary>
	private	bool					m_isAttenuated = false;
	
	/// <summary>
	/// Acts only when the looping object exists and its volume differs from the new value. Any
	/// unfinished transition is broken off, then a new 0.35 s transition starts from the current
	/// volume.
	/// </summary>
	private	void					SetVolume( float vol )
										{
											if ( m_objectWithSound != null && m_objectWithSound.audio.volume != vol )
											{
												if ( m_currentAttenuation != null && !m_currentAttenuation.IsDone )
												{
													m_currentAttenuation.Break();
													m_currentAttenuation = null;
												}
												
												Utils.StartWrappedCoroutine( this, Attenuation_Routine( m_objectWithSound.audio, m_objectWithSound.audio.volume, vol, 0.35f ), out m_currentAttenuation );
											}
										}
	
	private	void					OnEnable()
										{
											// An empty channel name or this action's channel
											// restores Volume, and any other channel ducks the
											// volume. The subscription is released in OnDisable.
											m_subscriber = GEvents.I.Subscribe< SoundCalls.SetLoudestChannel >( delegate( SoundCalls.SetLoudestChannel ev )
																												{
																													if ( string.IsNullOrEmpty( ev.ChannelName ) || ev.ChannelName == SoundChannel )
																													{
																														m_isAttenuated = false;
																														SetVolume( Volume );
																													}
																													else
																													{
																														m_isAttenuated = true;
																														SetVolume( GetAttenuationFactor() );
																													}
																												} );
										}
	
	private	void					OnDisable()
										{
											if ( m_subscriber != null )
											{
												m_subscriber.Unsubscribe();
												m_subscriber = null;
											}
										}
										
	/// <summary>
	/// Searches the scene on every call and uses 0.15 when no SoundManager exists.
	/// </summary>
	private	static float			GetAttenuationFactor()
										{
											SoundManager	soundManagerInstance = FindObjectOfType( typeof( SoundManager ) ) as SoundManager;
											
											return soundManagerInstance == null ? 0.15f : soundManagerInstance.AttenuationFactor;
										}
	
	protected override void			DoActionImpl( GameObject target )
										{
											// Zero repeats returns without raising OnSoundDone.
											if ( Repeats == 0 )
												return;
											
											m_usedAudioSource = null;
											
											// зацикливаемся?
											if ( Clip != null && Repeats < 0 )
											{
												if ( m_objectWithSound == null )
												{
													m_objectWithSound = new GameObject( string.Format( "Object with sound [{0}]", gameObject.name ), typeof( AudioSource ) );
													m_objectWithSound.audio.volume = m_isAttenuated ? GetAttenuationFactor() : Volume;
												}
												
												m_usedAudioSource = m_objectWithSound.audio;
												m_usedAudioSource.loop = true;
												m_usedAudioSource.clip = Clip;
												m_usedAudioSource.time = 0;
												m_usedAudioSource.Play();
	
												if ( m_usedAudioSource != null )
												{
													m_usedAudioSource.pitch = Pitch;
													
													// Any fade-in that is running is asked to stop, so
													// it no longer changes that source's volume.
													if ( m_fadeInProcess )
														m_forceStopFade = true;
												}
												
												return;
											}
											
											switch ( GetPlayMethod( target ) )
											{
												case PlayMethodType.SoundHost:
												{
													CSoundHost		soundHost = target.GetComponent< CSoundHost >();
													
													// The host's callback resets pitch, clears the
													// source and raises OnSoundDone with this
													// component's object as sender, not the target.
													m_usedAudioSource = soundHost.Play( new CSoundHost.PlayParameter()	{
																															Name = SoundName,
																															Volume = Volume,
																															Repeats = Repeats,
																															Callback = delegate()
																																		{
																																			if ( m_usedAudioSource != null )
																																				m_usedAudioSource.pitch = 1;
																																			
																																			m_usedAudioSource = null;
																																			
																																			OnSoundDone.Raise( gameObject );
																																		}
																														} );
												}
												break;
												
												case PlayMethodType.AudioSource:
												{
													AudioSource	audioSource = target.GetComponent< AudioSource >();
													
													audioSource.loop = Repeats < 0;
													audioSource.clip = Clip;
													audioSource.volume = Volume;
													
													// The coroutine calls Play before its first yield,
													// so the clip is already playing when pitch is set
													// below.
													StartCoroutine( PlayAudioSource_Routine( target, audioSource ) );
													m_usedAudioSource = audioSource;
												}
												break;
												
												case PlayMethodType.OneShoot:
													// No source is kept on this path, so Pitch and the
													// fade-in are not applied.
													StartCoroutine( PlayOneShoot_Routine( target, Clip ) );
													break;
												
												case PlayMethodType.SoundManager:
													// The manager returns the AudioSource it used. When
													// it reports the sound stopped, pitch is reset and
													// OnSoundDone is raised with the target.
													m_usedAudioSource = GEvents.FuncEvent< SoundCalls.PlaySingle, AudioSource >.Call( new SoundCalls.PlaySingle()	{	Channel = SoundChannel,
																																							Clip = Clip,
																																							Repeats = Repeats,
																																							Volume = Volume,
																																							StopedCallback = delegate()
																																											{
																																												if ( m_usedAudioSource != null )
																																													m_usedAudioSource.pitch = 1;
																																												
																																												m_usedAudioSource = null;
																																												
																																												OnSoundDone.Raise( target );
																																											}
																																						  } );
													break;
													
												case PlayMethodType.Unknown:
													// Done is raised anyway, so actions chained to
													// OnSoundDone still run.
													Logs.LogW( "Unknwon how to play sound for '{0}'", target );
													OnSoundDone.Raise( target );
													break;
											}
											
											if ( m_usedAudioSource != null )
											{
												m_usedAudioSource.pitch = Pitch;
												
												if ( FadeInTime > 0 )
													StartCoroutine( FadeVolume_Routine( m_usedAudioSource, 0, Volume, Mathf.Min( FadeInTime, m_usedAudioSource.clip.length * 0.9f ) ) );
											}
										}
	
	/// <summary>
	/// The stop flag is checked after each frame. On exit both flags are reset and the volume stays
	/// where it was.
	/// </summary>
	private	IEnumerator				FadeVolume_Routine( AudioSource source, float from, float to, float time )
										{
											m_fadeInProcess = true;
											
											float	t = 0;
											
											source.volume = from;
											
											do
											{
												yield return null;
												
												if ( m_forceStopFade )
													break;
												
												t += Time.deltaTime;
												
												if ( t > time )
													t = time;
												
												source.volume = Mathf.Lerp( from, to, t / time );
											}
											while ( t < time && !m_forceStopFade );
											
											m_forceStopFade = false;
											m_fadeInProcess = false;
										}
	
	/// <summary>
	/// Reached by name through SendMessage from ActionStopSound. A null clip stops any source, and
	/// otherwise only a source playing that clip is stopped.
	/// </summary>
	private	void					AttemptToStopSound( AudioClip clip )
										{
											if ( m_usedAudioSource != null )
												if ( clip == null || m_usedAudioSource.clip == clip )
													m_usedAudioSource.Stop();
										}
										
	private	IEnumerator				PlayAudioSource_Routine( GameObject targetObject, AudioSource audioSource )
										{
											// A looping source counts as always playing, so
											// OnSoundDone is not raised for it. Otherwise playback
											// lasts while the source plays and its time is below
											// the clip length.
											Func< bool >	isPlayed = delegate()
																		{
																			if ( audioSource.loop )
																				return true;
																			
																			return audioSource.isPlaying && audioSource.time < audioSource.clip.length;
																		};
											
											if ( audioSource != null )
											{
												audioSource.Play();
												
												while ( isPlayed() )
													yield return null;
												
												OnSoundDone.Raise( targetObject );
											}
											
											audioSource.pitch = 1;
										}
	
	/// <summary>
	/// PlayClipAtPoint keeps no handle, so completion is assumed after the clip's length has
	/// passed.
	/// </summary>
	private	IEnumerator				PlayOneShoot_Routine( GameObject targetObject, AudioClip audioClip )
										{
											if ( audioClip != null )
											{
												AudioSource.PlayClipAtPoint( audioClip, targetObject.transform.position );
												
												yield return new WaitForSeconds( audioClip.length );
												
												OnSoundDone.Raise( targetObject );
											}
										}
}
