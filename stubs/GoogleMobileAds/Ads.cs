// Stand-in for the mobile ads SDK (GoogleMobileAds.Api): each call writes one line to the console; an
// interstitial is loaded after LoadAd, and Show raises OnAdClosed. No ad is ever fetched or shown.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Banner and interstitial objects keep only their unit id, and an interstitial also keeps a
    /// loaded flag that LoadAd sets and Show or Destroy clears.
    /// </summary>
    public static class MobileAds
    {
        public static void Initialize(string appId) { Debug.Log("Ads: initialize " + appId); }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition { Top, Bottom }

    public class BannerView
    {
        readonly string adUnitId;
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { this.adUnitId = adUnitId; Debug.Log("Ads: banner " + adUnitId + " at " + position); }
        public void LoadAd(AdRequest request) { Debug.Log("Ads: banner " + adUnitId + " loaded"); }
        public void Destroy() { Debug.Log("Ads: banner " + adUnitId + " destroyed"); }
    }

    public class InterstitialAd
    {
        readonly string adUnitId;
        bool loaded;
        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; Debug.Log("Ads: interstitial " + adUnitId); }
        public void LoadAd(AdRequest request) { loaded = true; Debug.Log("Ads: interstitial " + adUnitId + " loaded"); }
        public bool IsLoaded() { return loaded; }
        public void Destroy() { loaded = false; Debug.Log("Ads: interstitial " + adUnitId + " destroyed"); }

        public void Show()
        {
            Debug.Log("Ads: interstitial " + adUnitId + " shown");
            loaded = false;
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
