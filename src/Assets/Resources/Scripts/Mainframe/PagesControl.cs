/*
 * Builds the page navigation bar: a previous button, one button for each page from 0 to
 * GameInfo.PagesCount, and a next button when a later page exists, each with a PageSwitcher aimed
 * at its scene index. Building happens once on awake and also records the current page as reached
 * in GameInfo progress. Per-page settings can replace a button's number label with a texture icon
 * or an atlas sprite. The buttons are then laid out in a centred row, and whenever a menu page
 * appears the next arrow gets a punch rotation.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[RequireComponent( typeof( AutoSubscriber ) )]
public class PagesControl : Singleton<PagesControl>
{
	public GameObject ButtonPrevPagePrefab;
	public GameObject ButtonNextPagePrefab;
	public GameObject ButtonDefaultPagePrefab;
	public GameObject ButtonActivePagePrefab;
	/// <summary>
	/// Gap in local units between neighbouring buttons in the row.
	/// </summary>
	public float Space = 25;

	public bool UseCustomIconsFromAtals = true;
	public Material PageIconMaterial;
	public exAtlas PageIconDefaultAtlas;
	public GameObject PageLockMarker;
	
	[Serializable]
	public class PageCustomSettings
	{
		public int PageIndex;
		public Texture TextureDefaultIcon;
		public Texture TextureActiveIcon;
		public bool Enabled = true;
		public bool UseAtals = true;
		public string DefaultIconElement = string.Empty;
		public string ActiveIconElement = string.Empty;
	}
	
	public List< PageCustomSettings > CustomSettings = new List< PageCustomSettings >();
	
	private static PagesControl m_instance;
	
	public static PagesControl I { get { return m_instance; } }
	
	public void InitializeButtons()
	{
		List< GameObject > buttonObjects = new List< GameObject >();
		Func< GameObject, int, GameObject > createButton = ( prefab, sceneIndex ) =>
		{
			GameObject o = Instantiate( prefab ) as GameObject;
			o.transform.parent = transform;
			PageSwitcher switcher = ObjectUtils.GetOrAddComponent< PageSwitcher >( o );
			ObjectUtils.GetOrAddComponent< DefaultMouseInteraction >( o );
			// SetSceneIndex runs the lock and progress checks straight away, fading buttons for
			// pages that cannot be reached.
			switcher.SetSceneIndex( sceneIndex );

			buttonObjects.Add( o );
			return o;
		};

		Page page = Page.I;
		int currentIndex = page.SceneIndex < 0 ? Application.loadedLevel : page.SceneIndex;
		GameObject prevButton = createButton( ButtonPrevPagePrefab, currentIndex - 1 );
		
		// Index -1 passes both the lock and the progress checks, so on page 0 the previous button
		// is faded explicitly.
		if( currentIndex == 0 )
		{
			ObjectUtils.SafeAccessComponent< PageSwitcher >( prevButton, ( c ) =>
			{
				c.SetInactive();
			} );
		}

		//Unlock new page
		if( GameInfo.GetGameProgress() < currentIndex )
		{
			// Progress only moves forward: reaching page 5 with progress 3 sets it to 5, before
			// the page buttons check it.
			GameInfo.SetGameProgress( currentIndex );
		}
		
		// Creates PagesCount + 1 buttons, so page indices run from 0 to PagesCount inclusive.
		for( int i = 0; i < GameInfo.PagesCount + 1; ++i )
		{
			// Only the first enabled settings entry for this index is used.
			PageCustomSettings pageSettings = CustomSettings.Find( ( s ) => s.PageIndex == i && s.Enabled );
			bool isActiveIcon = i == currentIndex;
			GameObject prefab = isActiveIcon ? ButtonActivePagePrefab : ButtonDefaultPagePrefab;
			GameObject page_button = createButton( prefab, i );
			page_button.name = string.Format( "Button Page {0}", i );
			ObjectUtils.SafeAccessComponent< PageSwitcher>( page_button, ( c ) =>
			{
				if( pageSettings != null )
				{
					if( !pageSettings.UseAtals )
					{
						// Texture icons use the default texture even on the active page.
						c.SetCustomIcon( PageIconMaterial, pageSettings.TextureDefaultIcon );
					}
					else if( PageIconDefaultAtlas != null && !string.IsNullOrEmpty( pageSettings.ActiveIconElement ) && !string.IsNullOrEmpty( pageSettings.DefaultIconElement ) )
					{
						if( UseCustomIconsFromAtals )
						{
							int iconIndex = PageIconDefaultAtlas.GetIndexByName( isActiveIcon ? pageSettings.ActiveIconElement : pageSettings.DefaultIconElement );
							c.ReplaceSprite( PageIconDefaultAtlas, iconIndex );
						}
						else
						{
							c.SetText( i.ToString() );
						}
					}
				}
				else
				{
					c.SetText( i.ToString() );
				}
			} );
		}
	
		if( currentIndex < GameInfo.PagesCount )
		{
			m_nextPageArrowObject = createButton( ButtonNextPagePrefab, currentIndex + 1 );
		}
		
		// Sums each sprite's full width plus Space, then removes the trailing Space; three buttons
		// 40 wide with Space 25 give 120 + 50 = 170, so the row starts at x = -85.
		float entire_width = 0;
		
		foreach( var o in buttonObjects )
		{
			var width = o.GetComponent< exSprite >().width * 0.5f;
			entire_width += width * 2 + Space;
		}
		
		entire_width -= Space;
		
		float x = -entire_width / 2;
		float y = 0;
		float z = 0;
		
		float last_width = 0;
		
		// Each centre is the previous centre plus both half-widths plus Space; in the example
		// above the centres land at -65, 0 and 65.
		for( int i = 0; i < buttonObjects.Count; ++i )
		{
			var button = buttonObjects[ i ];
			var width = button.GetComponent< exSprite >().width * 0.5f;
			x += last_width + width;
			button.transform.localPosition = new Vector3( x, y, z );
			x += Space;
			last_width = width;
		}
	}
	
	protected override void OnAwake()
	{
		m_instance = this;
		// Buttons are built during awake, so Page.I and GameInfo must already be usable at this
		// point.
		InitializeButtons();
	}
	
	[GEvents.EventHandler]
	private void OnPageAppear( Page.PageAppear ev )
	{
		// Only menu scenes animate the next arrow, and only when one was created.
		if( Page.I.IsMenuScene && m_nextPageArrowObject != null )
		{
			iTween.PunchRotation( m_nextPageArrowObject, Vector3.forward * 90, 4 );
		}
	}
	
	private GameObject m_nextPageArrowObject = null;
}
