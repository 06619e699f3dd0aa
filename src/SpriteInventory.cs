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

    void Awake() {
        instance = this;
    }
}
