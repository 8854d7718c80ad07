using System;
using GoogleMobileAds.Api;
using UnityEngine;

[System.Serializable]
public class Ads
{
    public string idBannerA, idInterstitialA, idBannerI, idInterstitialI;
}

public class GoogleAdmobView : MonoBehaviour
{
    [Header("conf")]
    [SerializeField] private string idBannerAndroid;
    [SerializeField] private string idInterstitialAndroid;

    [Space]

    [SerializeField] private string idBannerIos;
    [SerializeField] private string idInterstitialIos;

    private BannerView bannerView;
    private InterstitialAd interstitial;
    private void Awake()
    {
        if (Master.googleAdmobView == null)
        {
            Master.googleAdmobView = this;
        }
        else
        {
            Destroy(gameObject);
        }

    }
    // Start is called before the first frame update
    public void Start()
    {
        MobileAds.Initialize("YOUR_ADMOB_APP_ID");

    }
    public void SetupAds(string idBannerAndroid, string idInterstitialAndroid, string idBannerIos, string idInterstitialIos)
    {
        this.idBannerAndroid = idBannerAndroid;
        this.idInterstitialAndroid = idInterstitialAndroid;
        this.idBannerIos = idBannerIos;
        this.idInterstitialIos = idInterstitialIos;
        RequestInterstitial();
    }
    // Returns an ad request.
    public AdRequest CreateAdRequest()
    {
        return new AdRequest.Builder()
         .Build();
    }

    public void RequestBanner()
    {
#if UNITY_ANDROID
        string adUnitId = idBannerAndroid;
#elif UNITY_IOS
        string adUnitId = idBannerIos;
#else
        string adUnitId = "unexpected_platform";
#endif

        // Clean up banner before reusing
        if (bannerView != null)
        {
            bannerView.Destroy();
        }

        // Create a smart banner at the bottom of the screen.
        bannerView = new BannerView(adUnitId, AdSize.SmartBanner, AdPosition.Bottom);
        // Load a banner ad.
        bannerView.LoadAd(this.CreateAdRequest());



    }

    public void RequestInterstitial()
    {



#if UNITY_ANDROID
        string adUnitId = idInterstitialAndroid;
#elif UNITY_IPHONE
        string adUnitId = idInterstitialIos;
#else
        string adUnitId = "unexpected_platform";
#endif

        // Clean up interstitial before using it
        if (interstitial != null)
        {
            interstitial.Destroy();
        }

        // Initialize an InterstitialAd.
        this.interstitial = new InterstitialAd(adUnitId);

        // Called when the ad is closed.
        this.interstitial.OnAdClosed += HandleOnInterstitialAdClosed;

        // Load an interstitial ad.
        this.interstitial.LoadAd(this.CreateAdRequest());
    }

    public void ShowInterstitial()
    {

        if (this.interstitial.IsLoaded())
        {

            this.interstitial.Show();
        }
        else
        {
            RequestInterstitial();
        }
    }

    public void HandleOnInterstitialAdClosed(object sender, EventArgs args)
    {
        RequestInterstitial();
    }

    public void DisableBanner()
    {
        if (bannerView != null)
        {
            bannerView.Destroy();
        }
    }

    public void DisableInterstitial()
    {
        if (interstitial != null)
        {
            interstitial.Destroy();
        }
    }
}
