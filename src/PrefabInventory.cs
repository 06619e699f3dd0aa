/*
 * Holds the prefabs other scripts instantiate, set in the inspector. Awake publishes the component
 * as the static instance, and the Inventory indexer returns a prefab by its field name.
 */
using UnityEngine;

/// <summary>
/// The prefabs the scripts instantiate.
/// </summary>
public class PrefabInventory : Inventory {
    public static PrefabInventory instance = null;

    public GameObject playerCamAnchor;
    public GameObject shootingItem_acorn;
    public GameObject starShieldCollider;
    public GameObject pongpong_smoke;
    public GameObject item_acorn, item_carrot, item_coin, item_mouse, item_potion, item_star;
    public GameObject ladder_vine, ladder_vine_hw, ladder_vine_under;
    public GameObject stone_vineladder;
    public GameObject shutter_stone, shutter_stone_hw, shutter_stone_under;
    /// <summary>
    /// Its name matches the MagicPotCanSpawnEnemy value, so that enum's names resolve here through
    /// the indexer.
    /// </summary>
    public GameObject enemy_walnut;

    void Awake() {
        instance = this;
    }
}
