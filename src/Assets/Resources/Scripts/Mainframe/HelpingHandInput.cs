/*
 * Mirrors real touches with the helping hand while IsEnabled is set. On touch begin it shows the
 * hand at the touch point and plays one tap, it follows the finger as the touch moves, and it
 * hides the hand when the touch ends.
 */
using UnityEngine;

[RequireComponent( typeof( AutoSubscriber ) )]
public class HelpingHandInput : MonoBehaviour
{
	public bool IsEnabled = false;
	
	private bool m_canMove = false;
	
	[GEvents.EventHandler]
	private void HandleTouchBegan( InputEvents.TouchBegan ev )
	{
		if( !HelpingHand.Is || !IsEnabled )
			return;
		
		m_canMove = false;
		HelpingHand.I.IsVisible = true;
		HelpingHand.I.ScreenPosition = ev.Position;
		HelpingHand.I.ShowTouch( 1, () =>
		{
			m_canMove = true;
		} );
	}
	
	[GEvents.EventHandler]
	private void HandleTouchUpdated( InputEvents.TouchUpdated ev )
	{
		if( !HelpingHand.Is || !IsEnabled )
			return;
		
		HelpingHand.I.ScreenPosition = ev.Position;
	}
	
	[GEvents.EventHandler]
	private void HandleTouchEnded( InputEvents.TouchEnded ev )
	{
		if( !HelpingHand.Is || !IsEnabled )
			return;
		
		HelpingHand.I.IsVisible = false;
	}
}
