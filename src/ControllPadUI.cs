/*
 * Makes a control pad button draggable and converts its position between screen pixels and
 * viewport fractions. Start caches the rect and image, scales the sprite's nine-slice borders to
 * screen pixels, and places the button at the saved user pad position for its buttonType. A
 * pointer press records the pointer-to-button offset and sets a selected flag. While that flag
 * holds and the left mouse button is down, Update moves the button with the mouse, clamped so that
 * at most its sprite border leaves the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// ControllPadUI
/// 
/// Button
/// 
/// 컨트롤 UI 상 Pad에 Attach
/// </summary>
public class ControllPadUI : MonoBehaviourExtend, IPointerDownHandler, IPointerUpHandler {
    #region PUBLIC

    // 조작버튼 종류
    public ControllButtonType buttonType;

    // 버튼 position - Viewport 좌표 (0 ~ 1 사이 고정 값)
    // 버튼 셋팅 시 저장용 Get
    public Vector2 ViewportPos {
        // Inverse of the placement conversion: on a full-screen 1920x1080 camera, a button at
        // pixel (192, 216) reports (0.1, 0.2).
        get { return Camera.main.ScreenToViewportPoint(rectButton.position); }
    }
    #endregion

    #region PRIVATE
    private RectTransform rectButton;
    private Image imgButton;

    // 버튼 선택여부
    private bool selected;
    // 버튼과 마우스 포인터간의 위치값
    private Vector2 pointerOffset;

    // img border 값 {left, right, top, bottom}
    private float imgBorderLeft;
    private float imgBorderRight;
    private float imgBorderTop;
    private float imgBorderBottom;
    #endregion
    // Use this for initialization
    void Start() {
        // Both SetButtonPosition overloads write through rectButton, so Start must have run before
        // either is called.
        rectButton = GetComponent<RectTransform>();
        imgButton = GetComponent<Image>();

        //AlphaHitTestMinimumThreshold
        imgButton.alphaHitTestMinimumThreshold = 0.1f;

        //CurScreenRatio 화면비율
        imgBorderLeft = imgButton.sprite.border.x * (rectButton.rect.width / imgButton.sprite.rect.width) * GameMngr.CurScreenRatio.x;
        // Borders are in sprite pixels (Sprite.border is left, bottom, right, top), scaled by rect
        // size over sprite size and then by CurScreenRatio. Example: a 20-pixel left border on a
        // 100-wide sprite drawn 200 wide, with ratio 1.5, gives 20 * 2 * 1.5 = 60 screen pixels.
        imgBorderRight = imgButton.sprite.border.z * (rectButton.rect.width / imgButton.sprite.rect.width) * GameMngr.CurScreenRatio.x;
        imgBorderTop = imgButton.sprite.border.w * (rectButton.rect.height / imgButton.sprite.rect.height) * GameMngr.CurScreenRatio.y;
        imgBorderBottom = imgButton.sprite.border.y * (rectButton.rect.height / imgButton.sprite.rect.height) * GameMngr.CurScreenRatio.y;

        // 세팅된 위치로 이동
        SetButtonPosition();
    }

    #region BUTTON POSITION SET
    /// <summary>
    /// Reads this buttonType's stored viewport fractions and converts them to screen pixels;
    /// starting from the current position keeps its z.
    /// </summary>
    private void SetButtonPosition () {
        Vector3 viewPortPos = rectButton.position;
        switch (buttonType) {
            case ControllButtonType.left:
                viewPortPos.x = GameMngr.UserPadPosition.dirLeftX;
                viewPortPos.y = GameMngr.UserPadPosition.dirLeftY;
                break;
            case ControllButtonType.right:
                viewPortPos.x = GameMngr.UserPadPosition.dirRightX;
                viewPortPos.y = GameMngr.UserPadPosition.dirRightY;
                break;
            case ControllButtonType.up:
                viewPortPos.x = GameMngr.UserPadPosition.dirUpX;
                viewPortPos.y = GameMngr.UserPadPosition.dirUpY;
                break;
            case ControllButtonType.down:
                viewPortPos.x = GameMngr.UserPadPosition.dirDownX;
                viewPortPos.y = GameMngr.UserPadPosition.dirDownY;
                break;
            case ControllButtonType.run:
                viewPortPos.x = GameMngr.UserPadPosition.runX;
                viewPortPos.y = GameMngr.UserPadPosition.runY;
                break;
            case ControllButtonType.jump:
                viewPortPos.x = GameMngr.UserPadPosition.jumpX;
                viewPortPos.y = GameMngr.UserPadPosition.jumpY;
                break;
            case ControllButtonType.shoot:
                viewPortPos.x = GameMngr.UserPadPosition.shootX;
                viewPortPos.y = GameMngr.UserPadPosition.shootY;
                break;
        }
        //valiewpoint 포지션 > screenpoint로 변환
        rectButton.position = Camera.main.ViewportToScreenPoint(viewPortPos);
    }

    /// <summary>
    /// Takes screen pixels, not viewport fractions, and keeps the current z.
    /// </summary>
    public void SetButtonPosition (Vector2 pos) {
        //screen pos
        rectButton.position = new Vector3(pos.x, pos.y, rectButton.position.z);
    }
    #endregion

    #region IPointerUpDownHandler
    public void OnPointerDown (PointerEventData eventData) {
        selected = true;
        // The offset keeps the grab point under the pointer during the drag, instead of snapping
        // the pivot to it.
        pointerOffset = new Vector2(rectButton.position.x - eventData.position.x, rectButton.position.y - eventData.position.y);
    }

    public void OnPointerUp (PointerEventData eventData) {
        //마우스 포인터 init.
        selected = false;
    }
    #endregion

    #region UPDATE
    void Update () {
        // Moves only while the selected flag from OnPointerDown is set and the left button is
        // held; OnPointerUp clears the flag.
        if (selected) {
            if (Input.GetMouseButton(0)) {
                //X Min (중심점 기준 왼쪽 0 픽셀 위치) (가로 * 스크린비율 * 피벗) - 보더 픽셀 값
                float posX_Min =
                    rectButton.rect.width * GameMngr.CurScreenRatio.x * rectButton.pivot.x - imgBorderLeft;
                //X Max (중심점 기준 오른쪽 끝 픽셀 위치) (스크린가로 - (가로 * 스크린비율 * (1 - 피벗)) + 보더 픽셀값
                float posX_Max =
                    Screen.width - (rectButton.rect.width * GameMngr.CurScreenRatio.x * (1f - rectButton.pivot.x)) + imgBorderRight;

                //Y Min
                float posY_Min =
                    rectButton.rect.height * GameMngr.CurScreenRatio.y * rectButton.pivot.y - imgBorderBottom;
                // Y Max
                float posY_Max =
                    Screen.height - (rectButton.rect.height * GameMngr.CurScreenRatio.y * (1f - rectButton.pivot.y)) + imgBorderTop;


                // Example: width 200, ratio 1.5 and pivot 0.5 give a 150-pixel half width. Minus a
                // 60-pixel left border, the minimum x is 90, so up to 60 border pixels may sit
                // past the left edge.
                float x = Mathf.Clamp(Input.mousePosition.x + pointerOffset.x, posX_Min, posX_Max);
                float y = Mathf.Clamp(Input.mousePosition.y + pointerOffset.y, posY_Min, posY_Max);

                rectButton.position = new Vector3(x, y, rectButton.position.z);
            }
        }
    }
    #endregion
}
