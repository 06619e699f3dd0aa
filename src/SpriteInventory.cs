using UnityEngine;

/// <summary>
/// The game's sprites; sheets are arrays.
/// </summary>
public class SpriteInventory : Inventory {
    public static SpriteInventory instance = null;

    public Sprite[] coinIdle;
    public Sprite[] bouncerBangbangBounce, bouncerSunflowerBounce;
    public Sprite[] gameInfoNumbers;
    public Sprite[] help;
    public Sprite endingScore_100;
    public Sprite endingStone_mountain, endingStone_halloween, endingStone_underground, endingStone_sky;
    public Sprite endingScore_left_1, endingScore_left_2, endingScore_left_3, endingScore_left_4, endingScore_left_5, endingScore_left_6, endingScore_left_7, endingScore_left_8, endingScore_left_9;
    public Sprite endingScore_right_0, endingScore_right_1, endingScore_right_2, endingScore_right_3, endingScore_right_4, endingScore_right_5, endingScore_right_6, endingScore_right_7, endingScore_right_8, endingScore_right_9;

    // The world map: stage numbers, boxes and circles per theme, way sheets per theme (index 0 is
    // the first stage's way) and background sheets per floor (one sprite per world).
    public Sprite stageNumber_left_1, stageNumber_left_2;
    public Sprite stageNumber_right_1, stageNumber_right_2, stageNumber_right_3, stageNumber_right_4, stageNumber_right_5, stageNumber_right_6, stageNumber_right_7, stageNumber_right_8, stageNumber_right_9, stageNumber_right_10;
    public Sprite stagebox_mountain, stagebox_halloween, stagebox_underground, stagebox_sky;
    public Sprite stagebox_boss_mountain, stagebox_boss_halloween, stagebox_boss_underground, stagebox_boss_sky;
    public Sprite stagecircle_mountain, stagecircle_halloween, stagecircle_underground, stagecircle_sky;
    public Sprite[] stageWay_mountain, stageWay_halloween, stageWay_underground, stageWay_sky;
    public Sprite[] map_ground_1, map_ground_2, map_underground_1, map_underground_2, map_sky_1, map_sky_2;

    void Awake() {
        instance = this;
    }
}
