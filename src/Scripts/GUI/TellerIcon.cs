/*
 * Gives the narrator icon reactions driven by events. Touched, while enabled, sends a Switch
 * TaleEvent that opens or closes the tale. IconAction plays a scale punch for Good or a rotation
 * punch for Wrong, with an optional named sound. EnableIcon tints the sprite grey and blocks both
 * reactions.
 */
using JetBrains.Annotations;
using UnityEngine;

[RequireComponent(typeof(AutoSubscriber))]
[Page.AcquireInputEvents]
public class TellerIcon : MonoBehaviour
{
	public enum IconActionType
	{
		Good,
		Wrong,
	}

	public class IconAction : GEvents.ActionEvent<IconAction>
	{
		public IconActionType Action;
		public bool PlaySound = true;

		public static void Call(IconActionType iconAction)
		{
			Call(new IconAction { Action = iconAction });
		}

		public static void Good()
		{
			Call(IconActionType.Good);
		}

		public static void Wrong()
		{
			Call(IconActionType.Wrong);
		}
	}

	public class EnableIcon : GEvents.ActionEvent<EnableIcon>
	{
		public bool Enable;

		public static void Call(bool enableIcon)
		{
			Call(new EnableIcon { Enable = enableIcon });
		}
	}

	/// <summary>
	/// The x and y of the local scale, read in Awake before any tween runs and exposed as
	/// InitialSize.
	/// </summary>
	private Vector2 m_initialSize = Vector2.zero;
	private bool m_isEnabled = true;

	private void Awake()
	{
		m_initialSize = gameObject.transform.localScale.V2FromV3();
		Utils.SetupDefaultCollider(gameObject);
	}

	public bool IsEnabled
	{
		get { return m_isEnabled; }
		set
		{
			m_isEnabled = value;
			// A disabled icon gets a grey tint at 0.6 brightness and 0.95 alpha, and enabling it
			// restores white.
			gameObject.SafeAccessComponent<exSprite>(sprite => sprite.color =
					m_isEnabled ? Color.white : new Color(0.6f, 0.6f, 0.6f, 0.95f));
		}
	}

	public Vector2 InitialSize { get { return m_initialSize; } }

	private void Touched()
	{
		if (m_isEnabled)
			TellerControl.TaleEvent.Call(new TellerControl.TaleEvent
										{ Event = TellerControl.TaleEventType.Switch });
	}

	[GEvents.EventHandler]
	private void HandleIconAction([NotNull] IconAction ev)
	{
		// An action is dropped while any iTween runs on the icon, so a second action during a
		// punch is ignored.
		if (iTween.Count(gameObject) > 0 || !m_isEnabled) return;

		switch (ev.Action)
		{
		case IconActionType.Good:
 			// The punch amount is half the current scale, so a 64x64 scale punches by 32 on x and
 			// y.
 			iTween.PunchScale(gameObject, Utils.Hash(
 					"amount", new Vector3(gameObject.transform.localScale.x*0.5f,
											gameObject.transform.localScale.y*0.5f, 1.0f),
 					"time", 1.5f,
 					"easetype", iTween.EaseType.easeOutElastic));
			if (ev.PlaySound)
				GetComponent<CSoundHost>().Play(new CSoundHost.PlayParameter { Name = "Good" });
			break;

		case IconActionType.Wrong:
			iTween.PunchRotation(gameObject, Utils.Hash(
					"amount", new Vector3(0, 0, 50),
					"time", 1.5f,
					"easetype", iTween.EaseType.easeOutElastic));
			if (ev.PlaySound)
				GetComponent<CSoundHost>().Play(new CSoundHost.PlayParameter { Name = "Wrong" });
			break;
		}
	}

	[GEvents.EventHandler]
	private void HandleEnableIcon([NotNull] EnableIcon ev)
	{
		IsEnabled = ev.Enable;
	}
}
