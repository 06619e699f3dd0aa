/*
 * Runs the panel where the player repositions the on-screen control pad buttons. Start wires the
 * revert, save and close buttons, each playing the click sound first. Revert moves every pad
 * button back to the game's initial viewport positions without storing anything. Save reads the
 * buttons' current viewport positions into a new PadPosition, stores it as the user pad position
 * and, during a stage, resets the stage's pad. OpenPanel and ClosePanel mirror each other: they
 * hide or restore the stage pad buttons and the option menu, and set or clear the child-panel
 * flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// ButtonSettingManager
/// 
/// 버튼 세팅 관리
/// 
/// </summary>
public class ButtonSettingManager : MonoBehaviourExtend {

    #region PUBLIC
    // Button setting panel
    public GameObject buttonSettingPanel;
    // 되돌리기 버튼
    public Button btnRevert;
    // 저장 버튼
    public Button btnSave;
    // 닫기 버튼
    public Button btnClose;
    // 위치 조정 버튼
    public ControllPadUI[] padButtons;
    #endregion

    private void Start () {
        // Runtime listeners are cleared first, so each button runs only the handlers added here,
        // in this order.
        btnRevert.onClick.RemoveAllListeners();
        // 버튼 사운드&Listener 등록
        btnRevert.onClick.AddListener(SoundMngr.PlayButtonClickEfx);
        btnRevert.onClick.AddListener(RevertButtonSetting);

        btnSave.onClick.RemoveAllListeners();
        // 버튼 사운드&Listener 등록
        btnSave.onClick.AddListener(SoundMngr.PlayButtonClickEfx);
        // Save is registered before ClosePanel, so the new layout is stored before the panel hides
        // and the option menu returns.
        btnSave.onClick.AddListener(SaveButtonSetting);
        btnSave.onClick.AddListener(ClosePanel);

        btnClose.onClick.RemoveAllListeners();
        // 버튼 사운드&Listener 등록
        btnClose.onClick.AddListener(SoundMngr.PlayButtonClickEfx);
        btnClose.onClick.AddListener(ClosePanel);
    }

    /// <summary>
    /// 초기 버튼 위치로
    /// </summary>
    private void RevertButtonSetting () {
        // 버튼 위치 조정 UI On
        for (int i = 0; i < padButtons.Length; i++) {
            // Each button is placed by its own buttonType, so array order does not matter here,
            // unlike in SaveButtonSetting.
            switch (padButtons[i].buttonType) {
                case ControllButtonType.left:
                    // Initial positions are viewport fractions. For a full-screen camera on
                    // 1920x1080, (0.1, 0.2) becomes screen (192, 216), which is what the
                    // screen-space SetButtonPosition overload expects.
                    padButtons[i].SetButtonPosition(
                        Camera.main.ViewportToScreenPoint(new Vector2(GameMngr.GetInitPadPosition.dirLeftX, GameMngr.GetInitPadPosition.dirLeftY)));
                    break;
                case ControllButtonType.right:
                    padButtons[i].SetButtonPosition(
                        Camera.main.ViewportToScreenPoint(new Vector2(GameMngr.GetInitPadPosition.dirRightX, GameMngr.GetInitPadPosition.dirRightY)));
                    break;
                case ControllButtonType.up:
                    padButtons[i].SetButtonPosition(
                        Camera.main.ViewportToScreenPoint(new Vector2(GameMngr.GetInitPadPosition.dirUpX, GameMngr.GetInitPadPosition.dirUpY)));
                    break;
                case ControllButtonType.down:
                    padButtons[i].SetButtonPosition(
                        Camera.main.ViewportToScreenPoint(new Vector2(GameMngr.GetInitPadPosition.dirDownX, GameMngr.GetInitPadPosition.dirDownY)));
                    break;
                case ControllButtonType.run:
                    padButtons[i].SetButtonPosition(
                        Camera.main.ViewportToScreenPoint(new Vector2(GameMngr.GetInitPadPosition.runX, GameMngr.GetInitPadPosition.runY)));
                    break;
                case ControllButtonType.jump:
                    padButtons[i].SetButtonPosition(
                        Camera.main.ViewportToScreenPoint(new Vector2(GameMngr.GetInitPadPosition.jumpX, GameMngr.GetInitPadPosition.jumpY)));
                    break;
                case ControllButtonType.shoot:
                    padButtons[i].SetButtonPosition(
                        Camera.main.ViewportToScreenPoint(new Vector2(GameMngr.GetInitPadPosition.shootX, GameMngr.GetInitPadPosition.shootY)));
                    break;
            }
        }
    }

    /// <summary>
    /// 유저의 세팅 값을 적용
    /// </summary>
    private void SaveButtonSetting () {
        // Fields are read by array index, so padButtons must hold at least seven entries ordered
        // left, right, up, down, run, jump, shoot. A shorter array throws
        // IndexOutOfRangeException.
        SaveInfo.PadPosition newPadPosition = new SaveInfo.PadPosition() {
            dirLeftX = padButtons[0].ViewportPos.x,
            dirLeftY = padButtons[0].ViewportPos.y,
            dirRightX = padButtons[1].ViewportPos.x,
            dirRightY = padButtons[1].ViewportPos.y,
            dirUpX = padButtons[2].ViewportPos.x,
            dirUpY = padButtons[2].ViewportPos.y,
            dirDownX = padButtons[3].ViewportPos.x,
            dirDownY = padButtons[3].ViewportPos.y,
            runX = padButtons[4].ViewportPos.x,
            runY = padButtons[4].ViewportPos.y,
            jumpX = padButtons[5].ViewportPos.x,
            jumpY = padButtons[5].ViewportPos.y,
            shootX = padButtons[6].ViewportPos.x,
            shootY = padButtons[6].ViewportPos.y
        };

        // Revert changes only the on-screen buttons; in this class, the stored pad position is
        // updated only by this assignment.
        GameMngr.UserPadPosition = newPadPosition;

        //if a game is in play > reposition the buttons
        if (StageMngr) {
            // Without a StageMngr only the stored value changes. During a stage, the stage's pad
            // is also reset so the new layout applies at once.
            StageMngr.ResetControllPad();
        }
    }

    /// <summary>
    /// Opens the panel from the user options, the reverse of ClosePanel.
    /// </summary>
    public void OpenPanel () {
        gameObject.SetActive(true);
        // The stage's own pad buttons stay off while this panel is open, and ClosePanel turns them
        // back on.
        if (StageMngr)
            StageMngr.StageCamera.SetControllPadButtons(false);
        UserMenu.SetActiveUserOption(false);
        UserMenu.UserOptionMngr.IsChildPanelOpened = true;
    }

    /// <summary>
    /// 세팅 패널 닫기
    /// </summary>
    private void ClosePanel () {
        gameObject.SetActive(false);
        //set button on StageCamera
        if (StageMngr)
            StageMngr.StageCamera.SetControllPadButtons(true);

        //reactive userOption
        UserMenu.SetActiveUserOption(true);
        //if child panel was open delete the flag
        UserMenu.UserOptionMngr.IsChildPanelOpened = false;
    }
}
