/*
 * Help icon that, while enabled, sends a help-switch event when touched; turning it off dims its
 * sprite so the disabled state is visible.
 */
using UnityEngine;

[Page.AcquireInputEvents]
public class HelpIcon : MonoBehaviour
{
	private bool m_isEnabled = true;
	
	private void Awake()
	{
		Utils.SetupDefaultCollider( gameObject );
	}
	
	private void Touched()
	{
		// Disabled icons ignore touches without any feedback.
		if( m_isEnabled )
			GEvents.ActionEvent<HelpControl.HelpEvent>.Call( new HelpControl.HelpEvent() { Event = HelpControl.HelpEventType.Switch } );
	}
	
	public bool IsEnabled
	{
		get
		{
			return m_isEnabled;
		}
		set
		{
			m_isEnabled = value;
			ObjectUtils.SafeAccessComponent< exSprite >( gameObject, (sprite) =>
			{
				sprite.color = m_isEnabled ? Color.white : new Color( 0.6f, 0.6f, 0.6f, 0.95f );
			} );
		}
	}
}
