/*
 * Manages a panel of icons for other games: it builds and lays out the icons from game data, opens
 * and closes the panel with a fade, and closes it when a touch lands outside its background. Game
 * data and icon textures arrive through GEvents handlers after Start asks the data provider to
 * process. PrepareOtherGameIcons reuses or creates icon objects under GameIconsRoot, then
 * RepositionIcons lays them out. SetVisible is the only place that changes IsOpened. It also
 * toggles the icon colliders and starts the fade, which drives Panel.alpha through the OnFade
 * callback. Scrolling is passed on to the child UIOtherGamesPanel.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(AutoSubscriber))]
public class OtherGamesPanel2 : Singleton<OtherGamesPanel2>
{
	public enum IconPositionOrderType
	{
		Rows = 0,
		Columns = 1,
	}

	public Transform GameIconsRoot;
	public GameObject OtherGameIconPrefab;
	public Texture DefaultIconTexture;
	public UIPanel Panel;
	public GameObject Background;
	public FadeUiHelper FadeHelper;
	public Camera WorkCamera;
	/// <summary>
	/// Set on every opening, whether manual or automatic, so the delayed auto-open in
	/// HandleFinishInitializeData does nothing once the panel has been shown.
	/// </summary>
	private bool m_alreadyAutoOpened;
	public IconPositionOrderType IconPositionOrder;
	public float ShowPanelTime = 0.5f;
	public float IconOffset = 170f;
	public float IconYOffset = 160f;

	public bool IsOpened { get; private set; }

	public int TotalIconLines
	{
		get { return 2; }
	}

	public int TotalIcons
	{
		get { return GameIconsRoot.childCount; }
	}

	/// <summary>
	/// Counts every child of GameIconsRoot, spread over the two lines and rounded up; for example,
	/// 5 icons give ceil(2.5) = 3 per line.
	/// </summary>
	public int IconsPerLine
	{
		get { return Mathf.CeilToInt((float)TotalIcons / TotalIconLines); }
	}

	private void Start()
	{
		IsOpened = false;
		// Only starts the provider; the results come back through the event handlers below, which
		// build the icons.
		Singleton<OtherGamesDataProvider2>.Instance.Process();
		OtherGameIconPrefab.SetActive(false);
		// The fade helper owns the alpha animation, and this callback copies each step onto the
		// panel.
		FadeHelper.OnFade += (float alpha) =>
		{
			Panel.alpha = alpha;
		};
		Panel.alpha = 0f;
		ActivateIcons(false);
	}

	private void SetVisible(bool visible)
	{
		// Repeated Show or Close calls are no-ops, so the stats event and the fade fire once per
		// real transition.
		if (IsOpened == visible)
			return;

		if (visible)
			m_alreadyAutoOpened = true;

		IsOpened = visible;

		if (visible)
		{
			ActivateIcons(true);
			UIOtherGamesPanel scrollPanel = gameObject.GetComponentInChildren<UIOtherGamesPanel>();
			if (scrollPanel != null)
				scrollPanel.ResetPosition();

			Singleton<StatManager>.Instance.OtherGamesPanelOpenedEvent();
			Panel.gameObject.SetActive(true);
			// The fade takes 80% of ShowPanelTime, which is 0.4 s with the default of 0.5.
			FadeHelper.FadeIn(ShowPanelTime * 0.8f);
		}
		else
		{
			ActivateIcons(false);
			FadeHelper.FadeOut(ShowPanelTime * 0.8f);
		}
	}

	private void ActivateIcons(bool activate)
	{
		for (int i = 0; i < GameIconsRoot.childCount; i++)
		{
			Transform icon = GameIconsRoot.GetChild(i);
			// Turning the colliders off keeps hidden icons from receiving touches and drags; this
			// assumes every child has a collider.
			icon.collider.enabled = activate;
		}
	}

	public void Show()
	{
		SetVisible(true);
	}

	public void Close()
	{
		SetVisible(false);
	}

	public void ScrollNext()
	{
		UIOtherGamesPanel scrollPanel = gameObject.GetComponentInChildren<UIOtherGamesPanel>();
		scrollPanel.ScrollToNextIconsPage();
	}

	public void ScrollPrev()
	{
		UIOtherGamesPanel scrollPanel = gameObject.GetComponentInChildren<UIOtherGamesPanel>();
		scrollPanel.ScrollToPrevIconsPage();
	}

	private void PrepareOtherGameIcons(List<OtherGamesDataProvider2.GameEntry> games)
	{
		List<OtherGameIcon2> icons = new List<OtherGameIcon2>(GameIconsRoot.gameObject.GetComponentsInChildren<OtherGameIcon2>());
		int index = 0;

		games.ForEach((OtherGamesDataProvider2.GameEntry gameData) =>
		{
			// Existing icons are matched by Title and only refreshed. The running number in a new
			// icon's name counts only the icons created in this call.
			OtherGameIcon2 icon = icons.Find((OtherGameIcon2 existing) => existing.Title == gameData.Title);
			if (icon == null)
			{
				GameObject iconObject = (GameObject)Instantiate(OtherGameIconPrefab);
				iconObject.name = Logs.Fmt("Icon {0:00} ({1})", ++index, gameData.Uid);
				iconObject.transform.parent = GameIconsRoot;
				iconObject.transform.localScale = Vector3.one;
				iconObject.transform.localPosition = Vector3.zero;
				iconObject.SetActive(true);
				icon = iconObject.GetComponent<OtherGameIcon2>();
			}
			icon.SetGameData(gameData, DefaultIconTexture);
		});

		RepositionIcons();
	}

	/// <summary>
	/// In Rows mode with 5 icons (3 per line) and IconOffset 170, icons sit at x 0, 170, 340; the
	/// fourth wraps to x 0 one IconYOffset lower, and the fifth goes to 170. Wrapping stops on the
	/// last line, so any extra icons keep extending it. In Columns mode each icon steps down, and
	/// after two lines the next column starts back at the prefab's y, IconOffset further right.
	/// </summary>
	private void RepositionIcons()
	{
		float x = 0f;
		int iconsPerLine = IconsPerLine;
		float startY = OtherGameIconPrefab.transform.localPosition.y;
		float y = startY;
		int column = 1;
		int line = 1;

		for (int i = 0; i < TotalIcons; i++)
		{
			Transform icon = GameIconsRoot.GetChild(i);
			icon.localPosition = new Vector3(x, y, 0f);

			switch (IconPositionOrder)
			{
			case IconPositionOrderType.Rows:
				x += IconOffset;
				if (++column > iconsPerLine && line < TotalIconLines)
				{
					line++;
					column = 0;
					x = 0f;
					y -= IconYOffset;
				}
				break;
			case IconPositionOrderType.Columns:
				y -= IconYOffset;
				if (++line > TotalIconLines)
				{
					y = startY;
					x += IconOffset;
					line = 1;
				}
				break;
			}
		}
	}

	[GEvents.EventHandlerAttribute]
	private void HandleGamesDataLoaded(OtherGamesEvents2.GamesDataLoaded ev)
	{
		PrepareOtherGameIcons(ev.GameEntries);
	}

	[GEvents.EventHandlerAttribute]
	private void HandleGamesIconLoaded(OtherGamesEvents2.GameIconLoaded ev)
	{
		List<OtherGameIcon2> icons = new List<OtherGameIcon2>(GameIconsRoot.gameObject.GetComponentsInChildren<OtherGameIcon2>());
		// Textures are matched by Uid, while entries are matched by Title in
		// PrepareOtherGameIcons.
		OtherGameIcon2 icon = icons.Find((OtherGameIcon2 existing) => existing.Uid == ev.Uid);
		if (icon != null)
		{
			icon.SetIconTexture(ev.TextureIcon);
		}
		else
		{
			Debug.LogWarning(Logs.Fmt("Notified that game icon loaded, but game entry isn't exist: '{0}'", ev.Uid));
		}
	}

	[GEvents.EventHandlerAttribute]
	private void HandleFinishInitializeData(OtherGamesEvents2.FinishInitializeData ev)
	{
		PrepareOtherGameIcons(ev.GameEntries);
		// The panel opens automatically after 3 s only when the provider reports a changed
		// version, and only if nothing has opened it in the meantime.
		if (Singleton<OtherGamesDataProvider2>.Instance.VersionIsChanged)
		{
			Utils.DoWithDelay(this, 3f, () =>
			{
				if (!m_alreadyAutoOpened)
					SetVisible(true);
			});
		}
	}

	[GEvents.EventHandlerAttribute]
	private void HandleTouchBegan(InputEvents.TouchBegan ev)
	{
		// Touches are ignored while the panel is closed or while the parental control panel is
		// open.
		if (!IsOpened || Singleton<ParentalControl2>.Exists && Singleton<ParentalControl2>.Instance.IsOpened)
			return;

		UICamera uiCamera = UICamera.FindCameraForLayer(LayerMask.NameToLayer("Gui 2D"));
		if (uiCamera == null)
		{
			Debug.LogWarning("Can't find camera for Gui 2D layer");
			return;
		}

		Camera guiCamera = uiCamera.camera;
		Ray ray = guiCamera.ScreenPointToRay(ev.Position);
		// RaycastAll hits every collider along the ray, so a touch counts as inside when any hit
		// is the Background object, even behind icons. Otherwise the panel closes.
		RaycastHit[] hits = Physics.RaycastAll(ray);

		bool outside = true;
		foreach (RaycastHit hit in hits)
		{
			if (hit.collider.gameObject == Background)
			{
				outside = false;
				break;
			}
		}

		if (outside)
			Close();
	}
}
