using Services;

/// <summary>
/// Shows the ads through the ad service: rewarded videos give lives when watched to the end, and
/// interstitials hold the scene load until they are closed.
/// </summary>
public class AdManager : MonoBehaviourExtend {
    public static AdManager instance = null;

    bool adClosed = true;

    public bool AdClosed { get { return adClosed; } }

    void Awake() {
        instance = this;
    }

    public void ShowRewardVideoAd(AdRewardType rewardType) {
        adClosed = false;
        AdService.Show("rewardedVideo", result => {
            if (result == AdResult.Finished && MapPlayer)
                MapPlayer.GoLife1up(rewardType == AdRewardType.life3 ? 3 : 1);
            adClosed = true;
        });
    }

    public void ShowInterstitialAd() {
        adClosed = false;
        // A skipped or failed ad closes too, so the load that waits on it goes on.
        AdService.Show("video", result => adClosed = true);
    }
}
