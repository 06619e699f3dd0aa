/*
 * A tappable on-screen control button placed from saved viewport coordinates. While a pointer is
 * on it, FixedUpdate turns its button type into Player actions, and PointerExit ends them.
 * Pointers enter and leave the pad from outside through PointerEnter and PointerExit, which set
 * the pointerEntered and triggered flags that FixedUpdate reads. A dragable pad can instead be
 * moved by a touch or the mouse inside dragBounds, and it springs back home when let go. While it
 * is held, it enters and registers, through Pad, the pads that own dragContact1 and dragContact2
 * when it overlaps them. Placement reruns whenever StageMngr raises ResetControllPadPos.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine;


public class ControllPad : MonoBehaviourExtend
{
    /// <summary>
    /// single fires the action on the first physics step after entry only; continuous repeats it
    /// every physics step while the pad is entered.
    /// </summary>
    public enum TriggerTyper
    {
        single,     // 하나의 동작이 한번만 왼쪽, 오른쪽, 점프
        continuous  // 하나의 동작 지속
    }

    public ControllPad.TriggerTyper triggerType;                                                // Pad 입력 형태 (한번, 지속)
    public bool dragable;                                                                       // Pad이 Drag 가능한지 선택
    public MonoBehaviourExtend.ControllButtonType buttonType;                                   // 버튼과 맞는 입력 동작 지정 
    public BoxCollider2D dragBounds;                                                            // 이 Pad 가 Drag 가능한 상자
    public Vector2 dragBoundsMargin;
    /// <summary>
    /// Read in CheckContactButton: single enters an overlapped contact pad once and leaves it so,
    /// while continuous enters it again every frame of overlap.
    /// </summary>
    public ControllPad.TriggerTyper overlapTriggerType;                                         // 충돌시 Pad 형태
    /// <summary>
    /// Used as the return-home lerp rate and, times ten, as the drag speed in world units per
    /// second.
    /// </summary>
    public float dragSpeed = 20;
    /// <summary>
    /// The bounds of both contacts are read without null checks whenever dragBounds is set or the
    /// pad is dragged, so both must be assigned then.
    /// </summary>
    public Collider2D dragContact1;
    public Collider2D dragContact2;

    private bool dragging = false;
    private bool pointerEntered = false;
    /// <summary>
    /// Set after the first action of an entry and cleared by PointerExit; it blocks repeats in
    /// single mode and tells jump's first step from later ones.
    /// </summary>
    private bool triggered = false;
    private bool dragContactTriggered1 = false;
    private bool dragContactTriggered2 = false;
    private Collider2D col2d;
    /// <summary>
    /// Home position in screen space; its z keeps the depth from the camera, so ScreenToWorldPoint
    /// turns it back into a world point.
    /// </summary>
    private Vector3 startScreenPos = Vector3.zero;
    /// <summary>
    /// Pointer-to-center offset taken at grab time, so the pad keeps its grab point under the
    /// pointer instead of snapping its center to it.
    /// </summary>
    private Vector3 offset = Vector3.zero;
    /// <summary>
    /// -1 means no finger owns the drag; the mouse path never sets it.
    /// </summary>
    private int dragFingerId = -1;

    void OnDestroy()
    {
        // Unsubscribes so the stage event no longer calls into a destroyed pad.
        StageMngr.ResetControllPadPos -= SetMyPosition;
    }

    void Awake()
    {
        col2d = GetComponent<Collider2D>();
        // Positioned at once; Start then subscribes for later resets.
        SetMyPosition();
    }

    void Start()
    {
        StageMngr.ResetControllPadPos += SetMyPosition;
    }

    void SetMyPosition()
    {
        // x and y are viewport fractions, e.g. (0.5, 0.5) is the view center, and z of 1 is the
        // distance from the camera; a button type not listed keeps (0, 0), the lower-left corner.
        var p = new Vector3(0f, 0f, 1f);

        switch (buttonType)
        {
            case ControllButtonType.left:
                p.x = GameMngr.UserPadPosition.dirLeftX;
                p.y = GameMngr.UserPadPosition.dirLeftY;
                break;

            case ControllButtonType.right:
                p.x = GameMngr.UserPadPosition.dirRightX;
                p.y = GameMngr.UserPadPosition.dirRightY;
                break;

            case ControllButtonType.up:
                p.x = GameMngr.UserPadPosition.dirUpX;
                p.y = GameMngr.UserPadPosition.dirUpY;
                break;

            case ControllButtonType.down:
                p.x = GameMngr.UserPadPosition.dirDownX;
                p.y = GameMngr.UserPadPosition.dirDownY;
                break;

            case ControllButtonType.run:
                p.x = GameMngr.UserPadPosition.runX;
                p.y = GameMngr.UserPadPosition.runY;
                break;

            case ControllButtonType.jump:
                p.x = GameMngr.UserPadPosition.jumpX;
                p.y = GameMngr.UserPadPosition.jumpY;
                break;

            case ControllButtonType.shoot:
                p.x = GameMngr.UserPadPosition.shootX;
                p.y = GameMngr.UserPadPosition.shootY;
                break;
        }

        transform.position = Camera.main.ViewportToWorldPoint(p);

        // Saved as the home point that Update lerps back to when the pad is not dragged.
        startScreenPos = Camera.main.WorldToScreenPoint(transform.position);

        // The drag box encloses the pad's collider, so it is rebuilt after every placement.
        SetDragBoundsPosition();
    }

    void SetDragBoundsPosition()
    {
        if (dragBounds)
        {
            // The box spans the pad and both contacts, its left edge shifted by margin x and its
            // top raised by margin y; e.g. mins (0, 0) and maxes (4, 2) with no margin give size
            // (4, 2) centered at (2, 1).
            var minX = Mathf.Min(col2d.bounds.min.x, dragContact1.bounds.min.x, dragContact2.bounds.min.x) + dragBoundsMargin.x;
            var minY = Mathf.Min(col2d.bounds.min.y, dragContact1.bounds.min.y, dragContact2.bounds.min.y);
            var maxX = Mathf.Max(col2d.bounds.max.x, dragContact1.bounds.max.x, dragContact2.bounds.max.x);
            var maxY = Mathf.Max(col2d.bounds.max.y, dragContact1.bounds.max.y, dragContact2.bounds.max.y) + dragBoundsMargin.y;

            var newSize = new Vector2(maxX - minX, maxY - minY);
            var newPos = new Vector3(minX + newSize.x * 0.5f, maxY - newSize.y * 0.5f, dragBounds.transform.position.z);

            dragBounds.transform.position = newPos;
            dragBounds.size = newSize;
        }
    }

    void Update()
    {
        if (dragable)
        {
            // A touch that begins inside the pad's collider claims it by fingerId; only that
            // finger's later phases move or release the pad.
            if (Input.touchCount > 0)
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    var worldPos = Camera.main.ScreenToWorldPoint(Input.GetTouch(i).position);
                    // z is set to the pad's so the 3D bounds test compares only x and y.
                    worldPos = new Vector3(worldPos.x, worldPos.y, transform.position.z);

                    if (Input.GetTouch(i).phase == TouchPhase.Began)
                    {
                        if (col2d.bounds.Contains(worldPos))
                        {
                            dragFingerId = Input.GetTouch(i).fingerId;
                            dragging = true;
                            // The offset from the pad center to the touch keeps the grab point
                            // under the finger in MoveButton.
                            offset = Camera.main.ScreenToWorldPoint(Input.GetTouch(i).position) - transform.position;
                        }
                    }

                    if (dragFingerId == Input.GetTouch(i).fingerId)
                    {
                        switch (Input.GetTouch(i).phase)
                        {
                            case TouchPhase.Moved:
                                MoveButton(worldPos);
                                break;

                            // Letting go drops both contact pads, because the release test passes
                            // once dragging is false, and frees the pad for a new finger.
                            case TouchPhase.Canceled:
                            case TouchPhase.Ended:
                                dragging = false;
                                ReleaseContactedTrigger1();
                                ReleaseContactedTrigger2();
                                offset = Vector3.zero;
                                dragFingerId = -1;
                                break;
                        }
                    }

                }
            }

            // Contacts are checked only while held. Otherwise the pad moves dragSpeed * deltaTime
            // of the remaining way home each frame, e.g. 20 * 0.016 = 0.32; home is recomputed
            // from the current camera, so it follows camera moves.
            if (dragging)
            {
                CheckContactButton();
            }
            else
            {
                // 원래 자리로 돌아간다
                transform.position = Vector3.Lerp(transform.position, Camera.main.ScreenToWorldPoint(startScreenPos), dragSpeed * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Runs every frame while dragging. Each contact that overlaps the pad's bounds has its parent
    /// pad registered through Pad and entered; a contact no longer overlapping goes to its release
    /// method.
    /// </summary>
    void CheckContactButton()
    {
        var dragContact1Contacted = col2d.bounds.Intersects(dragContact1.bounds);
        var dragContact2Contacted = col2d.bounds.Intersects(dragContact2.bounds);

        if (dragContact1Contacted)
        {
            // In single mode, a contact already entered is left as it is rather than entered
            // again.
            if (overlapTriggerType == TriggerTyper.single && dragContactTriggered1)
            {
                // Held: the second contact is still checked below.
            }
            else if (dragContact1Contacted && dragContact1.transform.HasComponentInParent<ControllPad>())
            {
                dragContactTriggered1 = true;

                var contactPad = dragContact1.GetComponentInParent<ControllPad>();

                Pad.AddContactFingerPad(contactPad);

                contactPad.PointerEnter();
            }
        }
        else
        {
            ReleaseContactedTrigger1();
        }

        if (dragContact2Contacted)
        {
            // In single mode, an already entered second contact ends the method here.
            if (overlapTriggerType == TriggerTyper.single && dragContactTriggered2)
            {
                return;
            }

            if (dragContact2Contacted && dragContact2.transform.HasComponentInParent<ControllPad>())
            {
                dragContactTriggered2 = true;

                var contactPad = dragContact2.GetComponentInParent<ControllPad>();

                Pad.AddContactFingerPad(contactPad);

                contactPad.PointerEnter();
            }
        }
        else
        {
            ReleaseContactedTrigger2();
        }
    }

    /// <summary>
    /// Releases contact 1 when not dragging, or when half the squared center distance minus both x
    /// extents is over 0.6. E.g. distance 2 and extents of 0.5 each give 4 * 0.5 - 1 = 1, so it
    /// releases; the pad is then removed through Pad and exited, which ends its action.
    /// </summary>
    void ReleaseContactedTrigger1()
    {
        if (dragContactTriggered1)
        {
            if (!dragging || ((transform.position - dragContact1.transform.position).sqrMagnitude * 0.5 - col2d.bounds.extents.x - dragContact1.bounds.extents.x) > 0.6f)
            {
                dragContactTriggered1 = false;

                var contactPad = dragContact1.GetComponentInParent<ControllPad>();
                Pad.RemoveContactFingerPad(contactPad);
                contactPad.PointerExit();
            }
        }
    }

    /// <summary>
    /// Same rule as ReleaseContactedTrigger1, for the second contact.
    /// </summary>
    void ReleaseContactedTrigger2()
    {
        if (dragContactTriggered2)
        {
            if (!dragging || ((transform.position - dragContact2.transform.position).sqrMagnitude * 0.5 - col2d.bounds.extents.x - dragContact2.bounds.extents.x) > 0.6f)
            {
                dragContactTriggered2 = false;

                var contactPad = dragContact2.GetComponentInParent<ControllPad>();
                Pad.RemoveContactFingerPad(contactPad);
                contactPad.PointerExit();
            }
        }
    }

    void FixedUpdate()
    {
        // No action runs while the player is dead, the stage is frozen or pads are locked;
        // pointerEntered is kept, so the action resumes once these clear.
        if (Player.Life <= 0) return;
        if (StageMngr.Freezing) return;
        if (Player.LockControllPad) return;

        if (pointerEntered)
        {
            if (triggerType == TriggerTyper.single && triggered)
            {
                return;
            }

            switch (buttonType)
            {
                case ControllButtonType.right:
                    Player.GoRight();
                    break;

                case ControllButtonType.left:
                    Player.GoLeft();
                    break;

                case ControllButtonType.up:
                    Player.GoUp();
                    break;

                case ControllButtonType.down:
                    Player.GoDown();
                    break;

                case ControllButtonType.run:
                    Player.GoRun();
                    break;

                // The first step wall-jumps when sliding a wall and jumps otherwise; later steps
                // hang the jump, but call nothing while sliding. Single mode never reaches the
                // later steps.
                case ControllButtonType.jump:
                    if (Player.SlidingWall)
                    {
                        if (!triggered)
                        {
                            Player.GoWallJump();
                        }
                    }
                    else
                    {
                        if (!triggered)
                        {
                            Player.GoJumpDel();
                        }
                        else
                        {
                            Player.GoJumpHang();
                        }
                    }
                    break;

                case ControllButtonType.shoot:
                    Player.GoShoot(ShootOption.shoot);
                    break;
            }

            // Set after every action, so later steps count as repeats.
            triggered = true;
        }
    }

    // 이하 이벤트 처리함수들.

    void OnMouseDown()
    {
        // Mouse dragging mirrors the touch path and is skipped while any touch exists, so the two
        // inputs don't both drive the pad.
        if (dragable)
        {
            if (Input.touchCount < 1)
            {
                dragging = true;
                offset = Camera.main.ScreenToWorldPoint(Input.mousePosition) - transform.position;
            }
        }
    }

    void OnMouseDrag()
    {
        if (dragable)
        {
            if (Input.touchCount < 1)
            {
                // The Vector2 parameter drops z; MoveButton keeps the pad's own z.
                MoveButton(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            }
        }
    }

    void OnMouseUp()
    {
        if (dragable)
        {
            if (Input.touchCount < 1)
            {
                dragging = false;
                ReleaseContactedTrigger1();
                ReleaseContactedTrigger2();
                offset = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Clamps the target so the pad's collider stays fully inside dragBounds, then moves toward it
    /// at dragSpeed * 10 units per second. E.g. bounds x 0..10 with a pad half-width of 1 limit the
    /// center to 1..9. dragBounds must be set.
    /// </summary>
    void MoveButton(Vector2 inputPos)
    {
        Vector3 targetPos = Vector3.zero;

        Vector2[] corners = new Vector2[4];
        corners[0] = dragBounds.bounds.min;
        corners[1] = new Vector2(dragBounds.bounds.min.x, dragBounds.bounds.max.y);
        corners[2] = dragBounds.bounds.max;
        corners[3] = new Vector2(dragBounds.bounds.max.x, dragBounds.bounds.min.y);

        Vector2 min = new Vector2(corners[0].x + col2d.bounds.extents.x, corners[0].y + col2d.bounds.extents.y);
        Vector2 max = new Vector2(corners[2].x - col2d.bounds.extents.x, corners[2].y - col2d.bounds.extents.y);

        var moveX = Mathf.Clamp(inputPos.x - offset.x, min.x, max.x);
        var moveY = Mathf.Clamp(inputPos.y - offset.y, min.y, max.y);

        targetPos = new Vector3(moveX, moveY, transform.position.z);

        transform.position = Vector3.MoveTowards(transform.position, targetPos, dragSpeed * 10 * Time.deltaTime);
    }

    /// <summary>
    /// Called by ControllPadManager or by a dragged pad; FixedUpdate acts on it at the next physics
    /// step.
    /// </summary>
    public void PointerEnter()
    {
        pointerEntered = true;
    }

    public void PointerExit()
    {
        // Clearing triggered lets the next entry fire again, including a fresh jump.
        pointerEntered = false;
        triggered = false;

        if (Player.LockControllPad) return;

        // Leaving the down pad, or any pad while sitting is not allowed, stands the player up.
        if (buttonType == ControllButtonType.down || Player.CanSitDown == false)
        {
            Player.GoStandUp();
        }

        switch (buttonType)
        {
            case ControllButtonType.left:
            case ControllButtonType.right:
            case ControllButtonType.up:
            case ControllButtonType.down:
                Player.GoIdle();
                break;

            case ControllButtonType.jump:
                Player.EndJump();
                break;

            // Releasing run stops running, and a grab in progress ends with a shoot.
            case ControllButtonType.run:
                Player.Running = false;

                if (Player.Grabbing)
                {
                    Player.GoShoot(ShootOption.shoot);
                }
                break;
        }
    }
}
