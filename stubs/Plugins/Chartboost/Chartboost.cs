// Stand-in for the Chartboost plugin: interstitials cache at once and show at once; tests simulate failure, click and close.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
    public sealed class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation("Default");

        readonly string name;

        CBLocation(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public enum CBImpressionError
    {
        NoAdFound
    }

    public class Chartboost : MonoBehaviour
    {
        public static event Action<CBLocation> didCacheInterstitial;
        public static event Action<CBLocation> didDisplayInterstitial;
        public static event Action<CBLocation> didClickInterstitial;
        public static event Action<CBLocation> didCloseInterstitial;
        public static event Action<CBLocation> didDismissInterstitial;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
        public static event Action didPauseClickForConfirmation;

        static readonly HashSet<string> cached = new HashSet<string>();
        static bool pauseClick;
        static CBLocation pausedClick;

        void Awake()
        {
            cached.Clear();
            DontDestroyOnLoad(gameObject);
        }

        public static bool hasInterstitial(CBLocation location)
        {
            return cached.Contains(location.ToString());
        }

        /// <summary>
        /// The ad counts as cached and didCacheInterstitial fires at once here, unlike the SDK,
        /// which loads the ad over the network and reports it later.
        /// </summary>
        public static void cacheInterstitial(CBLocation location)
        {
            cached.Add(location.ToString());
            didCacheInterstitial?.Invoke(location);
        }

        /// <summary>
        /// Nothing is shown here and didDisplayInterstitial fires even with no cached ad, unlike
        /// the SDK, which displays the ad.
        /// </summary>
        public static void showInterstitial(CBLocation location)
        {
            cached.Remove(location.ToString());
            didDisplayInterstitial?.Invoke(location);
        }

        public static void setShouldPauseClickForConfirmation(bool shouldPause)
        {
            pauseClick = shouldPause;
        }

        public static void didPassAgeGate(bool pass)
        {
            CBLocation location = pausedClick;
            pausedClick = null;
            if (pass && location != null)
            {
                Click(location);
            }
        }

        static void Click(CBLocation location)
        {
            didClickInterstitial?.Invoke(location);
            didDismissInterstitial?.Invoke(location);
        }

        public static void SimulateFailure(CBLocation location, CBImpressionError error)
        {
            cached.Remove(location.ToString());
            didFailToLoadInterstitial?.Invoke(location, error);
        }

        public static void SimulateClick(CBLocation location)
        {
            if (pauseClick)
            {
                pausedClick = location;
                didPauseClickForConfirmation?.Invoke();
            }
            else
            {
                Click(location);
            }
        }

        public static void SimulateClose(CBLocation location)
        {
            didCloseInterstitial?.Invoke(location);
            didDismissInterstitial?.Invoke(location);
        }
    }
}
