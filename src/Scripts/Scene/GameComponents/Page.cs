/*
 * Per-scene controller for pages. It keeps a registry of named page events: defaults from
 * PageDefaultEvent attributes on Page and its methods, plus events set in the inspector.
 * Subscriptions and raises arrive as PageCalls events and are dispatched by uid. It also switches
 * between the persistent gameplay music and the menu music. Scene loading goes through a fade, and
 * the next scene is chosen from progress, the free-level limit and the unlock state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using static GEvents;

[RequireComponent(typeof(AutoSubscriber))]
public class Page : MonoBehaviour 
{
	#region METHODS:
	
	#region FIELDS:
    /// <summary>
    /// Shared across scenes. It is created by the first page that starts and survives loads, so
    /// later pages reuse its AudioSource.
    /// </summary>
    static GameObject m_musicObject;
    static GameObject m_screenHelperObject;

    static Page m_instance;

    public AudioClip            Music;
    public AudioClip            MenuMusic;

    /// <summary>
    /// Before any scene has been left, there is no previous level name and the index is -1.
    /// </summary>
    static Page()
    {
        PreviousLevelName = string.Empty;
        PreviousLevelIndex = -1;
    }

    public static string PreviousLevelName {
        get; private set;
    }

    public static int PreviousLevelIndex {
        get; private set;
    }

    public bool IsMenuScene = false;

    [Serializable]
    public class PageEvent
    {
        public string Uid;
        public string Name;
    }

    [AttributeUsage( AttributeTargets.Method | AttributeTargets.Class )]
    public class AcquireInputEventsAttribute : Attribute
    {}

    public List<PageEvent>  Events = new List<PageEvent>();

    /// <summary>
    /// Maps an event uid to its handlers. It is created on first use.
    /// </summary>
    Dictionary<string, List<Action<string> > >  m_pageEventHandlers;
    List<PageEvent>  m_defaultPageEvents;
    bool             m_defaultIsInited;

    /// <summary>
    /// When set, replaces the computed next scene in HandleActivateNextScene.
    /// </summary>
    public string   OverrideNextScene = string.Empty;
    /// <summary>
    /// When 0 or more, used instead of the loaded level index as this page's position in the level
    /// sequence.
    /// </summary>
    public int      SceneIndex = -1;

    public static Page I
    {
        get{ 
            if( m_instance == null )
                m_instance = GameObject.FindObjectOfType( typeof( Page ) ) as Page;
            return m_instance;
        }
    }	

    
    

    public string[] GetAllEventNames()
    {
        List<PageEvent> allEvents = GetAllEvents();
        string[] allEventNames = new string[ allEvents.Count ];

        for( int eventCount = 0; eventCount < allEvents.Count; ++eventCount ){
            allEventNames[ eventCount ] = allEvents[ eventCount ].Name;
        }

        return allEventNames;
    }

    void EnumerateDefaultPageEvents_Methods( Action<MethodInfo, PageDefaultEventAttribute> callback )
    {
        Type pageType = typeof(Page);
        MethodInfo[] methods = pageType.GetMethods(  BindingFlags.Public |
                                     BindingFlags.NonPublic |
                                     BindingFlags.Instance |
                                     BindingFlags.Static );
        foreach( MethodInfo method in methods )
        {
            foreach( PageDefaultEventAttribute attrib in method.GetCustomAttributes( typeof( PageDefaultEventAttribute ), true ) )
            {
                callback( method, attrib );                        
            }
        }
    }

    /// <summary>
    /// The default events are gathered once per page: class-level attributes first, then method
    /// attributes. Each call returns a new list with the inspector Events appended, so indices
    /// follow that order.
    /// </summary>
    public List<PageEvent> GetAllEvents()
    {
        if( !m_defaultIsInited )
        {
            m_defaultIsInited = true;
            m_defaultPageEvents = new List<PageEvent>();
            Type pageType = typeof(Page);
            foreach( PageDefaultEventAttribute attrib in pageType.GetCustomAttributes( typeof( PageDefaultEventAttribute ), true ) )
            {
                m_defaultPageEvents.Add( attrib.Event );                        
            }

            EnumerateDefaultPageEvents_Methods( ( method, attrib ) => {
                m_defaultPageEvents.Add( attrib.Event );   
            } );
        }

        List<PageEvent> allEvents = new List<PageEvent>( m_defaultPageEvents );
        allEvents.AddRange( Events );
        return allEvents;
    }

    public void RaiseGameDone()
    {
        RaiseEventByName( "Game Done" );
    }

    public void RaiseEventByName( string eventName )
    {
        var eventUid = GetEventUid( eventName );
        if( String.IsNullOrEmpty( eventUid ) )
        {
            Logs.LogE( "Page Event '{0}' not registered", eventName );
        }

        GEvents.ActionEvent<PageCalls.RaiseEvent>.Call( new PageCalls.RaiseEvent(){ EventUid = eventUid } );
    }

    /// <summary>
    /// Returns an empty string for an unknown uid.
    /// </summary>
    public string GetEventName( string eventUid )
    {
        var eventInfo = GetAllEvents().Find( (pageEvent )=> pageEvent.Uid == eventUid );
        return eventInfo == null ? string.Empty : eventInfo.Name;
    }

    /// <summary>
    /// Returns -1 for an unknown uid.
    /// </summary>
    public int GetEventIndex( string eventUid )
    {
        return GetAllEvents().FindIndex( ( pageEvent )=> pageEvent.Uid == eventUid );
    }

    /// <summary>
    /// With duplicate names, the first match in GetAllEvents order wins. An unknown name gives an
    /// empty string.
    /// </summary>
    public string GetEventUid( string eventName )
    {
        var eventInfo = GetAllEvents().Find( (pageEvent )=> pageEvent.Name == eventName );
        return eventInfo == null ? string.Empty : eventInfo.Uid;
    }

    #region EVENTS MANAGEMENT

    /// <summary>
    /// With createEvents false, an unknown uid returns null instead of adding an entry.
    /// </summary>
    List< Action<string> > GetEventHandlers( string eventUid, bool createEvents )
    {
        if( m_pageEventHandlers == null )
        {
            m_pageEventHandlers = new Dictionary<string, List<Action<string>>>();
        }

        List< Action<string> > result = null;
        if( !m_pageEventHandlers.TryGetValue( eventUid, out result ) && createEvents )
        {
            result = new List<Action<string>>();
            m_pageEventHandlers.Add( eventUid, result );
        }
        return result;
    }

    [EventHandler]
    void SubscribeToEvent( PageCalls.SubscribeToEvent ev )
    {
        // Requests without a handler or uid are ignored. The same handler subscribed twice is
        // called twice.
        if( ev.Handler != null && !string.IsNullOrEmpty( ev.EventUid ) )
        {
            List<Action<string>> eventHandlers = GetEventHandlers( ev.EventUid, true );
            eventHandlers.Add( ev.Handler );
        }
    }

    [EventHandler]
    void RaiseEvent( PageCalls.RaiseEvent ev )
    {
        List<Action<string>> eventHandlers = GetEventHandlers( ev.EventUid, false );
        if( eventHandlers != null )
        {
            // Handlers receive the event name resolved from the uid, which is empty if the uid is
            // not in the registry.
            string eventName = GetEventName( ev.EventUid );
            eventHandlers.ForEach( ( h ) => { 
                h( eventName );
            } );
        }
    }

    #endregion

    [PageDefaultEvent( "Game Done", "0F14FB22-0D4B-4E06-BBB7-BA2F12BFADAF" ) ]
    void GameDone( string eventName )
    {
        GameIsDone.Call();                
    }

    [EventDescription( HandlerRequirement = HandlerRequirementType.NotRequired )]
    public class PageClosed : ActionEvent<PageClosed>
    {
        public ClosePageReason Reason;
    }

    [EventHandler]
    void HandleGameIsDone( GameIsDone ev )
    {
        m_closeReason = ClosePageReason.GameComplete;
    }

    /// <summary>
    /// Each attributed method is wrapped in a handler that calls it by reflection with the
    /// attribute's event name. Static methods are invoked with no target.
    /// </summary>
    void InitializeDefaultPageEventsHandlers()
    {
        EnumerateDefaultPageEvents_Methods( ( method, attrib ) => {

            List<Action<string>> eventHandlers = GetEventHandlers( attrib.Event.Uid, true );   
            Action<string> handler = ( evName ) => {
                
                object[] parameters = new object[]{ attrib.Event.Name };
                if( method.IsStatic )
                                    method.Invoke( null, parameters );
                else
                    method.Invoke( this, parameters );
            };
            eventHandlers.Add( handler );
        } );
    }

    void Awake()
    {
        if( gameObject.GetComponent<AppConfig>() == null ) {
            gameObject.AddComponent<AppConfig>();
        }

        // Runs in Awake so the default events are wired before anything can raise them.
        InitializeDefaultPageEventsHandlers();
    }	
	
    [EventDescription( HandlerRequirement = HandlerRequirementType.NotRequired )]
    public class PageAppear : ActionEvent<PageAppear>
    {}

    void Start()
    {
        AudioSource source = null;
        // The first page to start creates the looping music object at half volume with its own
        // gameplay clip.
        if( m_musicObject == null ) {
            m_musicObject = new GameObject( "!Music", typeof(AudioSource) );
            DontDestroyOnLoad( m_musicObject );

            source              = m_musicObject.audio;
            source.clip         = this.Music;
            source.loop         = true;
            source.volume       = 0.5f;
        }

        source = m_musicObject.audio;
        var menuMusic = GameObject.FindObjectOfType(typeof(MenuMusic)) as MenuMusic;
        // Gameplay scenes rewind the menu music, swap to this page's clip if it differs, and make
        // sure it is playing.
        if( !IsMenuScene )
        {
            if( menuMusic != null && menuMusic.audio.isPlaying )
            {
                menuMusic.audio.Stop();    
                menuMusic.audio.time = 0.0f;
            }
            if( source.clip != Music )
            {
                source.Stop();
                source.time = 0;                
                source.clip = Music;
                source.Play();
            }
            if( !source.isPlaying ) 
            {
                source.time = 0.0f;
                source.Play();
            }
        }
        else
        {
            // Menu scenes create the menu music object if needed, stop the gameplay music and
            // start the menu music. The MenuMusic component keeps the object alive across loads.
            if( menuMusic == null ) {
                menuMusic = new GameObject( "Menu Music", typeof(AudioSource), typeof(MenuMusic) ) {
                    audio = { clip = MenuMusic, loop = true, playOnAwake = false }
                }.GetComponent<MenuMusic>();                
            }

            if( source.isPlaying )
            {
                source.Stop();
                source.time = 0.0f;
            }

            if( menuMusic != null && !menuMusic.audio.isPlaying )
            {
                menuMusic.audio.Play();                
            }
        }
    }

    public class GameIsDone : ActionEvent<GameIsDone>
    {}

    [EventDescription( HandlerRequirement = HandlerRequirementType.Required )]
    public class ActivateScene : ActionEvent<ActivateScene>
    { 
        public string   SceneName = string.Empty;
        public int      SceneIndex = -1;
    }

    [EventDescription( HandlerRequirement = HandlerRequirementType.Required )]
    public class ActivateNextScene : ActionEvent<ActivateNextScene>
    { }

    [EventDescription( HandlerRequirement = HandlerRequirementType.NotRequired )]
    public class StartTellerIsDone : ActionEvent<StartTellerIsDone>
    {}

    public enum ClosePageReason
    {
        GameComplete,
        JustClosed
    }

    /// <summary>
    /// Becomes GameComplete once GameIsDone fires, and is passed along with PageClosed when the
    /// page is left.
    /// </summary>
    ClosePageReason m_closeReason = ClosePageReason.JustClosed;

    /// <summary>
    /// Raises PageClosed and then asks the screen fader to fade, loading when the fade is done. If
    /// no fader handles the request, the load happens immediately. The previous level is recorded
    /// just before loading.
    /// </summary>
    private void LoadLevel( Action loadFunc ) {
        Action fadeDone = ()=> {
            PreviousLevelName = Application.loadedLevelName;
            PreviousLevelIndex = Application.loadedLevel;
            loadFunc();
        };

        GEvents.ActionEvent<PageClosed>.Call( new PageClosed(){ Reason = m_closeReason } );
        try
        {
            ActionEvent<ScreenFader.StartFade>.Call( new ScreenFader.StartFade(){ FadeDone = fadeDone } );
        }
        catch( EventRequirementException )
        {
            fadeDone(); 
        }
    }

    void LoadLevelByIndex( int levelIndex ) {
        // Negative indices, such as the default -1 from ActivateScene, are ignored.
        if( levelIndex < 0 ) {
            return;
        }
        LoadLevel( () => {
            Application.LoadLevel( levelIndex );
        } );
    }

    void LoadLevelByName( string sceneName ) {
        if( string.IsNullOrEmpty( sceneName ) ) {
            Logs.Log( "Call Page.LoadLevel, but scene name isn't specified" );
            return;
        }

        // Asking for the scene that is already loaded does nothing.
        if( Application.loadedLevelName == sceneName )
            return;

        LoadLevel( () => {
            Application.LoadLevel( sceneName );
        } );
    }

    [EventHandler]
    void HandleActivateScene( ActivateScene ev ) {
        // A scene name takes priority over the index.
        if( !string.IsNullOrEmpty( ev.SceneName ) ) {
            LoadLevelByName( ev.SceneName );
        }
        else
        {
            LoadLevelByIndex( ev.SceneIndex );
        }
    }

    [EventHandler]
    void HandleActivateNextScene( ActivateNextScene ev ) {
        if( string.IsNullOrEmpty( OverrideNextScene ) )
        {
            int currentLevel = SceneIndex < 0 ? Application.loadedLevel : SceneIndex;

            // Example with FreeLevelsCount 3 and PagesCount 12: leaving level 3 while locked opens
            // the shop, leaving level 5 loads 6, and leaving level 12 marks the game complete and
            // opens the game-over scene.
            if( currentLevel == Singleton<GameInfo>.Instance.FreeLevelsCount
                && !Singleton<GameInfo>.Instance.GameIsUnlocked )
            {
                Debug.Log( "Game is locked. There is no more free levels - load shop" );
                LoadLevelByName( Singleton<GameInfo>.Instance.Scene_Shop );
            }
            else
            if( currentLevel < GameInfo.PagesCount ) {
                LoadLevelByIndex( currentLevel + 1 );
            }
            else {
                GameInfo.GameIsCompleted = true;
                LoadLevelByName( Singleton<GameInfo>.Instance.Scene_GameOver );
            }
        }
        else {
            // An override that points at the game-over scene still marks the game as completed.
            if( OverrideNextScene == Singleton<GameInfo>.Instance.Scene_GameOver )
            {
                GameInfo.GameIsCompleted = true;
            }
            LoadLevelByName( OverrideNextScene );
        }
    }

    void Update()
    {
        if( Input.GetKeyDown( KeyCode.Escape ) )
        {
            // Escape quits from scene 0 and otherwise returns to scene 0 through the normal fade.
            if( Application.loadedLevel == 0 )
                Application.Quit();
            else
                LoadLevelByIndex( 0 );
        }
    }

    [EventHandler]
    void HandleSetPause( AppEvents.SetPause ev ) {
        var menuMusic = GameObject.FindObjectOfType(typeof(MenuMusic)) as MenuMusic;
        // Pausing stops the menu music in any scene. Resuming restarts it only on menu scenes.
        if( ev.Pause ) {
            if( menuMusic )
            {
                menuMusic.audio.Stop();
            }
        }
        else
        {
            if( menuMusic != null && IsMenuScene )
                menuMusic.audio.Play();
        }
    }

    
	#endregion
}
#endregion FIELDS:
