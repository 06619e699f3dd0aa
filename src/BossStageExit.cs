/*
 * Builds a column of shutter bricks below this object when the scene starts, and opens it once the
 * linked boss trigger reports that the player has entered and its boss reference has become null
 * or destroyed. Update latches readiness from the trigger and starts the opening coroutine a
 * single time. The coroutine opens the bricks from the lowest one upward, waiting for each to
 * finish.
 */
using System.Collections;
using UnityEngine;

public class BossStageExit : MonoBehaviourExtend {
    public BossStageTrigger bossStageTrigger;
    public StageTheme shutterTheme;
    public int shutterBrickCount = 3; 

    GameObject shutterPrefab;

    ShutterBrick[] shutters;
    bool readyShutter,
        shutterOpened;

    void Start() {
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
        shutters = new ShutterBrick[shutterBrickCount];
        CreateShutter();
    }

    void Update() {
        ///플레이어가 보스 스테이지에 진입하면 bossStageTrigger에 의해 ready
        if (bossStageTrigger.PlayerEntered) {
            // This is a latch: once the player has entered, readiness stays set even if the
            // trigger's flag changes later.
            readyShutter = true;
        }

        ///ready상태이고 보스가 없는 상태이며 셔터가 열리지 않은 상태에서 열림. 열린 상태 추적
        if (readyShutter && !bossStageTrigger.myBoss && !shutterOpened) {
            StartCoroutine(OpenShutter());
            // The flag is set in the same frame the coroutine starts, so later frames never start
            // a second opening.
            shutterOpened = true;
        }
    }

    
    void CreateShutter() {
        /// 셔터는 현재 위치에서 아래 방향으로 차례대로 생성
        var brickPos = transform.position;
        for (var i = 0; i < shutterBrickCount; i++) {
            var brick = InstantiateWithParent(shutterPrefab, brickPos, transform, shutterPrefab.name);
            var shutterBrick = brick.GetComponent<ShutterBrick>();
            shutters[i] = shutterBrick;
            // Each brick is placed one shutterSizeY below the previous one. With a count of 3 and
            // a size of 1 starting at y 5, the bricks sit at 5, 4 and 3.
            brickPos = new Vector3(brickPos.x, brickPos.y - shutterBrick.shutterSizeY, brickPos.z);
        }
    }

    IEnumerator OpenShutter() {
        if (shutterBrickCount > 0) {
            // The last index holds the lowest brick, so opening starts at the bottom of the
            // column.
            var i = shutterBrickCount - 1;
            while (i > -1) {
                shutters[i].SetTriggerOpenShtter();
                // The next brick is not triggered until this one reports that it is open.
                yield return new WaitUntil(() => shutters[i].ShutterOpened);
                i--;
            }
        }
    }
    
}
