/*
 * Wraps Chartboost interstitials behind IAdvertisement. Show sets m_needToShow and either displays
 * a cached interstitial or starts caching; HandleCache and an unpause through SetPause retry the
 * display while that flag is set. Display needs scene 0 with no other-games panel, shop or video
 * player visible, otherwise AdvertisementFailed is raised, as it also is when loading fails during
 * a pending show. Handlers are attached in OnEnable and removed in OnDisable, and lifecycle
 * callbacks report stat events.
 */
using System;
using ChartboostSDK;
using static GEvents;
using UnityEngine;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(AutoSubscriber))]
[PersistentSingleton]
public class ChartBoostAd : Singleton<ChartBoostAd>, IAdvertisement
{
    public class ChartboostVisibilityChanged : ActionEvent<ChartboostVisibilityChanged>
    {
        public ChartboostVisibilityChanged(bool visible)
        {
            Visible = visible;
        }

        public bool Visible { get; private set; }
    }

    ISubscriber m_subscriber;

    /// <summary>
    /// True between a cache request and its cache or failure callback; blocks duplicate requests.
    /// </summary>
    bool m_awaitForCache;
    /// <summary>
    /// Marks a pending Show; cleared on display, rejection or load failure.
    /// </summary>
    bool m_needToShow;
    /// <summary>
    /// Mirrors the last SetPause event; while true, ShowInterstitial waits.
    /// </summary>
    bool m_isPaused;
    bool m_isVisible;

    CBLocation m_location = CBLocation.Default;


    void IAdvertisement.Show()
    {
        // A second Show while one is pending is ignored, so one request ends in a single display
        // or failure.
        if (m_needToShow)
        {
            Debug.Log("IAdvertisement.Show called more than once while advertisement is showed");
            return;
        }

        m_needToShow = true;
        if (Chartboost.hasInterstitial(m_location))
        {
            ShowInterstitial(m_location);
        }
        else
        {
            Debug.Log("No cached Interstitial, precache it first !");
            DoCache();
        }
    }

    void IAdvertisement.Prefetch()
    {
        if (!Chartboost.hasInterstitial(m_location))
        {
            Debug.Log(Logs.Fmt("Prefetch adverisement cache ({0})", m_location));
            DoCache();
        }
    }

    bool IAdvertisement.IsVisible
    {
        get { return m_isVisible; }
    }


    static void CheckChartboostExistance()
    {
        if (FindObjectOfType<Chartboost>() == null)
        {
            Debug.Log("Create new Chartboost object");
            new GameObject("Chartboost", typeof(Chartboost));
        }
    }

    protected override void OnAwake()
    {
        CheckChartboostExistance();
    }

    void OnEnable()
    {
        Chartboost.didFailToLoadInterstitial += HandleFailToLoad;
        Chartboost.didDismissInterstitial += HandleDismiss;
        Chartboost.didCloseInterstitial += HandleClose;
        Chartboost.didDisplayInterstitial += HandleShow;
        Chartboost.didClickInterstitial += HandleClick;
        Chartboost.didCacheInterstitial += HandleCache;

        Chartboost.didPauseClickForConfirmation += HandleClickConfirmation;
        // Clicks wait for confirmation; HandleClickConfirmation passes the parental-control result
        // back to Chartboost.
        Chartboost.setShouldPauseClickForConfirmation(true);

        // Kept so OnDisable can unsubscribe.
        m_subscriber = GEvents.I.Subscribe<AppEvents.SetPause>(HandleSetPause);
    }

    void OnDisable()
    {
        Chartboost.didFailToLoadInterstitial -= HandleFailToLoad;
        Chartboost.didDismissInterstitial -= HandleDismiss;
        Chartboost.didCloseInterstitial -= HandleClose;
        Chartboost.didDisplayInterstitial -= HandleShow;
        Chartboost.didClickInterstitial -= HandleClick;
        Chartboost.didCacheInterstitial -= HandleCache;

        Chartboost.didPauseClickForConfirmation -= HandleClickConfirmation;

        if (m_subscriber != null)
        {
            m_subscriber.Unsubscribe();
            m_subscriber = null;
        }
    }

    void HandleFailToLoad(CBLocation location, CBImpressionError error)
    {
        Debug.LogWarning(Logs.Fmt("Chartboost fail load event: at:({0}), error: ({1})", location, error));
        // Clears the wait so a later Show or Prefetch can request the cache again.
        m_awaitForCache = false;
        if (m_needToShow)
        {
            m_needToShow = false;
            AdvertisementFailed.Call();
        }
    }

    void HandleDismiss(CBLocation location)
    {
        Singleton<StatManager>.Instance.SimpleEvent("AdvertisementDismiss");
    }

    void HandleShow(CBLocation location)
    {
        m_isVisible = true;
        Singleton<StatManager>.Instance.SimpleEvent("AdvertisementShow");
    }

    void HandleClose(CBLocation location)
    {
        m_isVisible = false;
        Singleton<StatManager>.Instance.SimpleEvent("AdvertisementClose");
    }

    void HandleClick(CBLocation location)
    {
        Singleton<StatManager>.Instance.SimpleEvent("AdvertisementClick");
    }

    void ShowInterstitial(CBLocation location)
    {
        // Returns with m_needToShow still set, so HandleSetPause retries after unpausing.
        if (m_isPaused)
        {
            Debug.Log("Attempt to show chartboost, but application is paused. Await unpause");
            return;
        }

        // Cleared before the checks, so a missing cache or a blocked screen ends the request
        // instead of leaving it pending.
        m_needToShow = false;
        if (!Chartboost.hasInterstitial(location))
        {
            Debug.LogWarning(Logs.Fmt("Call ShowInterstitial('{0}'), but cache is not ready yet !", location));
        }
        else
        {
            var otherGamesIsOpenedOrVisible =
                Singleton<OtherGamesPanel2>.Exists && Singleton<OtherGamesPanel2>.Instance.IsOpened || 
                Singleton<PanelShop>.Exists && Singleton<PanelShop>.Instance.IsVisible;

            if (Application.loadedLevel == 0 && !otherGamesIsOpenedOrVisible && !Singleton<YoutubePlayer>.Instance.IsVisible)
            {
                m_isVisible = true;
                Debug.Log(Logs.Fmt("show chartboost's interstitial  ({0})", location));
                Chartboost.showInterstitial(location);
                AdvertisementShowed.Call();
            }
            else
            {
                Debug.Log("Advertisement isn't showed, because current scene isn't main menu or other window (or youtube player) is visible ");
                AdvertisementFailed.Call();
            }
        }
    }

    void DoCache()
    {
        if (!m_awaitForCache)
        {
            m_awaitForCache = true;
            Debug.Log("Cache chartboost Interstitial");
            Chartboost.cacheInterstitial(m_location);
        }
        else
        {
            Debug.Log("already cache chartboost interstitial ");
        }
    }

    void HandleCache(CBLocation location)
    {
        Debug.Log(Logs.Fmt("chartboost cache ({0}) is ready", location));
        m_awaitForCache = false;
        // A cache that arrives with no pending Show, as after a prefetch, only fills the cache.
        if (m_needToShow)
        {
            ShowInterstitial(location);
        }
    }

    void HandleClickConfirmation()
    {
        Singleton<GameInfo>.Instance.ProcessParentalControl(passed => Chartboost.didPassAgeGate(passed));
    }

    void HandleSetPause(AppEvents.SetPause ev)
    {
        // Repeated events carrying the same value are ignored.
        if (m_isPaused != ev.Pause)
        {
            Debug.Log(Logs.Fmt("Chartboost paused = {0}", ev.Pause));
            m_isPaused = ev.Pause;
            if (!m_isPaused)
            {
                // application is unpaused. continue to show advertisement
                if (m_needToShow)
                {
                    ShowInterstitial(m_location);
                }
            }
        }
    }
}
