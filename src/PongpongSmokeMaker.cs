/*
 * Spawns puffs of the smoke prefab at this transform while the chosen player condition holds (wall
 * sliding or stage ending). The position is picked per character in Start and again on each
 * AfterSetCharacter event. Update evaluates the condition each frame, and MakeSmoke runs a start
 * delay, then a repeating interval, filtering each tick by movement, count and ground. When the
 * condition drops, the count and the delay reset, so the next stretch starts fresh.
 */
using UnityEngine;

public class PongpongSmokeMaker : MonoBehaviourExtend
{
    public enum SmokeType
    {
        sliding_wall,
        stage_ending,
    }


    public SmokeType smokeType = SmokeType.sliding_wall;
    public Vector3 smokeLocalPos_mini;
    public Vector3 smokeLocalPos_girl;
    public Vector2 smokeScale = Vector2.one;
    public float smokeDelay = 0.0f;
    public float smokeInterval;
    public int smokeCount = 0;
    public bool onlyOnGround = false;
    public bool onlyPlayerMovingX = false;

    /// <summary>
    /// Counts down from smokeDelay; smoke begins once it is below 0.1, so a delay of 0.5 waits
    /// about 0.4 s.
    /// </summary>
    public float smokeDelayTimer;
    /// <summary>
    /// Zero means a puff may be made this frame; otherwise it counts down the interval.
    /// </summary>
    float pongpongTimer = 0;

    float playerPreX = 0;
    int madeSmokeCount = 0;

    bool canMakeSmoke = false;
    // Use this for initialization
    void Start()
    {
        Player.AfterSetCharacter += SetSmokePosition;
        SetSmokePosition();
    }

    void SetSmokePosition()
    {
        transform.localPosition = Player.IsMini ? smokeLocalPos_mini : smokeLocalPos_girl;
    }

    private void OnDestroy()
    {
        Player.AfterSetCharacter -= SetSmokePosition;
    }

    // Update is called once per frame
    void Update()
    {
        canMakeSmoke = false;
        switch (smokeType)
        {
            case SmokeType.sliding_wall:
                {
                    canMakeSmoke = Player.SlidingWall;
                    break;
                }
            case SmokeType.stage_ending:
                {
                    canMakeSmoke = Player.EnterStageEnding;
                    break;
                }
        }

        if (canMakeSmoke)
            MakeSmoke();
        else
        {
            // pongpongTimer is not reset here, so a running interval carries into the next
            // stretch.
            madeSmokeCount = 0;
            smokeDelayTimer = smokeDelay;
        }


    }

    private void MakeSmoke()
    {
        if (smokeDelayTimer > 0)
        {
            smokeDelayTimer -= Time.deltaTime;
        }
        if (smokeDelayTimer < 0.1f)
        {
            if (pongpongTimer == 0)
            {
                pongpongTimer = smokeInterval;

                // With onlyPlayerMovingX, a tick makes smoke only on the first tick (playerPreX 0)
                // or when the player moved over 0.5 units in x since the last tick.
                if (!onlyPlayerMovingX || 
                    (onlyPlayerMovingX && (playerPreX == 0 || Mathf.Abs(playerPreX - Player.Position.x) > 0.5f)))
                {
                    // smokeCount 0 means no limit; a value of 3 allows three puffs per stretch.
                    if (smokeCount == 0 || (madeSmokeCount < smokeCount))
                    {
                        if (!onlyOnGround || (onlyOnGround && Player.Grounded))
                        {
                            GameObject pongpong = InstantiateWithParent(
                                Prefabs.pongpong_smoke,
                                transform.position,
                                "RedySmoke",
                                Prefabs.pongpong_smoke.name);

                            // A zero smokeScale keeps the prefab's scale; otherwise x and y are
                            // multiplied.
                            if (smokeScale != Vector2.zero)
                            {
                                pongpong.transform.localScale = new Vector3(
                                    pongpong.transform.localScale.x * smokeScale.x,
                                    pongpong.transform.localScale.y * smokeScale.y,
                                    pongpong.transform.localScale.z);
                            }

                            madeSmokeCount += 1;
                        }
                    }
                }

                // The x is recorded on every tick, even one that made no smoke.
                playerPreX = Player.Position.x;
            }
            else if (pongpongTimer > 0)
            {
                pongpongTimer -= Time.deltaTime;
                // Snapping to 0 below 0.1 ends the interval early: with an interval of 0.5, the
                // next puff comes about 0.4 s later plus one frame.
                if (pongpongTimer < 0.1f)
                {
                    pongpongTimer = 0;
                }
            }
        }
    }
}
