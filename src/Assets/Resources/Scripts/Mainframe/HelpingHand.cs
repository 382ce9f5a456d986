/*
 * Drives one on-screen hand sprite that acts out touches. It registers itself as the static
 * instance on Awake and keeps the hand pinned just in front of the main camera every frame.
 * ShowTouch starts a coroutine that fades the hand in, plays the first sprite animation a given
 * number of times with pauses between repeats, fades out and then runs the callback. Setting
 * IsVisible turns off automatic visibility, cancels any running sequence and resets the animation,
 * so the hand stays shown or hidden under manual control.
 */
using UnityEngine;
using System.Collections;
using System;

public class HelpingHand : MonoBehaviour
{
	public GameObject HandObject;
	public float PauseBetweenTouches = 0.5f;
	
	private bool m_autoVisibility = true;
	/// <summary>
	/// Stops touch sequences from overlapping; the coroutine sets it and clears it in its finally
	/// block.
	/// </summary>
	private bool m_touchInProgress = false;
	
	private static HelpingHand m_instance;
	
	public static HelpingHand I { get { return m_instance; } }
	public static bool Is { get { return m_instance != null; } }
	
	private void Awake()
	{
		m_instance = this;
	}
	
	private void Start()
	{
		HandObject.SetActiveRecursively( true );
		// The hand object stays active from here on; only its renderer is switched to show or hide
		// it.
		HandObject.renderer.enabled = false;
	}
	
	public bool AutoVisibility
	{
		set
		{
			if( m_autoVisibility != value )
			{
				m_autoVisibility = value;
				// Leaving auto mode restores full opacity, because an interrupted fade can leave
				// the sprite transparent.
				if( !m_autoVisibility )
				{
					HandObject.GetComponent< exSprite > ().color = new Color( 1, 1, 1, 1 );
				}
			}
		}
		get
		{
			return m_autoVisibility;
		}
	}
	
	public bool IsVisible
	{
		get
		{
			return HandObject.renderer.enabled;
		}
		set
		{
			AutoVisibility = false;
			HandObject.renderer.enabled = value;
			
			// A running sequence is stopped without reaching its callback, so the busy flag and
			// the animation frame are reset here by hand.
			StopAllCoroutines();
			HandObject.GetComponent< exSprite > ().color = Color.white;
			exSpriteAnimation anim = HandObject.GetComponent< exSpriteAnimation > ();
			anim.SetFrame( anim.animations[ 0 ].name, 0 );
			anim.Stop();
			m_touchInProgress = false;
		}
	}
	
	public Vector2 ScreenPosition
	{
		get
		{
			return Vector2.zero;
		}
		set
		{
			Camera cam = Camera.main;
			transform.position = cam.ScreenToWorldPoint( new Vector3( value.x, value.y, cam.near + 0.01f ) );
		}
	}
	
	public void ShowTouch( int count, Action callback )
	{
		// A busy or disabled hand skips the demonstration but still runs the callback at once, so
		// callers that wait on it, such as paused animations, carry on.
		if( m_touchInProgress || !enabled )
		{
			if( callback != null )
				callback();
			return;
		}
		
		Camera cam = Camera.main;
		Vector3 pp = transform.position;
		// Keeps x and y and moves the hand to 0.1 units past the near plane along the camera's
		// view direction.
		pp.z = (cam.transform.position + cam.transform.forward * (cam.nearClipPlane + 0.1f)).z;
		transform.position = pp;
		
		if( enabled )
		{
			StartCoroutine( ShowTouch_Routine( count, callback ) );
		}
	}
	
	private IEnumerator ShowTouch_Routine( int count, Action callback )
	{
		if( m_autoVisibility )
			HandObject.renderer.enabled = true;
		m_touchInProgress = true;
		exSprite sprite = HandObject.GetComponent< exSprite > ();
		try
		{
			yield return StartCoroutine( ChangeSpriteColor_Routine( sprite, Color.white, 0.1f ) );
			exSpriteAnimation spriteAnim = HandObject.GetComponent< exSpriteAnimation > ();
			if( spriteAnim.animations.Count > 0 )
			{
				exSpriteAnimClip anim = spriteAnim.animations[ 0 ];
				// Once mode lets the playing check end after each repeat; for example, count 3
				// plays the clip three times with two pauses in between.
				anim.wrapMode = WrapMode.Once;
				spriteAnim.SetFrame( anim.name, 0 );
				int counter = count;
				while( counter > 0 )
				{
					spriteAnim.Play( anim.name );
					yield return StartCoroutine( WaitSpriteAnimation_Routine( spriteAnim ) );
					--counter;
					if( counter > 0 && PauseBetweenTouches > 0 )
					{
						yield return new WaitForSeconds( PauseBetweenTouches );
					}
				}
			}
			// The fade-out happens only in auto mode; under manual visibility the hand stays
			// opaque.
			if( m_autoVisibility )
			{
				yield return StartCoroutine( ChangeSpriteColor_Routine( sprite, new Color( 1, 1, 1, 0 ), 0.1f ) );
			}
			if( callback != null )
				callback();
		}
		finally
		{
			// Runs when the iterator completes; the renderer is hidden again only in auto mode.
			m_touchInProgress = false;
			if( m_autoVisibility )
				HandObject.renderer.enabled = false;
		}
	}
	
	private IEnumerator WaitSpriteAnimation_Routine( exSpriteAnimation anim )
	{
		// Polls once per frame until the sprite animation reports that nothing is playing.
		while( anim.IsPlaying( string.Empty ) )
			yield return null;
	}
	
	private IEnumerator ChangeSpriteColor_Routine( exSprite sprite, Color targetColor, float time )
	{
		// Linear fade in which t counts down and c = 1 - t/time; for example, with time 0.1, after
		// 0.05 s c is 0.5, halfway between the two colours. At least one frame always passes
		// before the first change.
		float t = time;
		Color startColor = sprite.color;
		do
		{
			yield return null;
			t -= Time.deltaTime;
			if( t < 0 )
				t = 0;
			float c = 1.0f - t / time;
			sprite.color = Color.Lerp( startColor, targetColor, c );
		} while( t > 0 );
	}
	
	private void LateUpdate()
	{
		Vector3 pp = transform.position;
		// Depth is re-pinned every frame, so the hand stays just past the near plane even while
		// the camera moves.
		pp.z = (Camera.main.transform.position + Camera.main.transform.forward * (Camera.main.near + 0.001f)).z;
		transform.position = pp;
	}
}
