/*
 * Scores the player's finish when the player's head, or an object the player is grabbing, strikes
 * this stone from below. The collision handler works out the score from collected cotton candy,
 * the horizontal hit speed and how close the head lands to the stone's centre, then locks the
 * player and starts OpenEndingScore. That coroutine spins random digits, shows the score, records
 * it and calls ClearStage, then waits on timers counted down in Update. When the clear sound has
 * run out, Update calls StageEnd, and once the score is shown it also walks a grounded player
 * right.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class StageEndingStone : MonoBehaviourExtend
{
    public StageTheme stoneTheme;
    public Transform scoreCenter;
    public Transform scoreLeft;
    public Transform scoreRight;

    private float scoreCalcTimer;
    public float scoreCalcTime = 5f;
    public float scoreEfxEndDelay;
    public float clearEfxPlayDelay;
    private float clearEfxDelayTimer;
    private float clearEfxLength;
    private float clearEfxTimer;
    public float stageEndDelay;
    public float oneDigitLocalPosX = -0.85f;
    public float speedAfterTouchStone = 5f;

    private int endingScore;
    private float scoreSoundLength;
    private float scoreSoundTimer;
    private bool stoneScored;

    /// <summary>
    /// The off-centre area is cut into this many steps, each worth an equal share of the stone
    /// points.
    /// </summary>
    private int stoneScoreRangeCount = 39;
    private float stoneScoreLength;

    private BoxCollider2D bc2d;
    private SpriteRenderer sprd;
    private SpriteRenderer sprdScoreL;
    private SpriteRenderer sprdScoreC;
    private SpriteRenderer sprdScoreR;
    
    private void Start()
    {
        bc2d = GetComponent<BoxCollider2D>();
        sprd = GetComponent<SpriteRenderer>();
        sprdScoreL = scoreLeft.GetComponent<SpriteRenderer>();
        sprdScoreC = scoreCenter.GetComponent<SpriteRenderer>();
        sprdScoreR = scoreRight.GetComponent<SpriteRenderer>();
        sprdScoreL.sprite = null;
        sprdScoreC.sprite = null;
        sprdScoreR.sprite = null;

        // Step width is the stone's half width plus the 0.28 centre shift used in scoring, less
        // one and a half head half-widths, split into stoneScoreRangeCount parts.
        this.stoneScoreLength = (bc2d.bounds.extents.x + 0.28f - Player.HeadCollider.bounds.extents.x * 1.5f) / this.stoneScoreRangeCount;

        switch (this.stoneTheme)
        {
            case StageTheme.mountain:
                sprd.sprite = Sprites.endingStone_mountain;
                break;
            case StageTheme.halloween:
                sprd.sprite = Sprites.endingStone_halloween;
                break;
            case StageTheme.sky:
                sprd.sprite = Sprites.endingStone_sky;
                break;
            case StageTheme.underground:
                sprd.sprite = Sprites.endingStone_underground;
                break;
        }

        clearEfxLength = Sounds.ending_clear.length;
    }

    private void Update()
    {
        if (stoneScored && Player.Grounded)
        {
            if (!Player.FacingRight)
                Player.Flip(Vector2.right);
            Player.Velocity = Vector2.right * speedAfterTouchStone;
        }


        if (scoreCalcTimer > 0f)
        {
            scoreCalcTimer -= Time.deltaTime;
        }

        if (scoreSoundTimer > 0f)
        {
            scoreSoundTimer -= Time.deltaTime;
        }

        if (clearEfxDelayTimer > 0f)
        {
            clearEfxDelayTimer -= Time.deltaTime;
        }

        if (clearEfxTimer > 0f)
        {
            clearEfxTimer -= Time.deltaTime;
            // The timer is set to -1 after StageEnd so this branch runs once.
            if (clearEfxTimer < 0.01f)
            {
                this.StageMngr.StageEnd();
                clearEfxTimer = -1f;
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (!Player.TouchEndingStone) {
            if (collision.collider.Equals(Player.HeadCollider) || Player.Grabbing && collision.collider.gameObject.Equals(Player.GrabObject))
            {
                ContactPoint2D[] contacts = new ContactPoint2D[1];
                if (collision.GetContacts(contacts) > 0)
                {
                    ContactPoint2D contact = contacts[0];
                    // Only a contact at or below the stone's bottom edge counts; a hit on the side
                    // or top is ignored.
                    if(contact.point.y > this.bc2d.bounds.min.y)
                    {
                        return;
                    }

                    if(SoundMngr.IsBgmPlaying)
                    {
                        SoundMngr.FadeOutBgm();
                    }

                    int cottonCandy = 0;
                    for (int i = 0; i < Player.Cottoncandy.Length; i++)
                    {
                        if (Player.Cottoncandy[i])
                            cottonCandy++;
                    }

                    float playerHeadCenter = Player.HeadCollider.bounds.center.x; // プレイヤーヘッドセンター
                    float stoneCenter = this.bc2d.bounds.center.x + 0.28f;        // ストーンセンター
                    float headExtentX = Player.HeadCollider.bounds.extents.x;     // プレイヤーヘッドエクステントX
                    bool inPrefect = Mathf.Abs(stoneCenter - playerHeadCenter) <= headExtentX;
                    float offSetSignX = stoneCenter < playerHeadCenter ? 1f : -1f;
                    // Distance is measured from the nearer edge of the perfect zone. For example,
                    // stone centre 10, head centre 10.5 and head half width 0.2 give 0.3, which
                    // with a step width of 0.05 is range 6, clamped to 1..39.
                    float playerToStoneCenter = Mathf.Abs(stoneCenter + headExtentX * offSetSignX - playerHeadCenter);
                    int stoneRange = inPrefect ? 0 : Mathf.Clamp(Mathf.FloorToInt(playerToStoneCenter / this.stoneScoreLength), 1, this.stoneScoreRangeCount);


                    // Integer division splits the cotton candy points evenly per slot; for
                    // example, 30 points over 3 slots with 2 collected gives 20.
                    int cottonPoint = cottonCandy * (StageMngr.cottencandyPoint / Player.Cottoncandy.Length);
                    float abVelX = Mathf.Abs(collision.relativeVelocity.x);
                    // Speed points grow linearly with the relative x speed, reach full at
                    // speedExcellentX or faster, and are floored to an integer.
                    int speedPoint = Mathf.FloorToInt(Mathf.Clamp01(abVelX / StageMngr.speedExcellentX) * StageMngr.speedPoint);
                    // Each range step removes stoneTouchPoint / 39 in integer division; for
                    // example, 40 points at range 6 leave 34.
                    int stonePoint = inPrefect ? StageMngr.stoneTouchPoint : StageMngr.stoneTouchPoint - stoneRange * (StageMngr.stoneTouchPoint / this.stoneScoreRangeCount);
                    endingScore = cottonPoint + speedPoint + stonePoint;


                    if (Player.Grabbing)
                        Player.GoShoot(MonoBehaviourExtend.ShootOption.shoot);
                    Player.TouchEndingStone = true;
                    Player.StopHorizontalMove();
                    Player.LockControllPad = true;
                    SoundMngr.FadeOutBgm();
                    StageMngr.StageCamera.ChangeFollowAnchor(transform, false, 1f, 1f);
                    StartCoroutine(OpenEndingScore());
                }
            }
        }
    }

    IEnumerator OpenEndingScore()
    {
        scoreSoundLength = Sounds.ending_score.length;
        scoreSoundTimer = scoreSoundLength + scoreEfxEndDelay;
        SoundMngr.PlaySingle(Sounds.ending_score, 1f);
        scoreCalcTimer = scoreCalcTime;
        // scoreCalcTimer is counted down in Update, so the digits change every frame until it runs
        // out; the left digit is 1 to 9 and the right 0 to 9.
        while (scoreCalcTimer > 0f)
        {
            int randomL = Random.Range(1, 10);
            int randomR = Random.Range(0, 10);
            sprdScoreL.sprite = Sprites["endingScore_left_" + randomL] as Sprite;
            sprdScoreR.sprite = Sprites["endingScore_right_" + randomR] as Sprite;
            yield return null;
        }
        sprdScoreL.sprite = null;
        sprdScoreR.sprite = null;
        if (endingScore == 100)
            sprdScoreC.sprite = Sprites.endingScore_100;
        else
        {
            // Integer division yields the tens digit, so 73 gives 7 and 3. A score under 10 moves
            // the right sprite to oneDigitLocalPosX and leaves the left empty.
            int tensDigit = Mathf.CeilToInt((float)(endingScore / 10));
            int onesDigit = endingScore % 10;
            if (tensDigit == 0)
            {
                scoreRight.localPosition = new Vector3(oneDigitLocalPosX,
                                                       scoreRight.localPosition.y,
                                                       scoreRight.localPosition.z);
                sprdScoreR.sprite = Sprites["endingScore_right_" + onesDigit] as Sprite;
            }
            else
            {
                sprdScoreL.sprite = Sprites["endingScore_left_" + tensDigit] as Sprite;
                sprdScoreR.sprite = Sprites["endingScore_right_" + onesDigit] as Sprite;
            }
        }
        
        // An extra life is given only for a full score on a stage whose stored maximum is below
        // full.
        if (endingScore == GameMngr.stageFullScore && StageMngr.MaxScore < GameMngr.stageFullScore)
            Player.GoLife1up();
        Player.Score = endingScore;
        StageMngr.liftScore = endingScore > StageMngr.MaxScore;
        StageMngr.ClearStage();

        // Waits for the score sound plus scoreEfxEndDelay, then clearEfxPlayDelay, before the
        // player walks on and the clear sound plays. StageEnd follows in Update after the sound's
        // length plus stageEndDelay.
        yield return new WaitWhile(() => scoreSoundTimer > 0f);
        clearEfxDelayTimer = clearEfxPlayDelay;
        yield return new WaitWhile(() => clearEfxDelayTimer > 0f);
        stoneScored = true;
        SoundMngr.PlaySingle(Sounds.ending_clear, 1f);
        clearEfxTimer = clearEfxLength + stageEndDelay;
    }

}
