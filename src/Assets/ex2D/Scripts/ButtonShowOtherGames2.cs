/*
 * The button is shown only when other games are enabled; a tap opens the other-games panel after
 * 0.1 seconds.
 */
using UnityEngine;
using System.Collections;
using System;

public class ButtonShowOtherGames2 : MonoBehaviour {
	private void Awake() {
		gameObject.SetActive(Singleton<GameInfo>.Instance.UseOtherGames);
	}

  private void Touched() {
    Utils.DoWithDelay(this, 0.1f, () => {
      Singleton<OtherGamesPanel2>.Instance.Show();
    });
  }
}
