/*
 * Stops sound on the target. Its own AudioSource stops at once or fades out over FadeTime. Without
 * a source, objects on the target are asked through AttemptToStopSound to stop AudioClip.
 */
using System.Collections;
using UnityEngine;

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
	
	/// <summary>
	/// Volume falls linearly to 0, then the source stops and its original volume is restored for
	/// later playback. Example: FadeTime 2 and base 0.8 give 0.6 after 0.5 s.
	/// </summary>
	private	IEnumerator				FadeAndStop_Routine( AudioSource source, float fadeTime )
										{
											float	baseVolume = source.volume;
											float	tt = fadeTime;
											
											do
											{
												tt -= Time.deltaTime;
												
												if ( tt < 0 )
													tt = 0;
												
												source.volume = tt / fadeTime * baseVolume;
												
												if ( tt > 0 )
													yield return null;
											}
											while ( tt > 0 );
											
											source.Stop();
											source.volume = baseVolume;
										}
}
