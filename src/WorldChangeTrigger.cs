/*
 * Once enabled through IsActive, casts a short ray up from the top of its collider each frame. The
 * first player hit calls GameMngr.ChangeWorld to shift by addWorldNum worlds. triggered blocks
 * repeats until OnEnable runs again.
 */
using UnityEngine;

public class WorldChangeTrigger : MonoBehaviourExtend
{
    public int addWorldNum;
    BoxCollider2D bc2d;

    bool triggered;
    bool activeTrigger;

    public bool IsActive
    {
        get
        {
            return activeTrigger;
        }
        set
        {
            activeTrigger = value;
        }
    }

    float rayLenght = 0.5f;

    private void Start()
    {
        bc2d = GetComponent<BoxCollider2D>();
    }

    private void Update()
    {
        if (activeTrigger && gameObject.activeSelf && !triggered)
        {
            Vector2 rayPos = new Vector2(bc2d.bounds.center.x, bc2d.bounds.max.y - skinWidth);
            RaycastHit2D hit = Physics2D.Raycast(rayPos, Vector2.up, rayLenght, GameMngr.PlayerLayer);
            if (hit)
            {
                triggered = true;
                // The second argument is 1 when moving forward and 10 when moving back; for
                // example, addWorldNum -1 from world 3 calls ChangeWorld(2, 10).
                GameMngr.ChangeWorld(GameMngr.CurWorld + addWorldNum, addWorldNum > 0 ? 1 : 10);
            }
        }
    }

    private void OnEnable()
    {
        triggered = false;
    }
}
