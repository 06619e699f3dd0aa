using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HelpManager
/// 
/// Help Panel 관리
/// 
/// </summary>
public class HelpManager : MonoBehaviourExtend {

    #region PUBLIC
    // Help Panel
    public GameObject helpPanel;
    // rect help panel; help panel out of area 확인
    private Image imgHelp;
    private RectTransform rectHelp;
    // 닫기 버튼
    public Button btnClose;
    // 돌아가기 버튼
    public Button btnPage1;
    // 다음으로 버튼
    public Button btnPage2;
    #endregion

    #region PRIVATE
    private int curImgIndex;
    //Swipe 상태 - 정지(0), 왼쪽(-1), 오른쪽(1) swipe
    private int swipeDirection;
    // touch - touch 구간별 확인(시작시점, 가동구간, 끝점)
    //Swipe 손가락 고유번호
    private int swipeFignerId;
    // touch - 초기 (시작 손가락 위치)
    private Vector2 beginTouchPosition;
    // 에디터 Mouse drag 확인
    private Vector2 preMousePosition;
    #endregion

    #region START
    // Awake, not Start, so that the first OpenPanel on the inactive panel finds the image and
    // keeps its page.
    void Awake() {
        imgHelp = helpPanel.GetComponent<Image>();
        rectHelp = helpPanel.GetComponent<RectTransform>();
        curImgIndex = 0;
        imgHelp.sprite = Sprites.help[curImgIndex];

        btnClose.onClick.RemoveAllListeners();
        // 버튼 사운드&Listener 등록
        btnClose.onClick.AddListener(SoundMngr.PlayButtonClickEfx);
        btnClose.onClick.AddListener(ClosePanel);

        btnPage1.onClick.RemoveAllListeners();
        btnPage1.onClick.AddListener(() => {
            SetPage(0);
        });
        
        btnPage2.onClick.RemoveAllListeners();
        btnPage2.onClick.AddListener(() => {
            SetPage(1);
        });
    }
    #endregion

    private void Update() {
        // swipe check ==================================================================
        //터치가 한 손가락만 터치 되었을 때
        if (Input.touchCount > 0 && Input.touchCount < 2) {
            //현재 터치된 순간만큼 손가락 0부터 Count;예)손가락 2개면 (0, 1) 
            for (int i = 0; i < Input.touchCount; i++) {
                Touch curTouch = Input.GetTouch(i);
                // A finger is claimed only when it first moves; -1 means no finger is tracked, and
                // the field starts at 0, not -1.
                if (swipeFignerId == -1) {
                    if (curTouch.phase == TouchPhase.Moved) {
                        swipeFignerId = curTouch.fingerId;
                        beginTouchPosition = curTouch.position;
                    }
                }

                if (swipeFignerId == curTouch.fingerId) {
                    switch (curTouch.phase) {
                        case TouchPhase.Began:
                            beginTouchPosition = curTouch.position;
                            break;
                        case TouchPhase.Moved:
                            // 시작 위치에서 380 pixel 이상 이동 시 방향 결정
                            if (Mathf.Abs((beginTouchPosition - curTouch.position).x) > 380f) {
                                //else 오른쪽 : -1(previous)
                                swipeDirection = curTouch.deltaPosition.x > 0f ? -1 : 1;
                            }
                            else {
                                swipeDirection = 0;
                            }
                            break;
                        case TouchPhase.Stationary:
                            break;
                        case TouchPhase.Ended:
                            // 처리 완료 원상복귀
                            swipeFignerId = -1;
                            swipeDirection = 0;
                            beginTouchPosition = Vector2.zero;

                            break;
                    }
                }
            }
        }
        else {
            // mouse drag --------------------------------------------------------------------
            // 마우스 down : 마우스 위치 존재상태로
            if (Input.GetMouseButtonDown(0)) {
                preMousePosition = Input.mousePosition;
            }
            // 마우스 누른 상태 : 마우스 down 위치 존재하면
            if (Input.GetMouseButton(0)) {
                // Zero means no press is being tracked, so a drag is read only after a button-down
                // has been seen.
                if (preMousePosition != Vector2.zero) {
                    // 왼쪽
                    if ((Input.mousePosition.x - preMousePosition.x) < -380f) {
                        swipeDirection = 1;
                    }
                    // 오른쪽
                    if ((Input.mousePosition.x - preMousePosition.x) > 380f) {
                        swipeDirection = -1;
                    }
                }
            }

            // 마우스 up : 마우스 down 포지션 초기화
            if (Input.GetMouseButtonUp(0)) {
                preMousePosition = Vector2.zero;
            }
        }

        // swipe 값이 0이 아닌 경우
        if (swipeDirection != 0) {
            // SetPage clamps, so swiping past either end stays on the first or last page; the
            // direction resets so one swipe turns one page per frame of detection.
            SetPage(curImgIndex + swipeDirection);
            swipeDirection = 0;
        }
    }
    /// <summary>
    /// OUT OF AREA UP DATE 
    /// </summary>
    private void CheckClosePanel() {
        if (Input.GetMouseButtonUp(0)) {
            if (!RectTransformUtility.RectangleContainsScreenPoint(rectHelp, Input.mousePosition)) {
                ClosePanel();
            }


        }
    }

    /// <summary>
    /// index 순번의 img로 교체
    /// </summary>
    /// <param name="page">img index</param>
    public void SetPage(int page) {
        // Out-of-range pages are clamped to the sprite list; the sprite changes only when the
        // index differs.
        int index = Mathf.Clamp(page, 0, Sprites.help.Length - 1);
        if (curImgIndex != index) {
            curImgIndex = index;
            imgHelp.sprite = Sprites.help[curImgIndex];
        }
    }

    /// <summary>
    /// Help Panel 열기
    /// </summary>
    public void OpenPanel(int page = 0) {
        gameObject.SetActive(true);

        SetPage(page);
    }
    
    /// <summary>
    /// Help Panel 닫기
    /// </summary>
    public void ClosePanel() {
        gameObject.SetActive(false);

        // Closing always resets to the first page for the next opening.
        curImgIndex = 0;
        imgHelp.sprite = Sprites.help[curImgIndex];

        //in the option, reopen option
        if (UserMenu.UserOptionMngr.IsChildPanelOpened) {
            UserMenu.SetActiveUserOption(true);
            UserMenu.UserOptionMngr.IsChildPanelOpened = false;
        }
        else {
            //in the pause, resum the game
            if (!GameMngr.IsPlaying) {
                GameMngr.ResumeGame();
            }
        }
    }
}
