/*
 * Drives the unlock-purchase panel in one of two modes. In Scene mode it is a standalone screen,
 * and leaving it switches scenes; in Banner mode it fades in over other UI and closes itself.
 * Start shows a loading price, waits for the product price, then wires the buttons. Purchase
 * events disable the controls while a purchase runs and move on when it succeeds. Visibility is
 * the UIPanel alpha driven by FadeHelper, which Show, Close and touch handling rely on.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AutoSubscriber))]
public class PanelShop : Singleton<PanelShop> {

	public enum PanelModeType {
		Scene,
		Banner
	}
	
	public PanelModeType PanelMode;
	
	public GameObject ButtonClose;
	public GameObject ButtonBuy;
	public GameObject ButtonBuyNoConnection;
	public GameObject ButtonRestore;
	public GameObject ButtonYoutube;
	
	public UILabel LabelPrice;
	public string LoadingPriceText = "????";
	
	public string TitleNoConnection;
	public string MessageNoConnection;	

	public GameObject InputBlocker;
	
	public GameObject Background;
	public FadeUiHelper FadeHelper;
	public float ShowPanelTime = 0.5f;
	
	/// <summary>
	/// The whole panel object is turned off when the game has no purchasable unlock.
	/// </summary>
	protected override void OnAwake() {
		if(!Singleton<GameInfo>.Instance.UsePurchasableUnlock) {
			gameObject.SetActive(false);
			return;
		}
	}
	
	/// <summary>
	/// Enables or greys out the close, buy and restore controls together; restore is changed only
	/// when it is assigned and active.
	/// </summary>
	void ActivateButtons(bool activate) {
		if(ButtonRestore != null && ButtonRestore.activeSelf) {
			ButtonRestore.GetComponent<UIButton>().isEnabled = activate;
		}
		LabelPrice.color = activate ? Color.white : Color.gray;
		ButtonClose.GetComponent<UIButton>().isEnabled = activate;
		ButtonBuy.GetComponent<UIButton>().isEnabled = activate;
	}
	
	/// <summary>
	/// Locks the close and buy buttons while a purchase is in progress, until the finished event
	/// re-enables them.
	/// </summary>
	[GEvents.EventHandler]
	void HandlePurchaseWasStarted(Tornevio.Purchase.PurchaseWasStarted ev) {
		ActivateButtons(false);
	}
	
	[GEvents.EventHandler]
	void HandlePurchaseWasFinished(Tornevio.Purchase.PurchaseWasFinished ev) {
		ActivateButtons(true);
		// A successful purchase in Scene mode opens the scene after the free levels, e.g. 3 free
		// levels gives SceneIndex 4; in Banner mode the panel just closes.
		if(ev.Success) {
			switch(PanelMode) {
				case PanelModeType.Scene:
					GEvents.ActionEvent<Page.ActivateScene>.Call(new Page.ActivateScene() { SceneIndex = Singleton<GameInfo>.Instance.FreeLevelsCount + 1 });
					break;
				case PanelModeType.Banner:
					Close();
					break;
			}
		}
	}	
	
	/// <summary>
	/// Shows the no-connection buy button in place of the normal one; without that button assigned,
	/// nothing changes.
	/// </summary>
	void SetNoConnectionButtons(bool noConnection) {
		if(ButtonBuyNoConnection != null) {
			ButtonBuyNoConnection.SetActive(noConnection);
			ButtonBuy.SetActive(!noConnection);
		}
	}	
	
	IEnumerator UpdatePrice_Routine() {		
		if (Singleton<Tornevio.Purchase.PurchaseManager>.Instance.PurchaseSupported) {
			Tornevio.Purchase.Product product = null;
			// Waits for the product lookup, whose callback stores the result; a null product means
			// no price was obtained, so the no-connection button is shown.
			yield return Singleton<GameInfo>.Instance.GetUnlockProductDescription(p => product = p);
			if(product != null) {
				SetNoConnectionButtons(false);
				ButtonBuy.GetComponent<UIButton>().isEnabled = true;
				LabelPrice.text = product.FormattedPrice;
			}
			else {
				SetNoConnectionButtons(true);
			}
		}
		else {
			SetNoConnectionButtons(true);
		}
	}
	
	IEnumerator Start() {
		if(PanelMode == PanelModeType.Scene) {
			InputBlocker.SetActive(false);
		}
		UIButton buttonBuy = ButtonBuy.GetComponent<UIButton>();
		
		if(ButtonRestore != null) {
			ButtonRestore.SetActive(Singleton<Tornevio.Purchase.PurchaseManager>.Instance.CanRestoreTransactions);
		}
		
		// Buy stays disabled under the loading text, and it is enabled only once a product price
		// is found.
		buttonBuy.isEnabled = false;
		LabelPrice.text = LoadingPriceText;
		
		yield return StartCoroutine(UpdatePrice_Routine());
		// Click handlers are attached only after the price lookup finishes, so clicks before then
		// do nothing; in Scene mode, closing returns to scene 0.
		UIEventListener.Get(ButtonClose).onClick += i => {
			switch(PanelMode) {
				case PanelModeType.Scene:
					GEvents.ActionEvent<Page.ActivateScene>.Call(new Page.ActivateScene() { SceneIndex = 0 });
					break;
				case PanelModeType.Banner:
					Close();
					break;
			}
		};
		
		UIEventListener.Get(ButtonBuy).onClick += i => {
			// Buying goes through the parental check first; only on approval is a mode-specific
			// stat event sent and the unlock started.
			Singleton<GameInfo>.Instance.ProcessParentalControl(isOk => {
				if(isOk) {
					if(PanelMode == PanelModeType.Banner) {
						Singleton<StatManager>.Instance.SimpleEvent("MenuShopBuy");
					}
					else {
						Singleton<StatManager>.Instance.SimpleEvent("SceneShopBuy");
					}
					Singleton<GameInfo>.Instance.UnlockGame();
				}
			});
			
		};	
		
		if(ButtonBuyNoConnection != null) {
			UIEventListener.Get(ButtonBuyNoConnection).onClick += i => {
				Singleton<UserNotifications>.Instance.ShowSimpleNotification(TitleNoConnection, MessageNoConnection, "Ok");
			};
		}
		
		if(PanelMode == PanelModeType.Banner) {
			UIButton buttonRestore = ButtonRestore.GetComponent<UIButton>();
			buttonRestore.isEnabled = Singleton<Tornevio.Purchase.PurchaseManager>.Instance.CanRestoreTransactions;
			UIEventListener.Get(ButtonRestore).onClick += i => {
				Singleton<GameInfo>.Instance.ProcessParentalControl(isOk => {
					if(isOk) {
						Singleton<StatManager>.Instance.SimpleEvent("MenuShopRestore");
						string unlockProductId = Singleton<GameInfo>.Instance.GetUnlockProductId();
						// Restore is requested only when an unlock product id is configured.
						if(!string.IsNullOrEmpty(unlockProductId)) {
							Singleton<GameInfo>.Instance.RestoreGameUnlock();
						}
					}
				});
			};
		}
		else {
			UIEventListener.Get(ButtonYoutube).onClick += i => {
				GameInfo.OpenYoutubeAd();
			};
		}
		
		if(FadeHelper != null) {
			var panel = gameObject.GetComponent<UIPanel>();
			// Starting at alpha 0 keeps the banner hidden, and IsVisible false, until FadeHelper
			// fades it in.
			panel.alpha = 0f;
			FadeHelper.OnFade += a => panel.alpha = a;
		}

		if(Application.loadedLevelName == Singleton<GameInfo>.Instance.Scene_Shop) {
			Singleton<StatManager>.Instance.SimpleEvent("ShopSceneShowed");
		}
	}
	
	void SetVisible(bool visible) {
		if(PanelMode != PanelModeType.Banner) {
			Debug.LogWarning(Logs.Fmt("Can't use PanelShop.SetVisible( {0} ), when it used is standalone scene", visible));
			return;
		}

		if(visible) {
			// With the default ShowPanelTime of 0.5, the fade takes 0.4 seconds.
			FadeHelper.FadeIn(ShowPanelTime * 0.8f);
		}
		else {
			FadeHelper.FadeOut(ShowPanelTime * 0.8f);
		}
	}
	
	public void Show() {
		// Nothing is shown while OtherGamesPanel2 exists and reports being open.
		if(Singleton<OtherGamesPanel2>.Exists && Singleton<OtherGamesPanel2>.Instance.IsOpened) {
			return;
		}
		if(PanelMode == PanelModeType.Banner) {
			Singleton<StatManager>.Instance.SimpleEvent("ShopMenuShowed");
		}
		StartCoroutine(Show_Routine());
	}
	
	IEnumerator Show_Routine() {
		// The price is fetched again on each show, before the fade starts.
		yield return StartCoroutine(UpdatePrice_Routine());
		SetVisible(true);
	}
	
	public void Close() {
		SetVisible(false);
	}

	/// <summary>
	/// In Scene mode, the input blocker follows the parental-control UI and is active while that UI
	/// is shown.
	/// </summary>
	[GEvents.EventHandler]
	void HandleParentalControlUiShowed(ParentalControlUiShowed ev) {
		if(PanelMode == PanelModeType.Scene) {
			InputBlocker.SetActive(ev.Showed);
		}
	}
	
	public bool IsVisible {
		get {
			return gameObject.GetComponent<UIPanel>().alpha > 0f;
		}
	}	
	
	/// <summary>
	/// A touch while the banner is visible closes it unless some hit along the touch ray is the
	/// Background collider, so taps outside the panel dismiss it.
	/// </summary>
	[GEvents.EventHandler]
	void HandleTouchBegan(InputEvents.TouchBegan ev) {
		if(!IsVisible || PanelMode != PanelModeType.Banner || Background == null) {
			return;
		}
		
		UICamera nguiCamera = UICamera.FindCameraForLayer(LayerMask.NameToLayer("Gui 2D"));
		if(nguiCamera == null) {
			Debug.LogWarning("Can't find camera for Gui 2D layer");
			return;
		}
				
		Camera camera = nguiCamera.camera;
        var ray = camera.ScreenPointToRay(ev.Position);
		
        var hits = Physics.RaycastAll(ray);
		
		bool shoudlClose = true;
		
		foreach(var hit in hits) {
			if(hit.collider.gameObject == Background) {
				shoudlClose = false;
				break;
			}
		}
		
		if(shoudlClose) {
			Close();
		}
	}
	
	/// <summary>
	/// Closing on unlock fades only in Banner mode; in Scene mode, SetVisible logs a warning and
	/// returns.
	/// </summary>
	[GEvents.EventHandler]
	void HandleGameUlocked(GameInfo.GameUnlocked ev) {
		Close();
	}		
}
