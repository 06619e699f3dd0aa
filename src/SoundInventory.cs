/*
 * Holds the game's sound effects and music, set in the inspector. Awake publishes the component as
 * the static instance. Other scripts reach it through the Sounds shortcut or by field name through
 * the Inventory indexer. Music entries are AudioClipInfo, so each track carries its own volume
 * scale, while effects are plain clips.
 */
using UnityEngine;

/// <summary>
/// The game's sound clips and music.
/// </summary>
public class SoundInventory : Inventory {
    public static SoundInventory instance = null;

    /// <summary>
    /// Stage and world music are arrays holding several tracks each, while the boss music is a
    /// single entry.
    /// </summary>
    public AudioClipInfo[] bgm_stage;
    public AudioClipInfo[] bgm_world;
    public AudioClipInfo bgm_boss;
    public AudioClip click;
    public AudioClip stage_in;
    public AudioClip stone_broken, stone_nonbroken, stone_star, magic_hat, vineladder;
    public AudioClip item_coin, item_cottoncandy, crystalBall;
    public AudioClip ending_flag, ending_score, ending_clear;
    public AudioClip logpath_in, logpath_out, cannon_out;
    public AudioClip acorn_wall, nepenthes_in;
    public AudioClip redy_cat, redy_cat_slide, redy_dead, redy_hurt, redy_jump, redy_potion, redy_rabbit, redy_squirrel;
    public AudioClip redy_star, redy_star_ing, redy_throw_acorn, redy_wall_slide;
    public AudioClip walnut_enemy_a, walnut_enemy_b, walnut_enemy_c, walnut_enemy_d, walnut_enemy_e, walnut_enemy_f, walnut_enemy_g, walnut_enemy_bonus;
    public AudioClip walnut_kick, walnut_thrown, walnut_throwndead, walnut_wall;
    public AudioClip enemy_damage, enemy_impact, mud_walnut, mud_hurt, pumkin_angry_start, pumkin_angry_walk, pumkin_bat_fly;
    public AudioClip ghost_diving, ghost_mr, root_groundthrough, scarecrow_jump, rafflesia_shoot, shootingplant_shoot;

    void Awake() {
        instance = this;
    }
}
