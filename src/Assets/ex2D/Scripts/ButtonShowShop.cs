/*
 * Shop button that, when tapped, checks the unlock product before opening the shop panel. Start
 * greys it out once the game is unlocked and hides it when purchasable unlock is off. The check
 * coroutine disables the button while it runs and re-enables it afterwards, and the unlock event
 * disables it again.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using IEnumerator = System.Collections.IEnumerator;

using UnityEngine;
using Tornevio.Purchase;
using static GEvents;

[RequireComponent (typeof(AutoSubscriber))]
public class ButtonShowShop : MonoBehaviour {
  public Color ActiveColor = Color.white;
  public Color InactiveColor = new Color(0.7f, 0.7f, 0.7f, 0.5f);
  public string NoInetCaptionText = "no inet";
  public string NoInetMessageText = "no inet";

	private void Start () {
    SetButtonEnabled(!Singleton<GameInfo>.Instance.GameIsUnlocked);

    gameObject.SetActive( Singleton<GameInfo>.Instance.UsePurchasableUnlock);
	}

  private IEnumerator TryToShowShop_Routine() {
    SetButtonEnabled(false);
    yield return new WaitForSeconds(0.1f);
    bool showShop = false;
    // The shop opens only if purchases are supported and the product lookup callback gets a
    // non-null product; otherwise the no-internet notification is shown.
    if (Singleton<PurchaseManager>.Instance.PurchaseSupported == true) {
      yield return Singleton<GameInfo>.Instance.GetUnlockProductDescription(
        (product) => { showShop = product != null; }); 
    }
    SetButtonEnabled(true);
    if (showShop == true) {
      Singleton<PanelShop>.Instance.Show();
    } else {
      Singleton<UserNotifications>.Instance.ShowSimpleNotification(
          NoInetCaptionText,
          NoInetMessageText,
          "Ok");
    }
  }

  private void Touched() {
    StartCoroutine(TryToShowShop_Routine());
  }

  private void SetButtonEnabled(bool isEnabled) {
    collider.enabled = isEnabled;
    renderer.material.color = isEnabled ? ActiveColor : InactiveColor;
  }

  [EventHandler]
  private void HandleUnlocked(GameInfo.GameUnlocked ev) {
    SetButtonEnabled(false);
  }
}
