using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// DonateManager
/// 
/// Donate(IAP Buy Consumable)
/// </summary>
public class DonateManager : MonoBehaviourExtend {

    #region PUBLIC
    // DonatePanel obj
    public GameObject donatePanel;
    // Donate Panel RectTransform
    private RectTransform rectDonate;

    // 닫기 버튼
    public Button btnClose;
    // donate1
    public Button btnDonate1;
    // donate10
    public Button btnDonate10;
    // Donate Panel 닫기
    private bool close;
    // 실제 Donate 확인, close 확인용
    private bool donated;
    #endregion

    #region PROPERTY
    public bool IsActive {
        get { return donatePanel.activeSelf; }
    }
    #endregion

    #region Start
    void Start () {
        rectDonate = donatePanel.GetComponent<RectTransform>();
        btnClose.onClick.RemoveAllListeners();
        // 버튼 사운드&Listener 등록
        btnClose.onClick.AddListener(SoundMngr.PlayButtonClickEfx);
        // Closing is deferred to Update through the flag rather than done inside the click.
        btnClose.onClick.AddListener(() => {
            close = true;
        });

        btnDonate1.onClick.RemoveAllListeners();
        // 버튼 사운드&Listener 등록
        btnDonate1.onClick.AddListener(SoundMngr.PlayButtonClickEfx);
        btnDonate1.onClick.AddListener(() => {
            Donate(IAPConsumableType.donate1);
        });

        btnDonate10.onClick.RemoveAllListeners();
        // 버튼 사운드&Listener 등록
        btnDonate10.onClick.AddListener(SoundMngr.PlayButtonClickEfx);
        btnDonate10.onClick.AddListener(() => {
            Donate(IAPConsumableType.donate10);
        });
    }
    #endregion

    private void Update () {
        if (donatePanel.activeSelf) {
            // A release outside the panel rect closes it; this runs every frame while the panel is
            // shown.
            CheckClosePanel();
        }

        if (close) {
            ClosePanel();
        }
    }

    /// <summary>
    /// OUT OF AREA UP DATE 
    /// </summary>
    private void CheckClosePanel () {
        if (Input.GetMouseButtonUp(0)) {
            if (!RectTransformUtility.RectangleContainsScreenPoint(rectDonate, Input.mousePosition)) {
                ClosePanel();
            }
        }
    }

    /// <summary>
    /// Donate Panel 닫기
    /// </summary>
    public void ClosePanel () {
        close = false;
        if (MapPlayer) {
            // Player movement is unlocked only when no donation finished; after a donation the
            // thanks panel follows and the lock is left as it is.
            if (!donated) {
                MapPlayer.LockUserInputMove = false;
            }
        }

        // Reset so the next opening starts from a not-donated state.
        donated = false;
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// IAP Manager 로 연결
    /// </summary>
    /// <param name="cType">IAPConType(1,10 )</param>
    private void Donate (IAPConsumableType cType) {
        // The purchase result is not handled here; DonateCompleted must be called on success.
        Debug.Log("TRY Donate (IAP Buy Consumable) ================ " + cType.ToString());
        // donate Consumable
        IAPMngr.BuyConsumable(cType);
    }

    /// <summary>
    /// Donate 완료 시 >Thanks;
    /// </summary>
    public void DonateCompleted () {
        ThanksMngr.OpenPanel();

        donated = true;
        // Closing is deferred to the next Update via the flag.
        close = true;
    }
}
