/*
 * Drives a thrown projectile. It is launched in the player's facing direction, bounces off ground
 * a limited number of times, bounces off static enemies and damages other enemies it reaches.
 * Update raycasts for static enemies and, while the player is recovering, scans for enemies to
 * hit. The collision and trigger callbacks handle ground bounces and hits, and FixedUpdate freezes
 * and restores the body while the player is frozen. touchEnemyId, shared by all these paths,
 * remembers the last enemy touched so it is not handled again on the next contact.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(Rigidbody2D))]
public class ShootingItemController : MonoBehaviourExtend
{
    public Collider2D enemyKillCol;
    public Vector2 shootForce = new Vector2(15, 3);
    public int enemyDamagePoint = 1;

    int groundTouchCount = 0;
    public int canTouchGroundCount = 3;

    Rigidbody2D rb2d;
    Collider2D col;

    int touchEnemyId = 0;
    float rayLength = 0.2f;

    private void Awake()
    {
        // Ignoring the player's colliders keeps the projectile from hitting its thrower.
        gameObject.IgnoreCollisions2DWithChildren(Player.gameObject, true);
    }
    // Use this for initialization
    void Start()
    {
        rb2d = GetComponent<Rigidbody2D>();
        col = GetComponent<Collider2D>();

        // The impulse x takes the player's facing sign: with the default (15, 3) and facing -1,
        // the launch is (-15, 3).
        rb2d.AddForce(new Vector2(shootForce.x * Player.FacingDir, shootForce.y), ForceMode2D.Impulse);

        // 땅에 3번 튕기면 없어진다.
        groundTouchCount = canTouchGroundCount;
    }

    // Update is called once per frame
    void Update()
    {
        if(StageMngr.FreezingPlayer)
        {
            return;
        }
        float directionX = Mathf.Sign(rb2d.velocity.x);

        // The side ray starts at the left edge and spans the full width plus 0.2 in the direction
        // of travel; if it misses, a ray down from the centre checks below.
        RaycastHit2D ray = Physics2D.Raycast(
                   new Vector2(transform.position.x - col.bounds.extents.x, transform.position.y),
                   Vector2.right * directionX,
                   col.bounds.size.x + rayLength,
                   GameMngr.EnemyLayer);

        if (!ray)
        {
            ray = Physics2D.Raycast(
            transform.position,
            Vector2.down,
            col.bounds.extents.y + rayLength,
            GameMngr.EnemyLayer);
        }

        if (ray && ray.collider.transform.HasComponent<EnemyContoller>())
        {
            EnemyContoller enemy = ray.collider.GetComponent<EnemyContoller>();
            // Static enemies that cannot absorb act as walls: the item bounces off each once,
            // until a different enemy is touched.
            if (enemy.IsStaticBody && !enemy.IsCanAbsorbEnemy)
            {
                int nowTouchId = ray.collider.gameObject.GetInstanceID();
                if (touchEnemyId == nowTouchId)
                {
                    return;
                }
                touchEnemyId = ray.collider.gameObject.GetInstanceID();
                AddBounce(ray.normal);

                SoundMngr.PlaySingle(Sounds.acorn_wall);
            }
        }

        if (Player.State == PlayerState.recovering)
        {
            // The scan is centred on the kill collider, with a radius of half this collider's
            // width.
            Collider2D hitEnemy = Physics2D.OverlapCircle(enemyKillCol.bounds.center, col.bounds.extents.x, GameMngr.EnemyLayer);
            if (hitEnemy)
            {
                KillHitEnemy(hitEnemy);
            }
        }
    }

    void FixedUpdate()
    {
        if (StageMngr.FreezingPlayer)
        {
            if (!freezed)
            {
                freezed = true;
                rb2d.constraints = RigidbodyConstraints2D.FreezeAll;
            }
            return;
        }
        else if (freezed)
        {
            rb2d.constraints = RigidbodyConstraints2D.None;
            rb2d.velocity = storedVelocity;
            rb2d.angularVelocity = storedAngularVelocity;
            freezed = false;
        }

        // Velocities are saved each unfrozen step, so motion resumes after a freeze from just
        // before it.
        storedVelocity = rb2d.velocity;
        storedAngularVelocity = rb2d.angularVelocity;
    }

    public void FlipX()
    {
        Vector3 localScale = transform.localScale;
        localScale.x *= -1f;
        transform.localScale = localScale;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (!collision.collider.tag.ToLower().IsEquals(new string[] { "ground", "platform" }))
        {
            return;
        }

        ContactPoint2D[] hits = new ContactPoint2D[1];
        if (collision.GetContacts(hits) > 0)
        {
            ContactPoint2D hit = hits[0];

            // With canTouchGroundCount 3, the first touch leaves 2 and plays the sound, the second
            // leaves 1, and the third reaches 0 and destroys the item.
            groundTouchCount--;
            if (groundTouchCount == canTouchGroundCount - 1)
            {
                SoundMngr.PlaySingle(Sounds.acorn_wall);
            }

            if (groundTouchCount < 1)
            {
                Destroy(gameObject);
            }
            else
            {
                AddBounce(hit.normal);
            }
            // Destroy takes effect at the end of the frame, so these blocker checks still run
            // after a bounce.
            if (collision.collider.transform.HasComponentInParent<EnemyContoller>())
            {
                EnemyContoller enemy = collision.collider.GetComponentInParent<EnemyContoller>();
                if (enemy.hasSlideJoint && collision.collider.transform.IsNameContain("enemyblocker"))
                {
                    Destroy(gameObject);
                }
            }
            if (collision.collider.transform.HasComponentInParent<CanonController>() && 
                collision.collider.transform.IsNameContain("enemyblocker"))
            {
                Destroy(gameObject);
            }
        }
    }


    void AddBounce(Vector2 hitNormal)
    {
        // Sideways means the normal lies within 60 degrees of horizontal (dot above 0.5).
        bool hitNormalIsSideways = Vector3.Dot(hitNormal, Vector2.left) > 0.5f ||
            Vector3.Dot(hitNormal, Vector2.right) > 0.5f;

        if (hitNormalIsSideways)
        {
            // The item is flipped when LocalScaleXNomal differs from the normal's x sign; forceX
            // below uses that same value as its direction.
            if (!LocalScaleXNomal.Equals(Mathf.Sign(hitNormal.x)))
            {
                FlipX();
            }
        }

        // The horizontal push scales with the ground touches left, so bounces shorten: 2 left
        // gives 6 to 8, and 1 left gives 3 to 4.
        float forceX = groundTouchCount * UnityEngine.Random.Range(3f, 4f) * LocalScaleXNomal;
        float forceY = UnityEngine.Random.Range(10f, 12f);
        float toque = UnityEngine.Random.Range(10f, 15f);

        // Velocity is zeroed first so each bounce starts a fresh arc instead of adding to the old
        // one.
        rb2d.velocity = Vector2.zero;
        rb2d.AddForce(new Vector2(forceX, forceY), ForceMode2D.Impulse);
        rb2d.AddTorque(toque, ForceMode2D.Impulse);
    }


    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.tag.ToLower() == "enemy")
        {
            KillHitEnemy(collider);
        }
    }




    private void KillHitEnemy(Collider2D collider)
    {
        int colliderID = collider.gameObject.GetInstanceID();

        // A repeat of the last touched enemy is ignored.
        if (touchEnemyId == colliderID)
        {
            return;
        }

        if (collider.transform.HasComponent<EnemyContoller>())
        {
            EnemyContoller enemy = collider.GetComponent<EnemyContoller>();
            // Static non-absorbing enemies are bounced off in Update rather than damaged here.
            if (enemy.IsStaticBody && !enemy.IsCanAbsorbEnemy)
            {
                return;
            }

            // A grabbed enemy makes the player drop it before it takes damage.
            if (enemy.Grabbed)
            {
                Player.GoShoot(ShootOption.drop);
            }

            // KillNomalX is -1 when the player is to the right of the enemy, and 1 otherwise.
            enemy.KillNomalX = Player.transform.position.x - enemy.transform.position.x > 0 ? -1 : 1;
            enemy.TakeDamage(transform.tag.ToLower(), enemyDamagePoint);
            // The item survives only a trigger enemy that player weapons do not affect.
            if (!enemy.triggerEnemy || enemy.isPlayerWeaponAffect)
            {
                Destroy(gameObject);
            }

            touchEnemyId = colliderID;
        }
        else if (collider.transform.HasComponent<EnemyPlatform>())
        {
            // The platform's surface normal for the bounce comes from a 1-unit ray down on the
            // enemy layer.
            RaycastHit2D ray = Physics2D.Raycast(
            transform.position,
            Vector2.down,
            1,
            GameMngr.EnemyLayer);

            AddBounce(ray.normal);
            SoundMngr.PlaySingle(Sounds.acorn_wall);

            touchEnemyId = colliderID;
        }
        else if (collider.transform.HasComponent<EnemyBossController>())
        {
            EnemyBossController boss = collider.GetComponent<EnemyBossController>();
            boss.TakeDamage(transform.tag.ToLower(), enemyDamagePoint, 0);

            SoundMngr.PlaySingle(Sounds.acorn_wall);
            Destroy(gameObject);

            touchEnemyId = colliderID;
        }
    }

}
