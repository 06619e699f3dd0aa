/*
 * Spins a coin by cycling Sprites.coinIdle frames and handles pickup by the player or by an enemy
 * in the thrown state. Pickup stops the spin, calls Player.GoGetCoin and plays a sound. Ground
 * coins fade at once, while a coin sent by MovePosition glides there and fades on arrival. Fading
 * lowers alpha by alphaSpeed per second and destroys the coin below zero, and all of it pauses
 * while StageMngr.FreezingOthers is set.
 */
using UnityEngine;

public class CoinController : MonoBehaviourExtend {
    public float rotateAnimInterval = 0.15f;
    public CoinType coinType;
    /// <summary>
    /// Vector3.zero means "no destination", so a coin cannot be sent to the world origin.
    /// </summary>
    Vector3 targetPos = Vector3.zero;
    float coinAlpha = 1f;
    public float alphaSpeed;
    bool pickuped;
    bool isRotateAnim;
    int rotateSpriteLength;
    int rotateSpriteIdx;
    float rotateAnimTimer;
    bool isVanish;
    SpriteRenderer sprd;

    void Start() {
        sprd = GetComponent<SpriteRenderer>();

        isRotateAnim = true;
        rotateSpriteLength = Sprites.coinIdle.Length;
        rotateSpriteIdx = 0;
        sprd.sprite = Sprites.coinIdle[rotateSpriteIdx];
        rotateAnimTimer = rotateAnimInterval;
    }

    void Update() {
        if (StageMngr.FreezingOthers) {
            return;
        }
        if (isRotateAnim) {
            if (rotateAnimTimer > -0.01f) {
                rotateAnimTimer -= Time.deltaTime;
            }

            if (rotateAnimTimer < 0f) {
                rotateSpriteIdx++;
                // Wraps to the first frame after the last one.
                if (rotateSpriteIdx > rotateSpriteLength - 1) {
                    rotateSpriteIdx = 0;
                }
                sprd.sprite = Sprites.coinIdle[rotateSpriteIdx];
                rotateAnimTimer = rotateAnimInterval;
            }
        }
        if (targetPos != Vector3.zero) {
            // Moves 10 × deltaTime of the gap each frame and starts fading once within about 0.14
            // units of the target.
            transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * 10f);

            if ((transform.position - targetPos).sqrMagnitude < 0.02f) {
                GoVanish();
            }
        }
        if (isVanish) {
            // With alphaSpeed 2 a fully opaque coin fades out in about half a second.
            coinAlpha -= Time.deltaTime * alphaSpeed;
            sprd.color = new Color(sprd.color.r, sprd.color.g, sprd.color.b, coinAlpha);
            if (coinAlpha < 0) {
                DestroyCoin();
            }
        }
    }
    void GoVanish() {
        isVanish = true;
    }

    void DestroyCoin() {
        isVanish = false;
        Destroy(gameObject);
    }

    public void MovePosition(Vector3 pos) {
        targetPos = pos;
    }

    public void PickupCoin() {
        pickuped = true;
        isRotateAnim = false;
        // In-block coins do not fade here; only arriving at a MovePosition target starts their
        // fade.
        if (coinType == CoinType.inBlock) {
            sprd.sprite = Sprites.coinIdle[0];
        }
        // 取得演出してコインを消す
        Player.GoGetCoin();
        if (coinType == CoinType.onGround) {
            GoVanish();
        }
        SoundMngr.PlaySingle(Sounds.item_coin, 1.0f);
    }

    void OnTriggerEnter2D(Collider2D collider) {
        if (StageMngr.FreezingOthers) {
            return;
        }
        string otherTag = collider.gameObject.tag.ToLower();
        if (otherTag == "player" || otherTag == "enemy") {
            bool gotThrownFromEnemy = false;
            if (otherTag == "enemy" && collider.transform.HasComponent<EnemyContoller>() && collider.GetComponent<EnemyContoller>().State == EnemyState.thrown) {
                gotThrownFromEnemy = true;
            }
            // pickuped stops a second pickup when several colliders touch the coin.
            if (!pickuped) {
                if (otherTag == "player" || gotThrownFromEnemy) {
                    PickupCoin();
                }
            }
        }
    }

    public enum CoinType {
        inBlock,
        onGround
    }

}
