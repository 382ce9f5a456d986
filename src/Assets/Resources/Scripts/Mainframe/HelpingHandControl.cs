/*
 * Stages a helping-hand demonstration on its object. It shows the shared HelpingHand and injects a
 * touch marker that follows this object's position, and it ends everything when the user makes a
 * touch of their own. StartHelpingHand subscribes to touch-begin events. EndHelpingHand hides the
 * hand, unsubscribes, stops this object's animation and releases the marker. ShowHelpingTouches
 * freezes the playing animation state until the hand has finished its taps.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

[RequireComponent( typeof( AutoSubscriber ) )]
public class HelpingHandControl : MonoBehaviour
{
	private TouchMarker m_touch = null;
	private GEvents.ISubscriber m_inputListener = null;
	
	private TouchMarker GetTouch()
	{
		// The marker is created on first use, and a coroutine then copies this object's position
		// into it every frame until it is released.
		if( m_touch == null )
		{
			m_touch = TouchController.GetDevice< InputDeviceInjector >().CreateTouchMarker();
			m_touch.WorldPosition = transform.position;
			StartCoroutine( ProcessInput_Routine() );
		}
		return m_touch;
	}
	
	public void StartHelpingHand()
	{
		HelpingHand.I.IsVisible = true;
		if( m_inputListener == null )
		{
			m_inputListener = GEvents.I.Subscribe< InputEvents.TouchBegan > ( (ev) =>
			{
				// Any touch other than the injected marker ends the demonstration; the uid
				// comparison lets the marker's own touches through.
				if( m_touch == null || m_touch.TouchUid != ev.TouchUid )
					EndHelpingHand();
			} );
		}
		// Lets other components on this object react; a missing receiver is not an error.
		SendMessage( "HelpingHandStarted", SendMessageOptions.DontRequireReceiver );
	}
	
	public void EndHelpingHand()
	{
		HelpingHand.I.IsVisible = false;
		SendMessage( "HelpingHandStoped", SendMessageOptions.DontRequireReceiver );
		if( m_inputListener != null )
		{
			m_inputListener.Unsubscribe();
			m_inputListener = null;
		}
		if( animation != null )
		{
			animation.Stop();
			foreach( AnimationState st in animation )
			{
				// Resets speeds that PauseAnimation may have set to zero, so a later play runs at
				// normal speed.
				st.speed = 1;
			}
		}
		if( m_touch != null )
		{
			m_touch.Release();
			m_touch = null;
		}
	}
	
	private static AnimationState PlayingState( Animation anim )
	{
		foreach( AnimationState st in anim )
		{
			if( anim.IsPlaying( st.clip.name ) )
				return st;
		}
		return null;
	}
	
	private static void PauseAnimation( Animation anim )
	{
		AnimationState st = PlayingState( anim );
		if( st != null )
		{
			// Zero speed holds the state at its current time, whereas Stop would rewind it.
			st.speed = 0;
		}
	}
	
	private static void ResumeAnimation( Animation anim )
	{
		AnimationState st = PlayingState( anim );
		if( st != null )
		{
			st.speed = 1;
		}
	}
	
	public void ShowHelpingTouches( int count )
	{
		if( animation != null )
		{
			PauseAnimation( animation );
		}
		// The resume callback also fires when the hand skips its sequence, so the animation never
		// stays frozen.
		HelpingHand.I.ShowTouch( count, () =>
		{
			if( animation != null )
			{
				ResumeAnimation( animation );
			}
		} );
	}
	
	public void HelpingHandBeginTouch()
	{
		GetTouch().Begin();
		ShowHelpingTouches( 1 );
	}
	
	public void HelpingHandEndTouch()
	{
		GetTouch().End();
	}
	
	private IEnumerator ProcessInput_Routine()
	{
		while( m_touch != null )
		{
			// The loop ends once EndHelpingHand clears m_touch.
			m_touch.WorldPosition = transform.position;
			yield return null;
		}
	}
}
