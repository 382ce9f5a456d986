/*
 * At start-up, registers an auto-player input device with the touch controller through a global
 * event, then optionally plays a text script of input on it, at once or after a delay. While a
 * script plays, m_isPlayed is set and an optional helper hand is enabled; the completion callback
 * passed to the device clears both. A touch that begins with any uid other than the auto-player's
 * default uid stops playback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(AutoSubscriber))]
public class InputAutoPlayHelper : MonoBehaviour
{
	public TextAsset InputScript;
	public GameObject HelpingHand;
	private bool m_isPlayed = false;

	public bool PlayOnStart = true;

	public float DelayBeforePlaying = -1;
	
	private IEnumerator Start()
	{

		// Registration waits until the end of the first frame, so it runs after the Start calls of
		// other objects in that frame.
		yield return new WaitForEndOfFrame();

		GEvents.ActionEvent<TouchController.RegisterDevice>.Call(new TouchController.RegisterDevice()
		{
			DeviceType = typeof(InputDeviceAutoPlayer)
		});

		if (PlayOnStart)
		{
			PlayScript();
		}

	}

	public void PlayScript()
	{
		// Zero or a negative value (the default is -1) runs the script at once; a positive value
		// waits that many seconds in a coroutine.
		if (DelayBeforePlaying <= 0)
		{
			RunScript();
		}
		else
		{
			StartCoroutine(RunScriptWithDelay_Routine(DelayBeforePlaying));
		}

	}

	public void StopScript()
	{
		// Asks the touch controller, through its query event, for the registered auto-player
		// instance.
		InputDeviceAutoPlayer device = (InputDeviceAutoPlayer)GEvents.FuncEvent<TouchController.GetDeviceInstance, TouchController.InputDevice>.Call(
			new TouchController.GetDeviceInstance()
			{
				DeviceType = typeof(InputDeviceAutoPlayer),
			});

		device.StopScript();
	}

	private IEnumerator RunScriptWithDelay_Routine(float delay)
	{
		yield return new WaitForSeconds(delay);
		RunScript();
	}

	private void RunScript()
	{
		if (InputScript != null)
		{

			if (MTInputState.I == null)
			{
				Debug.LogWarning("Can't start input script, because MTInputState not found !");
				return;
			}

			// A primary touch (index 0) is already held, so the script is not started over live
			// input.
			if (MTInputState.I.PrimaryTouch != null)
			{
				Debug.Log("Skip Input Helper");
				return;
			}

			string scriptText = InputScript.text;

			InputDeviceAutoPlayer device = (InputDeviceAutoPlayer)GEvents.FuncEvent<TouchController.GetDeviceInstance, TouchController.InputDevice>.Call(
				new TouchController.GetDeviceInstance()
				{
					DeviceType = typeof(InputDeviceAutoPlayer),
				});

			if (device != null)
			{

				if (HelpingHand != null)
				{
					HelpingHand.GetComponent<HelpingHandInput>().IsEnabled = true;
				}

				// Set before playback starts so HandleTouchBegan can tell a running script from an
				// idle one.
				m_isPlayed = true;

				device.PlayScript(scriptText, () =>
				{
					m_isPlayed = false;
					if (HelpingHand != null)
					{
						HelpingHand.GetComponent<HelpingHand>().IsVisible = false;
						HelpingHand.GetComponent<HelpingHandInput>().IsEnabled = false;
					}
				});

			}

		}
	}

	[GEvents.EventHandler]
	private void HandleTouchBegan(InputEvents.TouchBegan ev)
	{
		// Touches made by the auto-player carry DefaultTouchUid, so only other touches, and only
		// during playback, stop the script.
		if (ev.TouchUid != InputDeviceAutoPlayer.DefaultTouchUid && m_isPlayed)
		{
			StopScript();
		}
	}

	[GEvents.EventHandler]
	private void HandleTouchEnded(InputEvents.TouchEnded ev)
	{
	}

}
