/*
 * Page button that loads a scene by name or index when touched, unless it is locked, beyond the
 * player's progress, or the page already shown. Locking follows GameInfo: without the unlock,
 * indices above the free level count are locked and show a lock marker, created on demand from the
 * PagesControl prefab. Inactive buttons are drawn at half alpha and lose their scene name. A
 * GameUnlocked event, subscribed while the button is enabled, marks it active and reruns the
 * checks. Setters fill in a button's label, icon, sprite and target.
 */
using UnityEngine;
using System;

[Page.AcquireInputEvents]
public class PageSwitcher : MonoBehaviour
{
	public GameObject LockMarker;
	public string SceneName = string.Empty;
	public int SceneIndex = -1;
	
	public bool InteractWithMouse = true;
	
	private bool m_isActive = true;
	
	private GEvents.ISubscriber m_eventSubscriber;
	
	private void Awake()
	{
		// The marker starts hidden; CheckLockedState shows it when needed.
		if( LockMarker != null )
			LockMarker.SetActive( false );

		Utils.SetupDefaultCollider( gameObject );
		
		// Clears any label left in the prefab; SetText fills it in later.
		exSpriteFont textFont = gameObject.GetComponentInChildren<exSpriteFont>();
		if( textFont != null )
			textFont.text = string.Empty;
	}
	
	private void OnEnable()
	{
		m_eventSubscriber = GEvents.I.Subscribe< GameInfo.GameUnlocked >( ( ev ) =>
		{
			m_isActive = true;
			// Start reruns the lock and progress checks against the new unlock state.
			Start();
		} );
	}
	
	private void OnDisable()
	{
		if( m_eventSubscriber != null )
		{
			m_eventSubscriber.Unsubscribe();
			m_eventSubscriber = null;
		}
	}
	
	public bool IsLocked()
	{
		// Example: while the game is not unlocked and FreeLevelsCount is 3, index 3 is free and
		// index 4 is locked; once the game is unlocked nothing is locked.
		bool witholdUnlockLocked = !Singleton<GameInfo>.Instance.GameIsUnlocked;
		if( witholdUnlockLocked )
			return SceneIndex > Singleton<GameInfo>.Instance.FreeLevelsCount;
		return false;
	}
	
	private GameObject GetLockMarker()
	{
		// A marker is instantiated only when none is assigned and a PagesControl exists; otherwise
		// the assigned marker or null is returned.
		if( LockMarker == null && PagesControl.Exists )
		{
			LockMarker = Instantiate( Singleton<PagesControl>.Instance.PageLockMarker ) as GameObject;
			LockMarker.transform.parent = gameObject.transform;
			LockMarker.transform.localPosition = new Vector3( 0, 0, -0.3f );
			LockMarker.transform.localRotation = Quaternion.identity;
			LockMarker.transform.localScale = Vector3.one;
		}
		return LockMarker;
	}
	
	private bool CheckLockedState()
	{
		bool isLocked = IsLocked();
		if( IsLocked() )
		{
			GetLockMarker().SetActive( true );
		}
		else
		{
			if( LockMarker != null )
				LockMarker.SetActive( false );
		}
		
		return isLocked;
	}
	
	private void Start()
	{
		// Index 0 skips the progress comparison here, while SetSceneIndex compares every index
		// with progress.
		if( CheckLockedState() || SceneIndex > 0 && SceneIndex > GameInfo.GetGameProgress() )
		{
			SetInactive();
		}
	}
	
	public void SetText( string text )
	{
		exSpriteFont textFont = gameObject.GetComponentInChildren<exSpriteFont>();
		if( textFont != null )
		{
			textFont.text = text;

			// Single-character labels keep uniform scale and longer ones are narrowed, for example
			// "7" against "12".
			if( text.Length == 1 )
				textFont.scale = new Vector2( 0.9f, 0.9f );
			else
				textFont.scale = new Vector2( 0.62f, 0.9f );
		}
		else
		{
			Debug.LogWarning( "Attempt to set text on button object, but sprite font object isn't found" );
		}
	}
	
	public void SetCustomIcon( Material m, Texture texture )
	{
		GameObject icon = new GameObject( "Icon", typeof( MeshRenderer ), typeof( MeshFilter ) );
		icon.transform.parent = transform;
		icon.transform.localPosition = new Vector3( 0, 0, -0.05f );
		
		MeshFilter meshFilter = icon.GetComponent< MeshFilter >();
		// The plane mesh is sized from the texture's width and height.
		meshFilter.mesh = GeomUtils.CreatePlaneMesh( texture.width, texture.height );
		
		MeshRenderer renderer = icon.GetComponent< MeshRenderer >();
		// Reading renderer.material gives this icon its own material instance, so setting its
		// texture and colour leaves the shared asset untouched; the icon takes the label's top
		// colour.
		if( m != null )
		{
			renderer.material = m;
			renderer.material.mainTexture = texture;
			exSpriteFont textFont = gameObject.GetComponentInChildren<exSpriteFont>();
			if( textFont != null )
			{
				renderer.material.color = textFont.topColor;
			}
		}
	}
	
	public void ReplaceSprite( exAtlas atlas, int atlasIndex )
	{
		ObjectUtils.SafeAccessComponent< exSprite >( gameObject, ( sprite ) =>
		{
			sprite.SetSprite( atlas, atlasIndex, false );
			sprite.customSize = false;
		} );
	}
	
	public void SetSceneName( string sceneName )
	{
		SceneName = sceneName;
	}
	
	public void SetSceneIndex( int sceneIndex )
	{
		SceneIndex = sceneIndex;
		SceneName = string.Empty;

		if( CheckLockedState() || SceneIndex > GameInfo.GetGameProgress() )
		{
			SetInactive();
		}
	}
	
	public void SetInactive()
	{
		m_isActive = false;

		Func<Color, float, Color> withAlpha = ( c, a ) => new Color( c.r, c.g, c.b, a );
		
		// With the name cleared, LoadLevel can only use the index from here on.
		SceneName = string.Empty;
		float alpha = 0.5f;
		foreach( exSprite xsprite in GetComponentsInChildren< exSprite >() )
			xsprite.color = withAlpha( xsprite.color, alpha );
		foreach( exSpriteFont font in GetComponentsInChildren< exSpriteFont >() )
		{
			font.topColor = withAlpha( font.topColor, alpha );
			font.botColor = withAlpha( font.botColor, alpha );
		}
	}
	
	public void LoadLevel()
	{
		// The lock and progress gates are checked again at click time, because progress or the
		// unlock may have changed since setup.
		if( IsLocked() || SceneIndex > GameInfo.GetGameProgress() )
			return;
		
		// Lets other components on the button react before the scene request goes out.
		gameObject.SendMessage( "OnSwitchLevel", SendMessageOptions.DontRequireReceiver );
		
		// A scene name takes precedence over the index; with no name and a negative index, nothing
		// is sent.
		if( !string.IsNullOrEmpty( SceneName ) )
		{
			GEvents.ActionEvent< Page.ActivateScene >.Call( new Page.ActivateScene() { SceneName = SceneName } );
		}
		else if( SceneIndex >= 0 )
		{
			GEvents.ActionEvent< Page.ActivateScene >.Call( new Page.ActivateScene() { SceneIndex = SceneIndex } );
		}
	}
	
	private void ForceTouch( Action forceTouchMarker )
	{
		forceTouchMarker();
	}
	
	private void Touched()
	{
		if( !IsCurrentPage )
		{
			LoadLevel();
		}
	}

	public bool IsCurrentPage
	{
		get
		{
			Page page = Page.I;
			// A negative Page index means the current page comes from Unity's loaded level.
			int index = page.SceneIndex < 0 ? Application.loadedLevel : page.SceneIndex;
			return index == SceneIndex;
		}
	}

	private void BeforeMouseInteraction( Action< bool > interactCallback )
	{
		// Mouse interaction is allowed only on active buttons for pages other than the current
		// one.
		interactCallback( !IsCurrentPage && m_isActive );
	}
}
