using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// LifeUpManager
/// 
/// Life 부족 관리
/// 
/// </summary>
public class LifeUpManager : MonoBehaviourExtend {
    
    #region PUBLIC
    public GameObject lifeAlertPanel;
    // 3배업 (광고 시청 버튼, Reward 3배 증가)
    public Button btn3up;
    // Life Up Panel 닫기
    private bool close;
    #endregion

    #region Start
    void Start() {
        btn3up.onClick.RemoveAllListeners();
        // 버튼 사운드&Listener 등록
        btn3up.onClick.AddListener(SoundMngr.PlayButtonClickEfx);
        btn3up.onClick.AddListener(GoLife3up);
        // The panel closes whatever happens with the ad, on the next Update.
        btn3up.onClick.AddListener(() => {
            close = true;
        });
    }
    #endregion

    private void Update() {
        if (close) {
            ClosePanel();
        }
    }

    private void GoLife3up() {
        if (MapPlayer) {
            // The ad is offered only when a map player is present.
            AdMngr.ShowRewardVideoAd(AdRewardType.life3);
        }
    }
    /// <summary>
    /// Life Up 닫기
    /// </summary>
    private void ClosePanel() {
        close = false;
        if (MapPlayer) {
            // Player movement is unlocked on every close, unlike the donate panel.
            MapPlayer.LockUserInputMove = false;
        }
        gameObject.SetActive(false);
    }
}
