using UnityEngine;

/// <summary>
/// The physics materials the scripts swap in.
/// </summary>
public class MaterialInventory : Inventory {
    public static MaterialInventory instance = null;

    public PhysicsMaterial2D playerFoot, zeroFriction, thrownEnemy;

    void Awake() {
        instance = this;
    }
}
