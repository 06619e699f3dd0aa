/*
 * Keeps a separate circle collider in step with the player's star shield. Whenever Player.IsSuper
 * differs from its own state, it switches the collider on or off, copying radius, offset and scale
 * from the shield when turning on. While on, it follows the shield's position each frame.
 */
using UnityEngine;

[RequireComponent(typeof(CircleCollider2D))]
public class StarShieldCollider : MonoBehaviourExtend
{
    private bool shieldOn = false;

    private CircleCollider2D cc2d;

    // Start is called before the first frame update
    void Start()
    {
        cc2d = GetComponent<CircleCollider2D>();
        SetActiveShield(Player.IsSuper);
    }

    private void Update()
    {
        if(Player.IsSuper != shieldOn)
        {
            SetActiveShield(Player.IsSuper);
        }

        if (shieldOn)
        {
            SyncPositionToPlayer();
        }
    }
    
    private void SetActiveShield(bool active)
    {
        shieldOn = active;
        cc2d.enabled = active;

        if (active)
        {
            CircleCollider2D starShieldCollider = Player.starShield.GetComponent<CircleCollider2D>();
            cc2d.radius = starShieldCollider.radius;
            cc2d.offset = starShieldCollider.offset;
            transform.localScale = Player.starShield.localScale;
        }
    }
    private void SyncPositionToPlayer()
    {
        // Position is copied only while this object and the shield object are both active.
        if (gameObject.activeSelf && Player.starShield.gameObject.activeSelf)
            transform.position = Player.starShield.position;
    }
}
