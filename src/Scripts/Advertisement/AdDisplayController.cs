/*
 * Decides, each time this menu component starts, whether to show a rating prompt, an interstitial
 * banner or the other-games panel; it only acts on Android or iPhone builds, or in the editor when
 * WorkInEditor is set. Start runs as a coroutine: it counts menu shows, checks the rate-app rule
 * on the first show, prefetches through AdManager's Api, then picks an ad type by rotating a value
 * kept in PlayerPrefs. The static LastTimeSomethingIsShowed flag makes shows alternate, so the
 * visit after any shown ad or panel is skipped. An AdvertisementFailed event falls back to
 * ShowOtherGames.
 */
using System;
using System.Collections;
using static GEvents;
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof (AutoSubscriber))]
public class AdDisplayController : MonoBehaviour {
    /// <summary>
    /// Counts Start runs since the process began; being static it survives scene reloads, and the
    /// value 1 marks the first menu of a launch.
    /// </summary>
    public static int MenuShowCounter = 0;

    public bool WorkInEditor = false;

    /// <summary>
    /// Set when an ad or the other-games panel is shown and cleared by the next Start, so at most
    /// every other menu visit shows something.
    /// </summary>
    private static bool LastTimeSomethingIsShowed = false;

    /// <summary>
    /// Persists across launches in PlayerPrefs; a missing key reads as Nothing, so the first
    /// rotation yields Banner1.
    /// </summary>
    private static AdvertisementType LastAdType
    {
        get { return (AdvertisementType)PlayerPrefs.GetInt("LastAdType", (int)AdvertisementType.Nothing); }
        set { PlayerPrefs.SetInt("LastAdType", (int)value); }
    }

    /// <summary>
    /// Cycles Banner1, Banner2, OtherGames, Banner1: a stored OtherGames (3) becomes 4, exceeds 3
    /// and wraps to Banner1. It only reads; callers store the type once it is used.
    /// </summary>
    private static AdvertisementType GetNextAd()
    {
        var adType = (int)LastAdType;

        adType++;
        if (adType > (int) AdvertisementType.OtherGames)
            adType = (int) AdvertisementType.Banner1;
        return (AdvertisementType) adType;
    }

    /// <summary>
    /// GetNextAd's wrap-around relies on this order, with OtherGames last.
    /// </summary>
    enum AdvertisementType
    {
        Nothing,
        Banner1,
        Banner2,
        OtherGames,
    }

    /// <summary>
    /// Chooses the ad backend early, so the Api used in Start is already set.
    /// </summary>
    private void Awake()
    {
        Singleton<AdManager>.Instance.PrepareApi();
    }

    /// <summary>
    /// A failed interstitial turns into an attempt to show the other-games panel instead.
    /// </summary>
    [EventHandler]
    private void HandleAdFailed(AdvertisementFailed ev)
    {
        ShowOtherGames();
    }

    IEnumerator Start()
    {
        if (Application.isEditor)
        {
            if (!WorkInEditor)
                yield break;
        } else if (Application.platform != RuntimePlatform.Android &&
                   Application.platform != RuntimePlatform.IPhonePlayer)
        {
            yield break;
        }

        // Counted only after the platform check, so desktop builds never increment it.
        MenuShowCounter++;

        // Launch counters advance once per process, on the first menu show.
        if (MenuShowCounter == 1)
        { 
            GameInfo.LaunchesCount++;
            GameInfo.RateLaunchesCount++;
        }

        Debug.Log(Logs.Fmt("Main menu is showed, launches count = {0}, menu show counter = {1}, rate launch counter = {2}", 
            GameInfo.LaunchesCount, MenuShowCounter, GameInfo.RateLaunchesCount));

        // A rating prompt replaces any ad on this visit.
        if (MenuShowCounter == 1 && CheckNeedToShowRateApp())
        {
            ShowRatingWindow();
            yield break;
        } 
        
        if (Singleton<GameInfo>.Instance.GameIsUnlocked && Singleton<GameInfo>.Instance.HideAdvertisementAfterUnlock)
        {
            Debug.Log("Don't use any advertisement when game is unlocked");
            yield break;
        }

        // Prefetch runs before the first-launch and alternation checks, so the cache warms even
        // when nothing is shown now.
        Singleton<AdManager>.Instance.Api.Prefetch();

        // The first menu of the very first launch never shows an ad.
        if (MenuShowCounter == 1 && GameInfo.LaunchesCount == 1)
            yield break;

        if (LastTimeSomethingIsShowed)
        {
            Debug.Log("Main menu is showed, but no advertisement is required.");
            LastTimeSomethingIsShowed = false;
            yield break;
        }

        var otherGamesData = Singleton<OtherGamesDataProvider2>.Instance;
        // Waits a frame at a time, since VersionIsChanged below is read only after initialization.
        while (!otherGamesData.IsInitialized)
            yield return null;

        var adType = otherGamesData.VersionIsChanged ? AdvertisementType.OtherGames : GetNextAd();

        // Avoids reopening the panel right after returning from the other-games scene.
        if (adType == AdvertisementType.OtherGames && 
            Page.PreviousLevelName == "scene-other_games2")
        {
            Debug.Log("Require to show other games panel, but previous scene is alredy 'other games' - show banner instead .");
            adType = AdvertisementType.Banner1;
        }

        if (adType == AdvertisementType.OtherGames)
        {
            if (Singleton<GameInfo>.Instance.UseOtherGames)
            {
                Debug.Log("Need to show other games panel. wait some time ....");
                yield return new WaitForSeconds(2.0f);
                ShowOtherGames();
            } else
            {
                Debug.Log("Other games disabled.");
                // Records OtherGames although nothing was shown, so the rotation moves on to
                // Banner1 next time while the alternation flag stays clear.
                LastAdType = AdvertisementType.OtherGames;
            }
        }
        else if (adType == AdvertisementType.Banner1 || adType == AdvertisementType.Banner2)
        {            
            // The flag and LastAdType change only when the delayed callback runs, just before Show
            // is requested.
            Utils.DoWithDelay(this, 1.5f, () =>
                                            {
                                                LastTimeSomethingIsShowed = true;
                                                LastAdType = adType;
                                                Debug.Log("Main menu showed and require to show advertisement");
                                                Singleton<AdManager>.Instance.Api.Show();
                                            });
        }
    }

    void ShowOtherGames()
    {
        // Nothing is recorded when the shop blocks the panel, so the rotation and flag stay
        // unchanged.
        if (Singleton<PanelShop>.Exists && Singleton<PanelShop>.Instance.IsVisible)
        {
            Debug.Log("Other games was not showed because shop panel is opened");
            return;
        }
        if (Application.loadedLevel == 0 && Singleton<OtherGamesPanel2>.Exists)
        {
            Debug.Log("Show other games panel");
            LastTimeSomethingIsShowed = true;
            LastAdType = AdvertisementType.OtherGames;
            Singleton<OtherGamesPanel2>.Instance.Show();
        }
    }

    void ShowRatingWindow()
    {
        Debug.Log("Show Rate App Winow.");

        if (Singleton<RateApplicationControl>.Exists)
        {
            Singleton<RateApplicationControl>.Instance.ShowWindow();
        }
        else
        {
            Debug.LogWarning("RateApplicationControl not Exists");
        }
    }

    /// <summary>
    /// Considered only on devices or in the editor, and only when progress equals PagesCount.
    /// NotRated shows; Later shows after at least 3 rate launches and 3 whole days since the last
    /// notification, resetting the launch counter; any other state does not. Example: Later, 4
    /// launches, 2 days gives false.
    /// </summary>
    static bool CheckNeedToShowRateApp()
    {
        var needToShow = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
        if (Application.isEditor)
            needToShow = true;
        needToShow = GameInfo.GetGameProgress() == GameInfo.PagesCount && needToShow;

        Debug.Log(Logs.Fmt("Check rating: game progress {0}/{1}, current state = [{2}], needtoShow:{3}", 
            GameInfo.GetGameProgress(), GameInfo.PagesCount, GameInfo.RateState, needToShow));

        if (needToShow)
        {
            switch (GameInfo.RateState)
            {
                case GameInfo.AppRateState.NotRated:
                    needToShow = true;
                    break;
                case GameInfo.AppRateState.Later:
                    var curTime = DateTime.Now;
                    var lastDate = GameInfo.LastRateAppNotificationDate;

                    // TimeSpan.Days truncates, so 2 days 23 hours counts as 2.
                    var daysPeriods = (curTime - lastDate).Days;
                    var showPeriod = GameInfo.RateLaunchesCount;

                    if (showPeriod >= 3 && daysPeriods >= 3)
                    {
                        GameInfo.RateLaunchesCount = 0;
                        needToShow = true;
                        break;
                    }

                    needToShow = false;
                    break;
                default:
                    needToShow = false;
                    break;
            }
        }

        return needToShow;
    }
}
