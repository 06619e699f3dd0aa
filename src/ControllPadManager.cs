/*
 * Tracks which pointer rests on which ControllPad and tells pads when a pointer enters or leaves
 * them. Update samples touches when GameMngr.pointerId is 0 or the mouse when it is -1.
 * RayCastOnPosition finds the pad under each pointer on the ControllPad layer and keeps
 * fingerPads, a list of finger id and pad pairs, in step with PointerEnter and PointerExit calls.
 * Dragged pads add their own entries under the fixed ids -98 and -99, and IsTouchingPad answers
 * from the same list.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine;


public class ControllPadManager : MonoBehaviourExtend
{
    /// <summary>
    /// Single instance kept across scene loads; a later copy destroys its own GameObject.
    /// </summary>
    [HideInInspector] public static ControllPadManager instance = null;
    [HideInInspector] public LayerMask controllPadLayer;

    private List<FingerPad> fingerPads;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);

        fingerPads = new List<FingerPad>();
    }

    void Start()
    {
        // Pads are looked for only on this layer.
        controllPadLayer = LayerMask.GetMask("ControllPad");
    }

    void Update()
    {
        if (StageMngr)
        {
            Vector3 pos = Vector3.zero;

            // Touch
            if (GameMngr.pointerId == 0)
            {
                // With no touches, every entry is let go, including drag-contact entries.
                if (Input.touchCount == 0)
                {
                    ClearTouchPad();
                }

                if (Input.touchCount > 0)
                {
                    // The phase is passed as an int so the mouse path can share the method, using
                    // -1.
                    for (int i = 0; i < Input.touchCount; i++)
                    {
                        pos = Input.GetTouch(i).position;
                        RayCastOnPosition(pos, (int)Input.GetTouch(i).phase, Input.GetTouch(i).fingerId);
                    }
                }
            }

            // Mouse
            if (GameMngr.pointerId == -1)
            {
                if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0))
                {
                    pos = Input.mousePosition;
                    // The mouse is finger 0 with phase -1; a fresh press is recognised in
                    // RayCastOnPosition through GetMouseButtonDown.
                    RayCastOnPosition(pos, -1, 0);
                }

                if (Input.GetMouseButtonUp(0))
                {
                    // Mouse release is handled here, since phase -1 never reads as Ended.
                    var mouseFingerPad = fingerPads.Find(fp => fp.fingerId == 0);

                    if (mouseFingerPad != null)
                    {
                        mouseFingerPad.touchPad.PointerExit();
                        fingerPads.Remove(mouseFingerPad);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when any entry, whether touch or drag contact, holds a pad of the given type; an empty
    /// list gives false.
    /// </summary>
    public bool IsTouchingPad(MonoBehaviourExtend.ControllButtonType type)
    {
        var isTouched = fingerPads.Count > 0;

        if (isTouched)
        {
            var fp = fingerPads.Find(f => f.touchPad.buttonType == type);
            isTouched = (fp != null);
        }

        return isTouched;
    }

    void RayCastOnPosition(Vector2 pos, int touchPhase, int fingerId)
    {
        // A pointer over a UI element reaches no pad; each touch is checked by its own finger.
        bool hitUI = EventSystem.current.IsPointerOverGameObject(GameMngr.pointerId == 0 ? fingerId : GameMngr.pointerId);

        if (!hitUI)
        {
            // Takes one pad collider under the point; pads are later compared by button type, so
            // two pads of the same type count as one.
            var col = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(pos), controllPadLayer);
            var fp = fingerPads.Find(f => f.fingerId == fingerId);

            if (col)
            {
                if (!col.gameObject.HasComponent<ControllPad>()) return;

                var touchedControllPad = col.GetComponent<ControllPad>();

                // 패드가 새로 접함.
                if ((GameMngr.pointerId == 0 && touchPhase == (int)TouchPhase.Began) || (GameMngr.pointerId == -1 && Input.GetMouseButtonDown(0)))
                {
                    fingerPads.Add(new FingerPad(fingerId, touchedControllPad));
                }

                // 특정 터치에 입력값이 있는 패드가 존재함.
                // The held mouse comes here too, with phase -1.
                else if (GameMngr.pointerId == -1 || touchPhase != (int)TouchPhase.Began)
                {
                    // 특정 패드에 입력값이 등록되어 있음.
                    if (fp != null)
                    {
                        if (touchPhase == (int)TouchPhase.Ended)
                        {
                            fp.touchPad.PointerExit();

                            fingerPads.Remove(fp);
                        }
                        else
                        {
                            // Sliding onto a pad of another type moves the entry to it and exits
                            // the old one, unless the old pad is dragable, which keeps its finger.
                            if (fp.touchPad.buttonType != touchedControllPad.buttonType && !fp.touchPad.dragable)
                            {
                                fp.touchPad.PointerExit();

                                fp.touchPad = touchedControllPad;
                            }
                        }
                    }

                    // 접한 패드가 새로운 패드이다.
                    else if (touchPhase != (int)TouchPhase.Ended)
                    {
                        // A finger or the mouse that began elsewhere and slid onto a pad is
                        // registered here.
                        fingerPads.Add(new FingerPad(fingerId, touchedControllPad));
                    }
                }

                // The pad is entered every frame the pointer stays on it, except on a touch's
                // Ended frame; the mouse has no Ended phase.
                if ((GameMngr.pointerId == 0 && touchPhase != (int)TouchPhase.Ended) || GameMngr.pointerId == -1)
                {
                    touchedControllPad.PointerEnter();
                }
            }

            // 패드가 아닌곳에 터치가 일어난 상황
            else
            {
                // 해당 터치에 있던 패드가 있음.
                if (fp != null)
                {
                    // Moving off every pad exits the finger's pad and drops its entry.
                    fp.touchPad.PointerExit();

                    fingerPads.Remove(fp);
                }
            }
        }
    }

    /// <summary>
    /// 터치를 Ended, Canceled (땜. 혹은 손가락 밀기)한 상황에서 Pad 에는 입력 값이 남아있는 상황 방지.
    /// </summary>
    public void ClearTouchPad()
    {
        if (fingerPads.Count > 0)
        {
            for (int i = 0; i < fingerPads.Count; i++)
            {
                fingerPads[i].touchPad.PointerExit();
            }

            // Cleared after the loop, since PointerExit leaves the list unchanged.
            fingerPads.Clear();
        }
    }

    /// <summary>
    /// Pairs a pointer id with the pad it holds; the pad is swapped in place when a finger slides.
    /// </summary>
    private class FingerPad
    {
        public int fingerId;
        public ControllPad touchPad;

        public FingerPad(int _fingerId, ControllPad _touchPad)
        {
            this.fingerId = _fingerId;
            this.touchPad = _touchPad;
        }
    }

    /// <summary>
    /// For Drag type Controll Pad
    /// Jump 버튼은 -98, 나머지는 -99 매직넘버 지정해서 넣어둠.
    /// </summary>
    public void AddContactFingerPad(ControllPad _pad)
    {
        // Only one entry exists per id, so while -99 is held, a second non-jump contact adds none;
        // the caller still enters that pad.
        int contactFingerId = _pad.buttonType == ControllButtonType.jump ? -98 : -99;

        var isPadRegistered = fingerPads.Exists(fp => fp.fingerId == contactFingerId);

        if (!isPadRegistered)
        {
            fingerPads.Add(new FingerPad(contactFingerId, _pad));
        }
    }

    /// <summary>
    /// For Drag type Controll Pad
    /// Jump 버튼은 -98, 나머지는 -99 매직넘버 지정해서 넣어둠.
    /// </summary>
    public void RemoveContactFingerPad(ControllPad _pad)
    {
        // Removes whichever entry has the id, without checking that it holds _pad.
        int contactFingerId = _pad.buttonType == ControllButtonType.jump ? -98 : -99;

        var isPadRegistered = fingerPads.Exists(fp => fp.fingerId == contactFingerId);

        if (isPadRegistered)
        {
            var touchedPad = fingerPads.Find(fp => fp.fingerId == contactFingerId);
            fingerPads.Remove(touchedPad);
        }
    }
}
