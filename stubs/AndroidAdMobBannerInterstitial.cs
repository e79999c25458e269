// Stand-in for the AdMob banner component: no ad is fetched; ShowBanner marks the banner shown and
// says so in the log.
using UnityEngine;

public class AndroidAdMobBannerInterstitial : MonoBehaviour
{
    public bool bannerShown;

    public void ShowBanner()
    {
        bannerShown = true;
        Debug.Log("AdMob: banner shown");
    }
}
