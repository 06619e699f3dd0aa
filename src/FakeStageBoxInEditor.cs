/*
 * Keeps a FakeStageBox's sprites current in edit mode. Each time the box raises valueChanged, this
 * re-reads world and stage from stageName, assigns sprites from the SpriteInventory here, and
 * clears the flag. In play mode it removes itself during Start.
 */
using UnityEngine;

[RequireComponent(typeof(FakeStageBox))]
[ExecuteInEditMode]
public class FakeStageBoxInEditor : MonoBehaviourExtend {
    public SpriteInventory sprites;

    FakeStageBox myStagebox;
    int worldNum;
    int stageNum;

    void Start() {
        myStagebox = GetComponent<FakeStageBox>();
        if(Application.isPlaying)
            Destroy(this);
    }

    void Update() {
        if(myStagebox.valueChanged) {
            worldNum = myStagebox.stageName.GetWorldNum();
            stageNum = myStagebox.stageName.GetStageNum();

            myStagebox.BoxSprite = sprites["stagebox_" + myStagebox.StageThemeStr] as Sprite;
            myStagebox.CircleSprite = sprites["stagecircle_" + myStagebox.StageThemeStr] as Sprite;
            // Stage 1 uses sprite 0, while other stages use 1 to stageWayTypes; with stageWayTypes
            // 3, stage 4 uses 2.
            int wayIndex = stageNum == 1 ? 0 : (stageNum % stageWayTypes) + 1;
            Sprite[] waySprites = sprites["stageWay_" + myStagebox.StageThemeStr] as Sprite[];
            myStagebox.WaySprite = waySprites[wayIndex];
            myStagebox.WorldNumSprite = sprites["stageNumber_left_" + (worldNum).ToString()] as Sprite;
            myStagebox.StageNumSprite = sprites["stageNumber_right_" + (stageNum).ToString()] as Sprite;

            myStagebox.valueChanged = false;
        }
    }
}
