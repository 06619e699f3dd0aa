using UnityEngine;
using UnityEngine.U2D;
using System.Collections;

/// <summary>
/// Block hit by the player, a carried enemy or a thrown enemy. Each counted hit spends one bump,
/// and what a bump does depends on blockType.
/// </summary>
public class BlockController : MonoBehaviourExtend {
    /// <summary>
    /// Block Variables
    /// blockType: 블럭 타입
    /// bumpableCnt: 블럭 충돌횟수
    /// breakBlock: 충돌 후 블럭이 파괴되어야할 때 사용되는 게임오브젝트
    /// breakSprite: 충돌 후 모두 소진되었을 때 사용되는 이미지
    /// bumpsLeft: 충돌 전과 후를 구분하기 위해 사용되는 필드
    /// bumpBounce: 충돌시 바운스 효과 설정
    /// hitNomalImpulse: 충돌에 필요한 최소 충격량
    /// rayLenght: 충돌에 사용될 레이 길이
    /// bounceUp: 올라가는 중인가
    /// bounceHeight: 바운스 높이
    /// bounceSpeed: 바운스 스피드
    /// </summary>
    public BlockController.BlockType blockType;
    public int bumpableCnt = 1;
    public int bumpableCntMiniMultiplier = 1;
    public GameObject breakBlock;
    public Sprite breakSprite;
    private int bumpableCntMini;
    private int bumpedCnt;
    private bool bumpable;
    private int bumpsLeft;
    public bool bumpBounce = true;
    public float hitNomalImpulse = 0;
    private float rayLenght = 0.2f;
    private bool bounceUp = true;
    private bool onBounce = false;
    private float bounceHeight = 0.35f;
    public float bounceSpeed = 10f;
    private float bounceExcelTime = 0f; //가속될 수록 튀어오르는 힘의 가속도가 증가
    private Vector3 localPosOri;
    private Vector3 bounceTargetLocalPos;
    private bool started;

    /// <summary>
    /// Pickup block settings
    /// pickupType: 픽업될 아이템 타입
    /// pickupPos: 픽업되어 생성될 위치주변 게임오브젝트
    /// </summary>
    [Header("pickup settings")]
    public PickupType pickupType;
    public Transform pickupPos;
    public Transform smokePos;
    public bool itemDependsOnPlayer = false;

    /// <summary>
    /// Ladder settings
    /// theme: 테마에 따른 그래픽 달라짐
    /// ladderEndPos: 사다리가 올라가 위치하게 될 곳
    /// ladderCount: 사다리 갯수
    /// </summary>
    [Header("Ladder settings")]
    public StageTheme ladderTheme;
    public Transform ladderEndPos;
    [HideInInspector] public int ladderCount;

    /// <summary>
    /// Private variables
    /// sprd: 스프라이트 렌더러
    /// anim_smoke: 파괴될 때 연기 애니메이션
    /// coins: 블럭 내 코인 오브젝트 배열
    /// ladders: 블럭 내 사다리 오브젝트 배열
    /// ladderGrowEnd: 블럭 통과가능후 사다리 전부 올라왔는지 여부 (사다리 완전히 올라온 후에만 사용하므로 편의상 미리 사용)
    /// </summary>
    private SpriteRenderer sprd;
    private Collider2D edgCol;
    private Animator anim_smoke;
    private Transform[] coins;
    private LadderBrick[] ladders;
    private bool ladderGrowEnd;
    private GameObject itemPrefab;

    void Start() {
        sprd = GetComponent<SpriteRenderer>();
        edgCol = GetComponent<EdgeCollider2D>();

        /// 파괴될 때 연기효과 설정
        if (smokePos) {
            anim_smoke = smokePos.GetComponent<Animator>();
            anim_smoke.SetAnimFreezing(false);
        }

        /// 미니몸 충돌횟수 초기화
        if (pickupType == PickupType.coin) {
            bumpableCntMini = bumpableCnt;
        } else {
            bumpableCntMini = bumpableCnt * bumpableCntMiniMultiplier;
        }

        bumpable = BumpableCntPlayer > 0;

        localPosOri = this.transform.localPosition;
        bounceTargetLocalPos = new Vector3(transform.localPosition.x, transform.localPosition.y + bounceHeight, transform.localPosition.z);

        /// 할당된 픽업 타입에 따라 프리팹 지정
        switch (pickupType) {
            case PickupType.acorn: itemPrefab = Prefabs.item_acorn;
                break;
            case PickupType.carrot: itemPrefab = Prefabs.item_carrot;
                break;
            case PickupType.mouse: itemPrefab = Prefabs.item_mouse;
                break;
            case PickupType.potion: itemPrefab = Prefabs.item_potion;
                break;
            case PickupType.coin: itemPrefab = Prefabs.item_coin;
                break;
            case PickupType.star: itemPrefab = Prefabs.item_star;
                break;
            case PickupType.ladder: 
                switch (ladderTheme) {
                    case StageTheme.mountain: itemPrefab = Prefabs.ladder_vine;
                        break;
                    case StageTheme.halloween: itemPrefab = Prefabs.ladder_vine_hw;
                        break;
                    case StageTheme.underground: itemPrefab = Prefabs.ladder_vine_under;
                        break;
                }
                /// 사다리가 차지하는 크기 계산
                ladderCount = ladderEndPos ? Mathf.CeilToInt((ladderEndPos.position.y - transform.position.y) / ladderBrickHeight) : 0;
                break;
        }

        /// 블럭에 코인 타입인경우 충돌횟수만큼 코인을 미리 생성해두고 블럭과 함께 이동
        if (blockType == BlockType.blockCoin) {
            // One coin per bump is made up front and parented to the block, so it rides along with
            // the bounce.
            coins = new Transform[bumpableCnt];
            for (var i = 0; i < bumpableCnt; i++) {
                coins[i] = InstantiateWithParent(itemPrefab, transform.position, transform, itemPrefab.name).transform;
            }
        }

        started = true;
    }

    void Update() {
        // Runs before the freeze check so the smoke animation pauses and resumes with the stage.
        anim_smoke.SetAnimFreezing(StageMngr.FreezingOthers);

        /// 스테이지 정지 상태이면 정지
        if (StageMngr.FreezingOthers) {
            return;
        }

        /// 바운스 상태
        if (onBounce) {
            // The step grows by 0.8 every frame, so the bounce speeds up the longer it runs.
            bounceExcelTime += 0.8f; //바운스시 고정속도로 가속
            if (bounceUp) { //바운스 업
                float newY = Mathf.Lerp(transform.localPosition.y, bounceTargetLocalPos.y, (bounceSpeed + bounceExcelTime) * Time.deltaTime);
                transform.localPosition = new Vector3(transform.localPosition.x, newY, transform.localPosition.z);
                // Going up ends once the block is within 0.02 of the target, then it goes down.
                bounceUp = (bounceTargetLocalPos.y - transform.localPosition.y) > 0.02f;
            } else {    //바운스 다운
                float newY = Mathf.SmoothStep(transform.localPosition.y, localPosOri.y, (bounceSpeed + bounceExcelTime) * Time.deltaTime);
                transform.localPosition = new Vector3(transform.localPosition.x, newY, transform.localPosition.z);
                // Snapping to the start position at the end keeps SmoothStep from leaving a small
                // gap behind.
                if (transform.localPosition.y - localPosOri.y < 0.02f) {
                    transform.localPosition = localPosOri;
                    onBounce = false;
                }
            }
        }

        /// 할당된 픽업 타입이 사다리일 때, 완전히 땅에 도달한 사다리가 1개 이상인 경우만 확인하도록
        if (pickupType == PickupType.ladder && ladders != null && Player.IsCurClimbBlock(this) && ladders.Length > 0) {
            var laddersPlayerOn = 0;
            for (var i = 0; i < ladders.Length; i++) {
                if (ladders[i] && ladders[i].PlayerOn) {
                    laddersPlayerOn++;
                }
            }
            /// 사다리의 경우 완전히 도달한 사다리가 On이 1개 이상이어야함
            if (laddersPlayerOn < 1) {
                Player.CanClimb = false;
                Player.CurClimbBlock = null;
            }
        }
    }

    private void GoBouceUp() {
        onBounce = true;
        bounceUp = true;
        bounceExcelTime = 0f;
    }

    void OnCollisionEnter2D(Collision2D collision) {
        if (StageMngr.FreezingOthers) {
            return;
        }
        ContactPoint2D[] contacts = new ContactPoint2D[1];
        /// 벽을 뚫고 지나가는 경우 방지
        if (collision.GetContacts(contacts) > 0) {
            var otherTag = collision.collider.tag.ToLower();

            var contact = contacts[0];

            // The player uses the size-dependent count. Everything else uses the base count.
            bumpable = otherTag == "player" ? BumpableCntPlayer > 0 : bumpableCnt > 0;

            if (bumpable) {

                /// 블럭 타입별 TouchBlock 메소드 호출 조건
                /// 플레이어 충돌, 플레이어 노멀 벡터 위로, 절대차 충돌, 
                bool condPlayer = otherTag == "player" && Vector3.Dot(contact.normal, Vector2.up) > 0
                    && contact.normalImpulse >= hitNomalImpulse;

                bool condThrownEnemy = false;
                bool condCarryEnemy = Player.Grabbing && collision.collider.gameObject.Equals(Player.GrabObject) && Vector3.Dot(contact.normal, Vector2.up) > 0
                    && contact.normalImpulse >= hitNomalImpulse;

                /// 충돌대상 = 적 이며 상하좌우 노멀벡터가 없고, 속도가 1이상 일 때 + 노멀임팩트
                if (otherTag == "enemy" && collision.collider.transform.HasComponent<EnemyContoller>()) {
                    var enemy = collision.collider.GetComponent<EnemyContoller>();
                    // A thrown enemy counts only when it hits nearly straight on and rises faster
                    // than 1.
                    if (enemy.State == EnemyState.thrown && Mathf.Abs(contact.normal.x) < 0.1f 
                        && (contact.relativeVelocity.y) > 1f) {
                        condThrownEnemy = contact.normalImpulse >= hitNomalImpulse;
                    }
                    if (enemy.State == EnemyState.thrown) {
                        // A side hit sends the thrown enemy back along its facing direction at
                        // thrown speed.
                        if (Mathf.Abs(contact.normal.x) > 0) { //블록 사이드 충돌 시 자기 쪽으로 튕겨나오도록
                            enemy.SetVelocityX = enemy.thrownSpeed.x * enemy.FacingDir;
                        }
                    }
                }

                if (condPlayer || condThrownEnemy || condCarryEnemy) {
                    /// otherTag를 통해 hitpoint를 판정
                    TouchBlock(otherTag, condCarryEnemy);
                }
            }
        }
    }

    private void KillHitEnemy(Collider2D hit) {
        if (hit.transform.HasComponent<EnemyContoller>()) {
            var hitController = hit.GetComponent<EnemyContoller>();
            // Static enemies that cannot absorb are left alone, and thrown enemies are skipped
            // too.
            if (hitController.IsStaticBody && !hitController.IsCanAbsorbEnemy) {
                return;
            }
            if(hitController.State == EnemyState.thrown) {
                return;
            }
            
            hitController.deadTorque = 0.5f;
            hitController.TakeDamage(transform.tag.ToLower(), hitController.enemyPower);
        }
    }

    public void TouchBlock(string colliderTag, bool grabEnemy = false, bool playSoundEfx = true) {
        // Bumps left this hit, counted from the total for the hitter. A player or a grabbed enemy
        // uses the size-dependent total. Example: bumpableCnt 3 with 1 already bumped leaves 2.
        bumpsLeft = (colliderTag == "player" ? BumpableCntPlayer : (grabEnemy ? BumpableCntPlayer : bumpableCnt)) - bumpedCnt;

        /// 파괴 가능한 방벽의 경우 적에 의해 트리거되도 1번만 발싸됨
        if(colliderTag == "enemy" && blockType == BlockType.blockBreakable) {
            bumpsLeft = 1;
        }

        if (bumpsLeft > 0) {
            if (anim_smoke) {
                anim_smoke.SetTrigger("Smoke");
            }

            /// 바운스 효과 켜져있을 시 발동
            if (bumpBounce) {
                GoBouceUp();
            }

            /// 하단 방벽의 경우 3방향 RayCast를 사용, 적이 3방향 중 하나라도 걸리면 Kill
            var rayLeftup = Physics2D.Raycast(LeftTop, Vector2.up, rayLenght + skinWidth, GameMngr.EnemyLayer);
            var rayCenterup = Physics2D.Raycast(CenterTop, Vector2.up, rayLenght + skinWidth, GameMngr.EnemyLayer);
            var rayRightup = Physics2D.Raycast(RightTop, Vector2.up, rayLenght + skinWidth, GameMngr.EnemyLayer);
            if (rayLeftup) {
                KillHitEnemy(rayLeftup.collider);
            }
            if (rayCenterup) {
                KillHitEnemy(rayCenterup.collider);
            }
            if (rayRightup) {
                KillHitEnemy(rayRightup.collider);
            }
        }

        /// 남은 충돌횟수가 1 이하일 시 (마지막 충돌 시)
        if (bumpsLeft <= 1) {
            /// 충돌 후 스프라이트가 지정된 경우 변경
            if (breakSprite) {
                sprd.sprite = breakSprite;
            }
        }

        /// 블럭 타입별 상호작용
        switch (blockType) {
            case BlockType.blockBreakable:
                /// 파괴되는 블록 타입일 시, 사운드 + 블록 생성 + 해당 블록 삭제
                if (bumpsLeft <= 1 && breakBlock != null) {
                    if (playSoundEfx) {
                        SoundMngr.PlaySingle(Sounds.stone_broken, 1.0f);
                    }
                    InstantiateWithParent(breakBlock, transform.position, breakBlock.name.GetPrefix(), breakBlock.name);
                    // Destroys the parent object, so the block must sit under a parent that holds
                    // only this block group.
                    Destroy(transform.parent.gameObject);
                } else {
                    if (playSoundEfx){
                        SoundMngr.PlaySingle(Sounds.stone_nonbroken, 1.0f);
                    }
                }
                break;
            case BlockType.blockPickup:
                if (bumpsLeft > 0) {
                    if (pickupPos != null) {
                        /// 픽업 아이템 타입이 별일 시, 사운드 + 아이템 생성
                        if (pickupType == PickupType.star) {
                            if (playSoundEfx)
                                SoundMngr.PlaySingle(Sounds.stone_star, 1.0f);
                        } else {
                            if (playSoundEfx)
                                SoundMngr.PlaySingle(Sounds.magic_hat, 1.0f);
                        }

                        /// 아이템이 미니몸 기준인 경우 체크
                        var prefab = itemPrefab;
                        if (itemDependsOnPlayer) {
                            if (Player.IsMini && pickupType != PickupType.potion) {
                                prefab = Prefabs.item_potion;
                            }
                        }

                        var item = InstantiateWithParent(prefab, pickupPos.position, prefab.name.GetPrefix(), prefab.name);
                        /// 별 제외 각 아이템은 생성되고 부딪힐 때까지는 주변 블럭들에 영향을 주지 않도록 함
                        if (item.HasComponent<PickupItemController>()) {
                            var itemController = item.GetComponent<PickupItemController>();
                            itemController.myBlock = gameObject;
                        }
                    }
                } else {
                    // An empty star block still gives feedback when hit. Other spent pickup blocks
                    // stay silent here.
                    if (bumpsLeft < 1) {
                        if (pickupType == PickupType.star) {
                            if (playSoundEfx)
                                SoundMngr.PlaySingle(Sounds.stone_nonbroken, 1.0f);
                        }
                    }
                }
                break;
            case BlockType.blockCoin:
                /// 코인 타입일 시, 블록 생성 위치에 있는 코인을 블록주변 pickPos로 이동시키고 픽업
                /// 코인 오브젝트는 블록과 함께 이동해야하므로 미리 부모 블록을 지정해주고 pickupPos의 경우 지역 좌표를 사용하도록 조정
                if (playSoundEfx)
                    SoundMngr.PlaySingle(Sounds.stone_nonbroken, 1.0f);

                if (bumpsLeft > 0 && pickupPos != null) {
                    // Coins are used from the top of the array down. With 3 bumps left, coins[2]
                    // goes first. The array index only stays in range while bumps left never go
                    // above bumpableCnt.
                    coins[bumpsLeft - 1].GetComponent<CoinController>().PickupCoin();
                    coins[bumpsLeft - 1].GetComponent<CoinController>().MovePosition(pickupPos.position);
                }
                break;
            case BlockType.blockLadder:
                /// 사다리 타입일 시, 사다리 생성
                if (playSoundEfx)
                    SoundMngr.PlaySingle(Sounds.stone_nonbroken, 1.0f);

                if (bumpsLeft > 0) {
                    StartCoroutine(GrowLadder());
                }
                break;
        }

        // Counted even when nothing was left, so bumpsLeft keeps falling below zero on later
        // hits.
        bumpedCnt++;
    }

    IEnumerator GrowLadder() {
        if (pickupPos != null) {
            Vector3 ladderPos = pickupPos.position;
            ladders = new LadderBrick[ladderCount];
            SoundMngr.PlaySingle(Sounds.vineladder, 1.0f);
            for (var i = 0; i < ladderCount; i++) {
                var ladder = InstantiateWithParent(itemPrefab, ladderPos, transform.parent, itemPrefab.name);
                var ladderBrick = ladder.GetComponent<LadderBrick>();
                var ladderBc = ladder.GetComponent<BoxCollider2D>();
                ladderBrick.MyBlock = this;
                // Each piece is placed one collider height above the last, so the pieces stack.
                ladderPos = new Vector3(ladderPos.x, ladderPos.y + ladderBc.size.y, ladderPos.z);
                ladders[i] = ladderBrick;
                // Pieces grow one at a time: the next waits until this one is done, then syncs
                // with the stage.
                yield return new WaitWhile(() => !ladderBrick.GrowEnded);
                yield return StageMngr._sync("block");
            }
            ladderGrowEnd = true;
        }
    }

    /// <summary>
    /// 편의를 위한 프로퍼티
    /// BumpableCntPlayer: 상태에따른 충돌횟수 판단
    /// LeftTop~RightTop: 블럭으로부터 적을 파괴하라고 할 때 판정되는 레이캐스트 시작점
    /// </summary>
    public int BumpableCntPlayer { get { return Player.IsMini ? bumpableCntMini : bumpableCnt; } }
    public Vector2 LeftTop { get { return new Vector2(edgCol.bounds.min.x, edgCol.bounds.max.y - skinWidth); } }
    public Vector2 CenterTop { get { return new Vector2(edgCol.bounds.center.x, edgCol.bounds.max.y - skinWidth); } }
    public Vector2 RightTop { get { return new Vector2(edgCol.bounds.max.x, edgCol.bounds.max.y - skinWidth); } }

    public bool CanEnemyBreak { get { return blockType == BlockType.blockBreakable; } }

    public bool Started { get { return started; } }

    public bool LadderGrowEnd { get { return ladderGrowEnd; } }

    public enum BlockType {
        blockPickup, blockCoin, blockBreakable, blockLadder
    }

    public enum PickupType {
        none, potion, carrot, acorn, mouse, coin, star, ladder
    }
}
