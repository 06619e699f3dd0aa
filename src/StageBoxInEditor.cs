/*
 * Edit-mode preview for StageBox: whenever OnValidate flags valueChanged, it redraws the box,
 * score, circle, path and number sprites from its own SpriteInventory using StageBox's key scheme,
 * then clears the flag. In play mode it removes itself.
 */
using UnityEngine;

[RequireComponent(typeof(StageBox))]
[ExecuteInEditMode]
public class StageBoxInEditor : MonoBehaviourExtend
{
    public SpriteInventory sprites;

    StageBox myStagebox;

    int worldNum;
    int stageNum;

    private void Start()
    {
        myStagebox = GetComponent<StageBox>();

        // Start also runs in edit mode under ExecuteInEditMode, where the preview stays.
        if (Application.isPlaying)
            Destroy(this);
    }

    private void Update()
    {
        if (myStagebox.valueChanged)
        {
            worldNum = myStagebox.stageName.GetWorldNum();
            stageNum = myStagebox.stageName.GetStageNum();

            string bossStageStr = myStagebox.boss ? "stagebox_boss_" : "stagebox_";
            myStagebox.BoxSprite = sprites[bossStageStr + myStagebox.StageThemeStr] as Sprite;
            myStagebox.ScoreBoxSprite = sprites["stagebox_" + myStagebox.StageThemeStr] as Sprite;
            myStagebox.CircleSprite = sprites["stagecircle_" + myStagebox.StageThemeStr] as Sprite;

            // Stage 1 takes path frame 0; others take stageNum % stageWayTypes + 1, matching the
            // Way value StageBox sends to the animator at runtime.
            int wayType = stageNum == 1 ? 0 : stageNum % stageWayTypes + 1;
            Sprite[] spr = sprites["stageWay_" + myStagebox.StageThemeStr] as Sprite[];
            myStagebox.WaySprite = spr[wayType];

            // Boss boxes show no number sprites, as at runtime.
            if (!myStagebox.boss)
            {
                myStagebox.WorldNumSprite = sprites["stageNumber_left_" + worldNum.ToString()] as Sprite;
                myStagebox.StageNumSprite = sprites["stageNumber_right_" + stageNum.ToString()] as Sprite;
            }

            myStagebox.valueChanged = false;
        }
    }
}
