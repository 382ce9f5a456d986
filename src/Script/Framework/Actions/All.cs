using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

#region ActionBase
public class	ActionBase : MonoBehaviour
{
	[HiddenField]
	public	bool					Once = false;
	
	[HiddenField]
	public	bool					DontUse = false;
	
	[HiddenField]
	public	GameObject				TargetObject = null;
	
	private	bool					m_alreadyCalled = false;
	
	public	GameObject				GetDefaultTarget()
										{
											return TargetObject == null ? gameObject : TargetObject;
										}
	
	public	void					DoAction( GameObject sender )
										{
											if ( Once && m_alreadyCalled )
												return;
											
											m_alreadyCalled = true;
											
											DoActionImpl( TargetObject == null ? sender : TargetObject );
										}
	
	protected virtual void			DoActionImpl( GameObject target )
										{
										}
}
#endregion

#region ActionCallMethod
[ComponentDescription( Name = "Call Method", TargetUnused = true )]
public class	ActionCallMethod : ActionBase
{
	public enum	AssemblyType		{ Unknown, Engine, Local }
	
	public class	SuitableTypeEntries
	{
		public	string[]			TypeNames;
		
		public	List < Type >		Types = new List < Type >();
	}
	
	[Serializable]
	public class	TypeEntry
	{
		public	AssemblyType		AssemblyOfType = AssemblyType.Unknown;
	
		public	string				TypeName = string.Empty;
		
		public	void				SetType( Type t )
										{
											Assembly	asm = t.Assembly;
											
											if ( asm == typeof( ActionBase ).Assembly )
												AssemblyOfType = AssemblyType.Local;
											else if ( asm == typeof( Application ).Assembly )
												AssemblyOfType = AssemblyType.Engine;
											else
												throw new ArgumentException( string.Format( "Can't use this type [{0}] - assembly !", t ) );
											
											TypeName = t.FullName;
										}
		
		public	Type				GetRealType()
										{
											Assembly	asm = null;
											
											switch ( AssemblyOfType )
											{
												case AssemblyType.Local:	asm = typeof( ActionBase ).Assembly; break;
												case AssemblyType.Engine:	asm = typeof( Application ).Assembly; break;
												
												case AssemblyType.Unknown:	throw new InvalidOperationException( "Attempt to GetType, but assembly is unknown !" );
											}
											
											if ( string.IsNullOrEmpty( TypeName ) )
												throw new InvalidOperationException( "Attempt to GetType, but TypeName is unknown !" );
											
											Type		t = asm.GetType( TypeName );
											
											if ( t == null )
												throw new InvalidOperationException( string.Format( "Fail to GetType( '{0}' ) when assembly is [{1}]", TypeName, AssemblyOfType ) );
											
											return t;
										}
	}
	
	public	enum ParameterType		{ Unknown, Integer, Float, String, Object }
	
	[Serializable]
	public class	ParameterEntry
	{
		public	string				Name = string.Empty;
		
		public	ParameterType		ParameterType = ParameterType.Integer;
		
		public	int					IntParam = 0;
		
		public	string				StringParam = string.Empty;
		
		public	float				FloatParam = 0;
		
		public	Object				ObjectParam = null;
		
		public	object				GetParam()
										{
											object		val = null;
											
											switch( ParameterType )
											{
												case ParameterType.Integer: val = IntParam; break;
												case ParameterType.Float: val = FloatParam; break;
												case ParameterType.String: val = StringParam; break;
												case ParameterType.Object: val = ObjectParam; break;
											}
											
											return val;
										}
	}
	
	public	TypeEntry				UsedType = new TypeEntry();
	
	public	string					MethodName = string.Empty;
	
	public	List < ParameterEntry >	CallParameters = new List < ParameterEntry >();
						
	string[]						m_methodsList = null;
	
	protected override void			DoActionImpl( GameObject target )
										{
											if ( string.IsNullOrEmpty( UsedType.TypeName ) || string.IsNullOrEmpty( MethodName ) )
												return;
											
											Type		t = UsedType.GetRealType();
											
											MethodInfo	methodInfo = t.GetMethod( MethodName );
											
											if ( methodInfo == null )
												throw new InvalidOperationException( string.Format( "Can't call method [{0}] on [{1}]", MethodName, t ) );
											
											if ( CallParameters.Count == 0 )
											{
												methodInfo.Invoke( null, null );
											}
											else
											{
												object[]		real_params = new object[ CallParameters.Count ];
												
												for ( int i = 0; i < CallParameters.Count; ++i )
													real_params[ i ] = CallParameters[ i ].GetParam();
												
												methodInfo.Invoke( null, real_params );
											}
										}
	
	public	void					SetUsedType( Type t )
										{
											UsedType.SetType( t );
											
											string[]	types = SuitableMethods;
											
											SetMethod( types.Length > 0 ? types[ 0 ] : string.Empty );
										}
	
	public	string[]				SuitableMethods
										{
											get
											{
												if ( string.IsNullOrEmpty( UsedType.TypeName ) )
													return new string[] {};
												
												List < MethodInfo >		mthList = GetSuitableMethods( UsedType.GetRealType() );
												string[]				mthNames = new string[ mthList.Count ];
												
												for ( int i = 0; i < mthList.Count; ++i )
													mthNames[ i ] = mthList[ i ].Name;
												
												return mthNames;
											}
										}
	
	static ParameterEntry		ParamEntryFromInfo( ParameterInfo paramInfo )
										{
											Type				pType = paramInfo.ParameterType;
											ParameterEntry		pEntry = new ParameterEntry(){ Name = paramInfo.Name };
											
											if ( pType == typeof( int ) )
												pEntry.ParameterType = ParameterType.Integer;
											else if ( pType == typeof( float ) )
												pEntry.ParameterType = ParameterType.Float;
											else if ( pType == typeof( string ) )
												pEntry.ParameterType = ParameterType.String;
											
											if ( pEntry.ParameterType == ParameterType.Unknown )
												throw new InvalidOperationException( string.Format( "Unsupported parameter type [{0}]", pType ) );
											
											return pEntry;
										}
	
	public	void					SetMethod( string methodName )
										{
											if ( methodName == MethodName )
												return;
											
											MethodName = string.Empty;
											CallParameters.Clear();
											
											if ( !string.IsNullOrEmpty( methodName ) )
											{
												Type		t = UsedType.GetRealType();
												
												MethodInfo	mInfo = t.GetMethod( methodName );
												
												if ( mInfo == null )
													throw new ArgumentException( string.Format( "Can't set method [{0}] form type [{1}]", methodName, UsedType.TypeName ) );
												
												foreach ( ParameterInfo pInfo in mInfo.GetParameters() )
													CallParameters.Add( ParamEntryFromInfo( pInfo ) );
												
												MethodName = methodName;
											}
										}
			
	static bool					CanCall( MethodInfo mi )
										{
											foreach ( ParameterInfo pInfo in mi.GetParameters() )
											{
												if ( pInfo.ParameterType != typeof( int ) &&
													 pInfo.ParameterType != typeof( float ) &&
													 pInfo.ParameterType != typeof( string ) )
													return false;
											}
											
											return true;
										}
	
	static List < MethodInfo >	GetSuitableMethods( Type t )
										{
											List < MethodInfo >	mthList = new List < MethodInfo >();
											
											MethodInfo[]	allMethods = t.GetMethods( BindingFlags.InvokeMethod |
																					   BindingFlags.Static |
																					   BindingFlags.Public );
											
											if ( allMethods.Length > 0 )
											{
												Predicate < MethodInfo >	isProperty = ( MethodInfo m ) => { return m.IsSpecialName && ( m.Name.StartsWith( "get_" ) || m.Name.StartsWith( "set_" ) ); };
												
												foreach ( MethodInfo m in allMethods )
												{
													if ( !isProperty( m ) && CanCall( m ) )
														mthList.Add( m );
												}
											}
											
											return mthList;
										}

	static SuitableTypeEntries	m_suitableTypes = null;
	
	public static SuitableTypeEntries	GetSuitableTypes()
										{
											if ( m_suitableTypes == null )
											{
												m_suitableTypes = new SuitableTypeEntries();
												
												Action< Assembly >	inspectAssembly = delegate( Assembly asm )
																						{
																							foreach ( Type t in asm.GetTypes() )
																							{
																								if ( GetSuitableMethods( t ).Count > 0 )
																									m_suitableTypes.Types.Add( t );
																							}
																						};
												
												inspectAssembly( typeof( ActionBase ).Assembly );
												inspectAssembly( typeof( Application ).Assembly );
												
												m_suitableTypes.Types.Sort( delegate( Type t1, Type t2 ){ return t1.FullName.CompareTo( t2.FullName ); } );
												
												m_suitableTypes.TypeNames = new string[ m_suitableTypes.Types.Count ];
												
												for ( int i = 0; i < m_suitableTypes.Types.Count; ++i )
													m_suitableTypes.TypeNames[ i ] = m_suitableTypes.Types[ i ].FullName;
											}
											
											return m_suitableTypes;
										}
}
#endregion

#region ActionChangeActive
[ComponentDescription( Name = "Change Active" )]
public class	ActionChangeActive : ActionBase
{
	public	bool					Activate = true;
	
	protected override void			DoActionImpl( GameObject target )
										{
											target.SetActiveRecursively( Activate );
										}
}
#endregion

#region ActionDestroyObject
[ComponentDescription( Name = "Destroy Object" )]
public class	ActionDestroyObject : ActionBase
{
	public	bool					Delayed = true;
	
	
	protected override void			DoActionImpl( GameObject sender )
										{
											if ( Delayed )
												StartCoroutine( Destroy_Routine( sender ) );
											else
												DestroyIt( sender );
										}
	
	private IEnumerator				Destroy_Routine( GameObject sender )
										{
											yield return new WaitForEndOfFrame();
											
											DestroyIt( sender );
										}
	
	private void					DestroyIt( GameObject target )
										{
											TargetObject = null;
											
											Destroy( target );
										}
}
#endregion

#region ActionPlaySound
[ComponentDescription( Name = "Play Sound" )]
public class	ActionPlaySound : ActionBase
{
	public enum	PlayMethodType		{ Unknown, SoundManager, SoundHost, AudioSource, OneShoot }
	
	public	AudioClip				Clip = null;
	
	public	string					SoundName = null;
	
	public	string					SoundChannel = null;
	
	public	int						Repeats = 1;
	
	public	float					Volume = 1.0f;
	
	public	float					Pitch = 1.0f;
	
	public	float					FadeInTime	= -1;
	
	
	public	EventPoint				OnSoundDone = new EventPoint();
	
	
	private	AudioSource				m_usedAudioSource = null;
	
	private	bool					m_forceStopFade = false;
	private	bool					m_fadeInProcess	= false;
	
	private	GameObject				m_objectWithSound = null;
	
	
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
	
	private	Utils.ICoroutineInfo	m_currentAttenuation = null;
	
	private	bool					m_isAttenuated = false;
	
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
										
	private	static float			GetAttenuationFactor()
										{
											SoundManager	soundManagerInstance = FindObjectOfType( typeof( SoundManager ) ) as SoundManager;
											
											return soundManagerInstance == null ? 0.15f : soundManagerInstance.AttenuationFactor;
										}
	
	protected override void			DoActionImpl( GameObject target )
										{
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
													
													StartCoroutine( PlayAudioSource_Routine( target, audioSource ) );
													m_usedAudioSource = audioSource;
												}
												break;
												
												case PlayMethodType.OneShoot:
													StartCoroutine( PlayOneShoot_Routine( target, Clip ) );
													break;
												
												case PlayMethodType.SoundManager:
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
	
	private	void					AttemptToStopSound( AudioClip clip )
										{
											if ( m_usedAudioSource != null )
												if ( clip == null || m_usedAudioSource.clip == clip )
													m_usedAudioSource.Stop();
										}
										
	private	IEnumerator				PlayAudioSource_Routine( GameObject targetObject, AudioSource audioSource )
										{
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
#endregion

#region ActionSetZPosition
[ComponentDescription( Name = "Set Z Pos" )]
public class	ActionSetZPosition : ActionBase
{
	public	float					ZPosition = 0;
	
	
	protected override void			DoActionImpl( GameObject sender )
										{
											Vector3		pos = sender.transform.position;
											pos.z = ZPosition;
											sender.transform.position = pos;
										}
}
#endregion

#region ActionStartTimer
[ComponentDescription( Name = "Start Timer" )]
public class	ActionStartTimer : ActionBase
{
	public	EventPoint				OnTime = new EventPoint();
	public	EventPoint				OnDone = new EventPoint();
	
	public	int						Repeats = -1;
	
	public	float					Period = 0.1f;
	
	public	bool					UseRandomPeriod = false;
	public	float					RandomPeriodMin = 0.1f;
	public	float					RandomPeriodMax = 10f;
	
	private	bool					m_timerStarted = false;
	
	private	bool					m_forceToStop = false;
	
	
	protected override void			DoActionImpl( GameObject target )
										{
											if ( m_timerStarted )
												return;
											
											StartCoroutine( Timer_Routine( target ) );
										}
	
	private	IEnumerator				Timer_Routine( GameObject targetObject )
										{
											m_timerStarted		= true;
											m_forceToStop		= false;
											
											bool	isInfinite = Repeats < 0;
											
											int	counter = Repeats;
											
											while ( isInfinite || counter > 0 )
											{
												if ( m_forceToStop )
													break;
												
												float	waitPeriod = UseRandomPeriod ? UnityEngine.Random.Range( RandomPeriodMin, RandomPeriodMax ) : Period;
												
												if ( waitPeriod > 0.0f )
													yield return new WaitForSeconds( waitPeriod );
												
												if ( !m_forceToStop )
													OnTime.Raise( targetObject );
												
												if ( !isInfinite )
													--counter;
											}
											
											OnDone.Raise( targetObject );
											
											m_timerStarted		= false;
										}
	
	private	void					StopTimer()
										{
											if ( m_timerStarted )
												m_forceToStop = true;
										}
}
#endregion

#region ActionStopSound
[ComponentDescription( Name = "Stop Sound" )]
public class	ActionStopSound : ActionBase
{
	public	float					FadeTime = 0.0f;
	
	public	AudioClip				AudioClip = null;
	
	protected override void			DoActionImpl( GameObject sender )
										{
											AudioSource		soundSource = sender.audio;
											
											if ( soundSource != null )
											{
												if ( FadeTime > 0 )
													StartCoroutine( FadeAndStop_Routine( soundSource, FadeTime ) );
												else
													soundSource.Stop();
											}
											else
												sender.SendMessage( "AttemptToStopSound", AudioClip, SendMessageOptions.DontRequireReceiver );
										}
	
	private	IEnumerator				FadeAndStop_Routine( AudioSource source, float fadeTime )
										{
											float	baseVolume = source.volume;
											float	tt = fadeTime;
											
											do
											{
												tt -= Time.deltaTime;
												
												if ( tt < 0 )
													tt = 0;
												
												source.volume = (float)tt / (float)fadeTime * baseVolume;
												
												if ( tt > 0 )
													yield return null;
											}
											while ( tt > 0 );
											
											source.Stop();
											source.volume = baseVolume;
										}
}
#endregion

#region ActionStopTimer
public class	ActionStopTimer : ActionBase
{
	protected override void			DoActionImpl( GameObject target )
										{
											target.SendMessage( "StopTimer" );
										}
}
#endregion

#region ActionToLog
[ComponentDescription( Name = "Text to Log" )]
public class	ActionToLog : ActionBase
{
	public	string					Text = "text";
	
	
	protected override void			DoActionImpl( GameObject sender )
										{
											Logs.Log( "from '{0}': '{1}'", sender, Text );
										}
}
#endregion

#region ActionUnityMessage
[ComponentDescription( Name = "Unity Message" )]
public class	ActionUnityMessage : ActionBase
{
	public enum	SendType				{ Send, Broadcast }
	public enum	ParameterType			{ None, Integer, Float, String, Object }
	
	public	SendType					HowToSend = SendType.Send;
	
	public	string						MethodName = string.Empty;
	
	public	SendMessageOptions			Options = SendMessageOptions.DontRequireReceiver;
	
	public	ParameterType				ParamType = ParameterType.None;
	
	public	int							IntParam = 0;
	
	public	string						StringParam = string.Empty;
	
	public	float						FloatParam = 0;
	
	public	Object						ObjectParam = null;
	
	
	protected override void				DoActionImpl( GameObject target )
											{
												if ( ParamType == ParameterType.None )
												{
													switch ( HowToSend )
													{
														case SendType.Send:			target.SendMessage( MethodName, Options ); break;
														case SendType.Broadcast:	target.BroadcastMessage( MethodName, Options ); break;
													}
												}
												else
												{
													object		param = null;
													
													switch ( ParamType )
													{
														case ParameterType.Integer:	param = IntParam; break;
														case ParameterType.Float:	param = FloatParam; break;
														case ParameterType.String:	param = StringParam; break;
														case ParameterType.Object:	param = ObjectParam == null ? gameObject : ObjectParam; break;
													}
													
													if ( param != null )
													{
														switch ( HowToSend )
														{
															case SendType.Send:			target.SendMessage( MethodName, param, Options ); break;
															case SendType.Broadcast:	target.BroadcastMessage( MethodName, param, Options ); break;
														}
													}
												}
											}
}
#endregion
