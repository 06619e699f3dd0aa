/*
 * Holds the animator controllers for the head, arm, body and foot of each of the five forms, set
 * in the inspector. Awake publishes the component as the static instance, and the Inventory
 * indexer returns a controller by its field name.
 */
using UnityEngine;

/// <summary>
/// The animator controllers of the player's body parts, per form.
/// </summary>
public class AnimInventory : Inventory {
    public static AnimInventory instance = null;

    /// <summary>
    /// Field names follow form and then part, so a lookup can build the name from those two words.
    /// </summary>
    public RuntimeAnimatorController anim_mini_head, anim_mini_arm, anim_mini_body, anim_mini_foot;
    public RuntimeAnimatorController anim_girl_head, anim_girl_arm, anim_girl_body, anim_girl_foot;
    public RuntimeAnimatorController anim_rabbit_head, anim_rabbit_arm, anim_rabbit_body, anim_rabbit_foot;
    public RuntimeAnimatorController anim_cat_head, anim_cat_arm, anim_cat_body, anim_cat_foot;
    public RuntimeAnimatorController anim_squirrel_head, anim_squirrel_arm, anim_squirrel_body, anim_squirrel_foot;

    void Awake() {
        instance = this;
    }
}
