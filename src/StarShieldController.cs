/*
 * Runs the player's star power-up shield. CatchStar turns on IsSuper and starts the countdown, and
 * StarShieldOn sets shieldOn. Update then counts down, warns near the end, repeats the star sound
 * and finally turns the shield off. While super, the trigger damages enemies and removes enemy
 * bullets, with a sequence of hit sounds and an extra life after the seventh hit. The sound fades
 * out on pause, freeze, death or loss of power and fades back in on resume; FadeSound does the
 * fading in unscaled time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(AudioSource))]
public class StarShieldController : MonoBehaviourExtend
{
    public float shieldTime = 10f;

    float shieldTimer;
    float shieldAboutToOff;
    bool shieldOn = false;

    bool shieldOffSoon = false;

    public float starSoundEfxDelay;
    float starSoundEfxDelayTimer;

    int enemyHitCount = 0;

    Animator anim;
    SpriteRenderer sprd;
    int collisionColliderId = 0;

    private AudioSource efx;
    bool pauseEfx = false;
    bool fadingOut = false;
    GameObject shieldCollider;

    float muteSpeed = 1f;
    // Use this for initialization
    void Awake()
    {
        anim = GetComponent<Animator>();
        sprd = GetComponent<SpriteRenderer>();

        shieldTimer = shieldTime;
        // The warning starts when 27.5% of shieldTime remains; with 10 s, that is 2.75 s before
        // the end.
        shieldAboutToOff = shieldTime * 0.275f;

        enemyHitCount = 0;
    }

    void Start()
    {
        efx = GetComponent<AudioSource>();
        efx.playOnAwake = false;
        efx.clip = Sounds.redy_star_ing;
        efx.volume = GameMngr.EfxVolumn;

        SoundMngr.efxVolChangedDel += ChangeEfxVolumn;
    }

    private void OnDestroy()
    {
        SoundMngr.efxVolChangedDel -= ChangeEfxVolumn;
    }

    // Update is called once per frame
    void Update()
    {
        // The countdown, sound and positioning below run only after StarShieldOn has set shieldOn.
        if (shieldOn)
        {
            // While the game is not playing, the fade-out starts once (pauseEfx guards it) and the
            // rest of the frame is skipped.
            if (!GameMngr.IsPlaying)
            {
                if (efx.isPlaying)
                {
                    if (!pauseEfx)
                    {
                        StartCoroutine(FadeSound(FadeInOut.fadeOut));
                    }
                    pauseEfx = true;
                }

                return;
            }
            else if (GameMngr.IsPlaying && pauseEfx)
            {
                // A fade-out still running from a short pause is stopped, so the fade-in alone
                // sets the volume.
                StopAllCoroutines();
                efx.Play();
                StartCoroutine(FadeSound(FadeInOut.fadeIn));
                pauseEfx = false;
            }

            // When not super, dead or frozen, a playing sound fades (once per play) and this frame
            // skips the countdown. A silent clip falls through.
            if (!Player.IsSuper ||
                Player.State == PlayerState.dead ||
                StageMngr.FreezingPlayer)
            {
                if (efx.isPlaying)
                {
                    if (!fadingOut)
                        StartCoroutine(FadeSound(FadeInOut.fadeOut));
                    fadingOut = true;
                    return;
                }
            }

            if (shieldTimer > 0)
            {
                shieldTimer -= Time.deltaTime;
            }
            if(starSoundEfxDelayTimer > 0)
            {
                starSoundEfxDelayTimer -= Time.deltaTime;
            }

            // The clip does not loop, so it restarts each time it ends, once the start delay is
            // below 0.1 s.
            if(starSoundEfxDelayTimer < 0.1f && !efx.isPlaying)
            {
                PlayStarSoundEfx();
            }

            // The shield sprite is hidden while the player is on a log path.
            sprd.enabled = !Player.IsOnLogPath;

            // Climbing centres the shield in x. Any other state restores the per-character offset
            // only while x is still 0, so the restore runs once after a climb.
            if (Player.MoveState == PlayerMoveState.climb)
            {
                if (transform.localPosition.x != 0)
                {
                    transform.localPosition = new Vector3(0, transform.localPosition.y, transform.localPosition.z);
                }
            }
            else if (Player.MoveState != PlayerMoveState.climb)
            {
                //원래 스타쉴드 커브값.
                if (transform.localPosition.x == 0)
                {
                    SetStarShieldPos();
                }
            }
        }

        // The warning trigger fires once per catch; CatchStar clears shieldOffSoon for the next
        // one.
        if (!shieldOffSoon && shieldTimer <= shieldAboutToOff)
        {
            shieldOffSoon = true;
            anim.SetTrigger("ShieldOffSoon");
        }


        if (shieldTimer <= 0 && shieldOn)
        {
            OffShield();
        }

        if (anim.isActiveAndEnabled)
        {
            // The animator reads ShieldOn; ShieldAnimOff hides the object once that is false.
            anim.SetBool("ShieldOn", shieldOn);
        }
    }

    void ShieldAnimOff()
    {
        if(!shieldOn)
        {
            gameObject.SetActive(false);
        }
    }

    void OffShield()
    {
        shieldOn = false;
        // Clearing IsSuper also switches off the separate shield collider, which follows that
        // flag.
        Player.IsSuper = false;

        enemyHitCount = 0;
        collisionColliderId = 0;
    }

    public void CatchStar()
    {
        if(!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        SetStarShieldPos();
        // Alpha is set back to 1 while the sprite keeps its colour.
        sprd.color = new Color(sprd.color.r, sprd.color.g, sprd.color.b, 1);

        shieldTimer = shieldTime;
        shieldOffSoon = false;

        anim.SetTrigger("CatchStar");
        Player.IsSuper = true;
        // The star sound waits starSoundEfxDelay before its first play.
        starSoundEfxDelayTimer = starSoundEfxDelay;

        // The first catch spawns the collider copy as the first sibling in its hierarchy; it
        // follows IsSuper on its own, so later catches keep it.
        if (shieldCollider)
            return;
        GameObject go = Instantiate(Prefabs.starShieldCollider, transform.position, Quaternion.identity);
        go.name = Prefabs.starShieldCollider.name;

        go.transform.SetAsFirstSibling();
        shieldCollider = go;
    }

    void PlayStarSoundEfx()
    {
        if(!efx.isPlaying)
        {
            // Volume is restored first because a previous fade may have left it at zero, and
            // clearing fadingOut allows the next fade-out.
            ChangeEfxVolumn();
            efx.loop = false;
            efx.Play();
            fadingOut = false;
        }
    }

    public void SetStarShieldPos()
    {
        if(Player.IsMini)
        {
            transform.localScale = new Vector3(0.75f, 0.75f, transform.localScale.z);
            // The mini character gets a 0.75 scale shield at y RedyHeightDiffHalf; the other
            // character uses full scale at (-0.2, -0.2).
            transform.localPosition = new Vector3(-0.1f, GameMngr.RedyHeightDiffHalf, transform.localPosition.z);
        }
        else
        {
            transform.localScale = new Vector3(1, 1, transform.localScale.z);
            transform.localPosition = new Vector3(-0.2f, -0.2f, transform.localPosition.z);
        }
    }

    void StarShieldOn()
    {
        shieldOn = true;

        // Turning the shield on also lifts StageMngr.Freezing.
        StageMngr.Freezing = false;
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (!Player.IsSuper)
        {
            return;
        }
        string tag = collider.tag.ToLower();
        if (tag == "enemy")
        {
            // Only the last enemy entered is remembered, so staying inside one enemy hits it once.
            // OnTriggerExit2D clears the id so it can be hit again on re-entry.
            int id = collider.transform.GetInstanceID();
            if (collisionColliderId.Equals(id))
            {
                return;
            }
            collisionColliderId = id;

            if (collider.gameObject.HasComponent<EnemyContoller>())
            {
                EnemyContoller enemy = collider.GetComponent<EnemyContoller>();
                // Enemies about to be thrown or already dead are skipped.
                if (!enemy.RightBeforethrown &&
                    enemy.State != EnemyState.dead)
                {
                    enemy.KillNomalX = Player.transform.position.x - enemy.transform.position.x > 0 ? -1 : 1;
                    // Collisions between the hit enemy and the player are switched off, so the
                    // player passes through it.
                    enemy.gameObject.IgnoreCollisions2DWithChildren(Player.gameObject, true);
                    enemy.TakeDamage("player", Player.DamagePoint);

                    PlayEnemyHitSound();
                }
            }
            else if (collider.gameObject.HasComponent<EnemyBulletController>())
            {
                Destroy(collider.gameObject);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.tag.ToLower() == "enemy")
        {
            int id = collider.transform.GetInstanceID();
            if (id.Equals(collisionColliderId))
            {
                collisionColliderId = 0;
            }
        }
    }

    void PlayEnemyHitSound()
    {
        // enemyHitCount resets only in OffShield, so it counts across the whole power-up,
        // including repeat catches before it ends.
        enemyHitCount++;

        AudioClip sound = Sounds.walnut_enemy_c;

        switch (enemyHitCount)
        {
            case 1:
                {
                    sound = Sounds.walnut_enemy_c;
                    break;
                }
            case 2:
                {
                    sound = Sounds.walnut_enemy_d;
                    break;
                }
            case 3:
                {
                    sound = Sounds.walnut_enemy_e;
                    break;
                }
            case 4:
                {
                    sound = Sounds.walnut_enemy_f;
                    break;
                }
            case 5:
                {
                    sound = Sounds.walnut_enemy_g;
                    break;
                }
            case 6:
                {
                    sound = Sounds.walnut_enemy_a;
                    break;
                }
            case 7:
                {
                    sound = Sounds.walnut_enemy_b;
                    break;
                }
        }
        // Hits one to seven each play their own clip. From the eighth hit on, the default
        // walnut_enemy_c plays and every hit also calls GoLife1up.
        SoundMngr.PlaySingle(sound);

        if (enemyHitCount > 7)
        {
            Player.GoLife1up();
        }
    }

    public void ChangeEfxVolumn()
    {
        efx.volume = GameMngr.EfxVolumn;
    }

    private IEnumerator FadeSound(FadeInOut fadeInOut)
    {
        // A fade-in runs until the volume reaches the effects volume, and a fade-out until it
        // reaches 0.
        while ((fadeInOut == FadeInOut.fadeIn && efx.volume < GameMngr.EfxVolumn) ||
                (fadeInOut == FadeInOut.fadeOut && efx.volume > 0))
        {
            // Unscaled time keeps fading while timeScale is 0, at muteSpeed per second, up to the
            // effects volume.
            efx.volume = Mathf.Min(efx.volume + Time.unscaledDeltaTime * muteSpeed * (fadeInOut == FadeInOut.fadeOut ? -1 : 1), GameMngr.EfxVolumn);
            if (efx.volume < 0.001f)
            {
                // A paused game pauses the faded clip instead of stopping it, so it can resume.
                if (!pauseEfx)
                    efx.Stop();
                else
                    efx.Pause();
                efx.loop = false;
            }
            yield return null;
        }
    }
}
