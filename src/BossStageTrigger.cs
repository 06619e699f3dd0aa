/*
 * Runs the entry into a boss arena. When the player's foot collider enters the trigger, it locks
 * input, switches to boss music, moves the camera to a fixed anchor and zooms, and walks the
 * player toward playerStartPos. Update keeps steering the player until they are within 0.1
 * horizontally. It then closes the shutter, unlocks control and sets PlayerEntered, which
 * BossStageExit polls. Enemies that enter the trigger and are not grabbed take damage.
 * RevertCameraAnchor later hands the camera back to the player.
 */
using System.Collections;
using UnityEngine;

public class BossStageTrigger : MonoBehaviourExtend {
    public EnemyBossController myBoss;
    public Transform playerStartPos;
    public Transform cameraAnchorPos;
    public Transform cameraAnchorPosEnd;
    public float camZoomSize;
    public int shutterBrickCount = 3;
    public StageTheme shutterTheme;

    [HideInInspector] public int spawnerCnt;

    GameObject shutterPrefab;
    
    /// <summary>
    /// playerEntering is true from trigger entry until the player reaches the start position.
    /// playerEntered then blocks the entry sequence from running again.
    /// </summary>
    bool playerEntering,
        playerEntered;
    public bool PlayerEntered { get { return playerEntered; } }

    void Start(){
        switch (shutterTheme) {
            case StageTheme.mountain: shutterPrefab = Prefabs.shutter_stone;
                break;
            case StageTheme.halloween: shutterPrefab = Prefabs.shutter_stone_hw;
                break;
            case StageTheme.sky: shutterPrefab = Prefabs.shutter_stone_under;
                break;
            default: shutterPrefab = Prefabs.shutter_stone;
                break;
        }
    }

    void Update() {
        ///플레이어가 트리거 내에 있을 시 트리거를 통과시킴. 트리거 위치에 플레이어를 위치시킴
        if (playerEntering && !playerEntered) {
            // Only the horizontal distance is checked, so the player can arrive while still
            // airborne.
            var diffX = Mathf.Abs(Player.Position.x - playerStartPos.position.x);
            if (diffX < 0.1f) {
                StartCoroutine(CloseShutter());
                // This loop runs inside a single Update call. Each pass subtracts Lerp(v, 0,
                // deltaTime), which leaves v·deltaTime. For example, 5 at a deltaTime of 0.016
                // becomes 0.08, so one pass usually ends the loop. Only positive x velocity enters
                // the loop.
                while (Player.Velocity.x > 0.1f) {
                    Player.Velocity -= new Vector2(Mathf.Lerp(Player.Velocity.x, 0f, Time.deltaTime), 0f);
                }
                Player.LockControllPad = false;
                playerEntering = false;
                playerEntered = true;
            }else {
                // The direction includes the vertical offset. A large height difference therefore
                // makes normalized.x smaller, and the player walks slower than walkMaxSpeed.
                Player.SetVelocityX = (playerStartPos.position - (Vector3)Player.Position).normalized.x * Player.walkMaxSpeed;
            }
        }
    }

    void OnTriggerEnter2D(Collider2D other) {

        ///최초 발동 시 발생하는 상호작용
        if (other.Equals(Player.FootCollider) && !playerEntered) {
            Player.LockControllPad = true;
            playerEntering = true;

            //grabbing enemy is changed immediatly
            if (Player.Grabbing) {
                // A carried enemy is thrown at once, so the player enters the arena empty-handed.
                Player.GoShoot(ShootOption.shoot);
            }

            SoundMngr.ChangeBgm(Sounds.bgm_boss);
            StageMngr.StageCamera.ChangeFollowAnchor(cameraAnchorPos, true, 1f, 1f);
            StageMngr.StageCamera.ZoomInOut(camZoomSize, false, 2f);
            /// 같은 방향으로 이동 중일 때 방향을 반대로 바꾸는 경우 이동방향이 더이상 트리거에서 멀어지게 되므로 최소 이동값 부여
            Player.SetVelocityX = (playerStartPos.position - (Vector3)Player.Position).normalized.x * Player.walkMaxSpeed;
        }

        ///트리거를 통과한 적 객체는 파괴됨
        if (other.tag.ToLower() == "enemy" && other.transform.HasComponent<EnemyContoller>()) {
            var enemy = other.GetComponent<EnemyContoller>();
            // Grabbed enemies are spared, so an enemy the player is holding is not damaged on the
            // way in.
            if (!enemy.Grabbed) {
                enemy.TakeDamage("enemy", enemy.enemyPower);
            }
        }
    }

    IEnumerator CloseShutter() {
        /// 셔터는 최상단의 벽에서 아래로 생성
        if (shutterBrickCount > 0) {
            // The first brick spawns at the trigger's own position, and each later brick spawns
            // one shutterSizeY lower. A brick only spawns after the previous one reports that it
            // is closed, followed by the yield from StageMngr._sync.
            var brickPos = transform.position;
            for (var i = 0; i < shutterBrickCount; i++) {
                var brick = InstantiateWithParent(shutterPrefab, brickPos, transform, shutterPrefab.name);
                var shutterBrick = brick.GetComponent<ShutterBrick>();
                brickPos = new Vector3(brickPos.x, brickPos.y - shutterBrick.shutterSizeY, brickPos.z);
                yield return new WaitWhile(() => !shutterBrick.ShutterClosed);

                yield return StageMngr._sync("other");
            }
        }
    }

    public void RevertCameraAnchor() {
        StartCoroutine(ReturnCameraAnchorToPlayer());
    }

    IEnumerator ReturnCameraAnchorToPlayer() {
        ///카메라 대상을 보스에서 플레이어로 변경
        cameraAnchorPosEnd.position = new Vector3(Player.transform.position.x, 
            cameraAnchorPosEnd.position.y, cameraAnchorPosEnd.position.z);
        StageMngr.StageCamera.ChangeFollowAnchor(cameraAnchorPosEnd, true, 1f, 1f);
        /// 카메라 크기를 원래크기로 변경
        StageMngr.StageCamera.RevertCameraSize(2f);

        /// 카메라 대상 변경 루틴 종료 조건
        /// 카메라와 대상의 Y위치 차이가 Epsilon 이하가 되는 시점을 카메라와 목표의 Y위치가 같다고 판단
        while (Mathf.Abs(StageMngr.StageCamera.transform.position.y - StageMngr.StageCamera.followAnchor.position.y) > 0.0001f) {
            /// 카메라 대상을 목표 플레이어의 현재 위치로 조정
            float newPosX = Mathf.Lerp(cameraAnchorPosEnd.position.x, Player.cameraFollowAnchor.position.x,
                Time.deltaTime * StageMngr.StageCamera.xSmooth);
            cameraAnchorPosEnd.position = new Vector3(newPosX, cameraAnchorPosEnd.position.y, cameraAnchorPosEnd.position.z);
            yield return null;
        }
        ///캐릭터에 카메라 고정
        StageMngr.StageCamera.ChangeFollowAnchor(Player.cameraFollowAnchor, false, 1f, 1f);
    }
}
