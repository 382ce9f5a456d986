/*
 * Persistent singleton that holds game-wide settings and player state and handles the unlock
 * purchase. Purchase-related flags live in a GamePersistentData object that is loaded lazily from
 * GameDataStorage and written back through ModifyGameData. Progress, completion, rating and launch
 * counters live in PlayerPrefs behind static properties. Browser, store and video helpers pass
 * through ProcessParentalControl first. Page reads FreeLevelsCount, PagesCount and the shop and
 * game-over scene names here to decide scene navigation.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Text;
using Tornevio.Purchase;
using static GEvents;
using Tornevio;

[PersistentSingleton, SingletonResourcePrefab("Sys/Game Info"), RequireComponent(typeof(AutoSubscriber))]
public class GameInfo : Singleton<GameInfo>
{
    /// <summary>
    /// Cache of the "game/common" record. It stays null until the first ReadGameData call.
    /// </summary>
    private GamePersistentData m_persistentData;

    public string GameUnlockProduct;
    public bool UsePurchasableUnlock = true;

    public string NothingToRestoreDialogTitle = "Message";
    public string NothingToRestoreDialogMessage = "There is no products to restore";
    public string NothingToRestoreDialogButton = "OK";

    /// <summary>
    /// Number of levels playable while the game is locked. Page sends the player to the shop when
    /// leaving the level with this index.
    /// </summary>
    public int FreeLevelsCount = 3;

    public string Scene_Shop = "scene-shop";
    public string Scene_GameOver = "scene-gameover";

    public string AppRateUrl =  "rate url";
    public bool UseYoutubePlayer;
    public string YoutubeId = "youtube url";
    public string YoutubeAdId = "youtube ad url";
    public string YoutubeAndroidKey = "YOUR_YOUTUBE_ANDROID_KEY";

    public bool ParentalControlEnabled = true;
    public bool UseOtherGames = true;
    public bool HideAdvertisementAfterUnlock;

    [Serializable]
    public class GamePersistentData
    {
        public bool            LevelsUnlocked = false;
    }

    /// <summary>
    /// Every access goes through here. The first call restores "game/common" from storage, or
    /// creates default data if nothing is stored, and later calls reuse the cached object.
    /// </summary>
    public T ReadGameData<T>( Func<GamePersistentData, T> f )
    {
        if( m_persistentData == null )
        {
            GameDataStorage storage = GameDataStorage.Instance;
            if( storage.DataExists( "game/common" ) )
            {
                // Existing data that cannot be restored is treated as fatal rather than silently
                // replaced with defaults.
                if( !GameDataStorage.Instance.Restore<GamePersistentData>( "game/common", out m_persistentData ) )
                    throw new System.InvalidOperationException( "Fail to access to game/common data !" );
            }
            else
                m_persistentData = new GamePersistentData();
        }

        return f( m_persistentData );
    }

    /// <summary>
    /// Wraps the action in a function that returns VoidType so the single loading path in the
    /// generic overload is reused.
    /// </summary>
    public void ReadGameData( Action<GamePersistentData> f )
    {
        ReadGameData( ( data ) => {
            f( data );
            return VoidType.Value;
        } );
    }

    /// <summary>
    /// Mutates the cached object in place and then writes the whole record back to "game/common".
    /// The updated data is returned.
    /// </summary>
    public GamePersistentData ModifyGameData( Action<GamePersistentData> f )
    {
        return ReadGameData( ( data ) => {
            f( data );
            m_persistentData = data;
            GameDataStorage.Instance.Store( "game/common", data, false );
            return data;
        });
    }

    public GamePersistentData GameData
    {
        get{ return ReadGameData( (data) => { return data; } ); }
    }

    /// <summary>
    /// Always true when UsePurchasableUnlock is off. Otherwise it reflects the stored
    /// LevelsUnlocked flag.
    /// </summary>
    public bool GameIsUnlocked
    {
        get
        {
            bool retVal = true;

            if( UsePurchasableUnlock )
            {
                retVal = GameData.LevelsUnlocked;
            }

            return retVal;
        }
    }

    public class GameUnlocked : ActionEvent<GameUnlocked>
    {}

    public string GetUnlockProductId()
    {
        return GameUnlockProduct;
    }

    /// <summary>
    /// Looks up the store product for the unlock. The callback receives null right away when no
    /// product id is set or purchasing is unsupported, and in that case no coroutine is returned.
    /// </summary>
    public Coroutine GetUnlockProductDescription( Action<global::Tornevio.Purchase.Product> callback )
    {
        string productToFind = GetUnlockProductId();
        if( string.IsNullOrEmpty( productToFind )
            || !PurchaseManager.Instance.PurchaseSupported )
        {
            callback( null );
            return null;
        }

        return PurchaseManager.Instance.GetCatalog( ( catalog ) => {

            Product product = catalog.FindProductByInGameCode( productToFind );
            // A missing product is logged with the catalog's in-game and platform codes, and the
            // callback still runs with null.
            if( product == null )
            {
                Debug.LogWarning( 
                    Logs.Fmt( "Product ({0}) isn't defined within current catalog. Available products: [{1}]", 
                             productToFind, 
                              string.Join( ",", catalog.Products.Map( (pp) => Logs.Fmt("({0}:{1})", pp.InGameCode, pp.PlatformCode)) ) ) 
                     );
            }

            callback( product );
        } );
    }

    /// <summary>
    /// Only starts the purchase. The unlock itself is applied when the store reports the product
    /// through the purchase handler. If purchasing is unsupported, nothing happens.
    /// </summary>
    public void UnlockGame()
    {
        if( !GameIsUnlocked )
        {
            if( PurchaseManager.Instance.PurchaseSupported )
                PurchaseManager.Instance.PurchaseProduct( GetUnlockProductId() );
        }
        else
            Debug.LogWarning( "Game already is unlocked !" );
    }

    /// <summary>
    /// Restoring does not unlock anything here. The callback only tells the player when the
    /// restored product list lacks the unlock product.
    /// </summary>
    public void RestoreGameUnlock()
    {
        if( !GameIsUnlocked )
        {
            if( PurchaseManager.Instance.CanRestoreTransactions )
            {
                PurchaseManager.Instance.RestoreTransactions( ( products ) => {

                    if( !Array.Exists( products, (p) => { return p == "game.unlock"; } ) )
                    {
                        UserNotifications.Instance.ShowSimpleNotification( NothingToRestoreDialogTitle, NothingToRestoreDialogMessage, NothingToRestoreDialogButton );
                    }

                } );
            }
            else
                Debug.LogWarning( "Restore transactions isn't supported !" );
        }
        else
            Debug.LogWarning( "Game already is unlocked !" );
    }

    [System.Serializable]
    public class GameUnlockProductEntry
    {
        public RuntimePlatform Platform;
        public string ProductId;
    }

    /// <summary>
    /// Paired with HandlePurchaseWasFinished, so the activity indicator is shown for the whole
    /// purchase.
    /// </summary>
    [EventHandler]
    void HandlePurchaseWasStarted( PurchaseWasStarted ev ){
        UserNotifications.Instance.ShowActivity();
    }

    [EventHandler]
    void HandlePurchaseWasFinished( PurchaseWasFinished ev ){
        UserNotifications.Instance.HideActivity();
    }
    
#region SIMULATION
    [Serializable]
    public class SimulatedPlatforms
    {
        public SceneLoader.SimplePlatform ForScreenPlacement;
        public PlatformSpecificSettings.Platforms ForPlatformSpecific;
    }

    /// <summary>
    /// Platform choices used for screen placement and platform-specific settings.
    /// </summary>
    public SimulatedPlatforms SimulatedPlatform = new SimulatedPlatforms();

    #endregion
#region SYS INFO
    public static int DefaultScreenWidth = 1024;
    public static int DefaultScreenHeight = 768;

    /// <summary>
    /// Index of the last page level. It caps stored progress and marks where the game counts as
    /// completed.
    /// </summary>
    public static int PagesCount = 12;

    protected override void OnAwake()
    {
        Debug.Log( Logs.Fmt("SysInfo.  OS = [{0}], Device Model = [{1}]", SystemInfo.operatingSystem, SystemInfo.deviceModel ) );
    }

    /// <summary>
    /// Parses the API level from the OS string. For example, "... API-19 (...)" gives "API-19",
    /// which splits on '-' into "API" and "19", returning 19. The result is -1 off Android or when
    /// the marker is missing. On a failed parse, TryParse sets the value to 0.
    /// </summary>
    public static int AndroidAPILevel {
        get {
            int apiLvl = -1;
            if( Application.platform == RuntimePlatform.Android ) {

                string osPostfix = "API-";
                string os = SystemInfo.operatingSystem;

                int mark = os.IndexOf( osPostfix );
                if( mark >= 0 ) {

                    // The number runs up to the next space after the marker, or to the end of the
                    // string.
                    int next = os.IndexOf( ' ', mark );
                    if( next < 0 ) {
                        next = os.Length;
                    }

                    string subStr = os.Substring( mark, next - mark );
                    string[] strItems = subStr.Split( '-' );

                    if( !int.TryParse( strItems[ 1 ], out apiLvl ) ) {
                        Debug.LogWarning( Logs.Fmt("Incorrect version number: {0}", strItems[1] ) );
                    }
                }
                else
                    Debug.LogWarning( Logs.Fmt("'API-' not found within os string: {0}", os ) );
            }
            else
                Debug.LogWarning( Logs.Fmt("Attemp to get Android API Level, but current platform isn't Android: {0}", Application.platform ) );
            return apiLvl;
        }
    }
    #endregion
#region GAME SCREENS

    public enum AppRateState
    {
        NotRated,
        Rejected,
        Rated,
        Later
    }

    public static void OpenInBrowser( string url )
    {
        OpenInBrowserWithCallback( url, null );
    }

    public void ProcessParentalControl( Action<bool> f )
    {
        var useParentalControl = false;

        if( ParentalControlEnabled && useParentalControl )
        {
            ParentalControl2.Instance.ShowControl( f );
        }
        else
        if( f != null )
        {
            f( true );
        }
    }

    /// <summary>
    /// The callback gets the parental-control result before the URL is opened. The URL is opened
    /// only when the result is true.
    /// </summary>
    public static void OpenInBrowserWithCallback( string url, Action<bool> f = null )
    {
        Instance.ProcessParentalControl( ( isOk ) =>{
            if( f != null )
                f( isOk);
            if( isOk )
            {
                Debug.Log( Logs.Fmt( "Open Url: '{0}'", url ) );
                Application.OpenURL( url );
            }
        });
    }

    public static void OpenAppStore()
    {
        OpenInBrowser( Instance.AppRateUrl );
    }

    public static void OpenYoutube()
    {
        YoutubePlayer.Instance.Play( Instance.YoutubeId, "YoutubeEvent" );
    }

    public static void OpenYoutubeAd()
    {
        YoutubePlayer.Instance.Play( Instance.YoutubeAdId, "YoutubeAdEvent" );
    }

    public static void DoRateApp()
    {
        DoRateAppWithCallback( null );
    }

    /// <summary>
    /// Marks the app as rated and reports it before opening the review page, whatever the user then
    /// does. The callback always receives true.
    /// </summary>
    public static void DoRateAppWithCallback( Action<bool> f )
    {
        GameInfo.RateState = AppRateState.Rated;
        StatManager.Instance.RateEvent( AppRateState.Rated );
        if( f != null )
        {
            f( true );
        }
        EtceteraAndroid.openReviewPageInPlayStore(false);


    }

    #endregion
#region PLAYER PERSISTENT DATA- PlayerPrefs
    /// <summary>
    /// Progress is a level index that is saved immediately. It defaults to 1 when nothing is
    /// stored.
    /// </summary>
    public static void SetGameProgress(int level)
    {
        PlayerPrefs.SetInt("GameProgress", level);
        PlayerPrefs.Save();
    }

    public static int GetGameProgress()
    {
        int level = PlayerPrefs.GetInt("GameProgress", 1);
        return level;
    }


    /// <summary>
    /// Stored as 0 or 1 in PlayerPrefs.
    /// </summary>
    public static bool GameIsCompleted
    {
        get{ return PlayerPrefs.GetInt( "GameIsCompleted", 0 ) != 0; }
        set{
            // The side effects run only when the value actually changes. Setting true moves
            // progress to PagesCount, stamps the completion date and raises GameComplete (only
            // while playing). Setting false resets the rating state to NotRated.
            if( GameIsCompleted != value )
            {
                if( value )
                {
                    SetGameProgress( PagesCount );
                    GameCompleteDate = DateTime.Now;

                    if( Application.isPlaying )
                    {
                        GEvents.ActionEvent<GameComplete>.Call();
                    }
                }
                else
                {
                    RateState = AppRateState.NotRated;
                }
                PlayerPrefs.SetInt( "GameIsCompleted", value ? 1 : 0 );
            }
        }
    }

    public class GameComplete : ActionEvent<GameComplete>
    {}

    /// <summary>
    /// Reads back the current time when no date has been stored. The value is round-tripped through
    /// DateTime.ToString and DateTime.Parse.
    /// </summary>
    public static System.DateTime GameCompleteDate
    {
        get{
            string dateStr = PlayerPrefs.GetString( "GameCompleteDate", string.Empty );
            return string.IsNullOrEmpty( dateStr ) ? DateTime.Now : DateTime.Parse( dateStr );
        }
        set
        {
            PlayerPrefs.SetString( "GameCompleteDate", value.ToString() );                    
        }
    }

    /// <summary>
    /// The enum is stored as its int value, with NotRated as the default.
    /// </summary>
    public static AppRateState RateState
    {
        get{ return (AppRateState)PlayerPrefs.GetInt( "RateState", (int)AppRateState.NotRated ); }
        set
        {
            PlayerPrefs.SetInt( "RateState", (int)value );                    
            // Choosing Later also stamps the reminder date, so later reminders can be timed from
            // it.
            if( value == AppRateState.Later ) {
                LastRateAppNotificationDate = DateTime.Now;
            }
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Like GameCompleteDate, this falls back to the current time when unset.
    /// </summary>
    public static DateTime LastRateAppNotificationDate
    {
        get{
            string dateStr = PlayerPrefs.GetString( "LastRateNotificationDate", string.Empty );
            return string.IsNullOrEmpty( dateStr ) ? DateTime.Now : DateTime.Parse( dateStr );
        }

        set{
            PlayerPrefs.SetString( "LastRateNotificationDate", value.ToString() );
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Unlike RateLaunchesCount, this setter does not call PlayerPrefs.Save.
    /// </summary>
    public static int LaunchesCount
    {
        get{ return PlayerPrefs.GetInt( "LaunchesCount", 0 ); }
        set{
            PlayerPrefs.SetInt( "LaunchesCount", value );
        }
    }

    public static int RateLaunchesCount
    {
        get{ return PlayerPrefs.GetInt( "RateLaunchesCount", 0 ); }
        set{
            PlayerPrefs.SetInt( "RateLaunchesCount", value );
            PlayerPrefs.Save();
        }
    }

    public static bool GameWasLaunched
    {
        get{ return PlayerPrefs.GetInt("GameWasLaunched", 0) != 0; }
        set{
            PlayerPrefs.SetInt("GameWasLaunched", value ? 1 : 0);                    
        }
    }

    /// <summary>
    /// Returns false only on the first call that finds the flag unset, and sets the flag for later
    /// calls.
    /// </summary>
    public static bool CheckWasLaunched()
    {
        bool retVal = PlayerPrefs.GetInt("GameWasLaunched", 0) != 0;
        if( !retVal )
        {            
            PlayerPrefs.SetInt("GameWasLaunched", 1);                    
        }
        return retVal;
    }
    #endregion
}
