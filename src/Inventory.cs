using UnityEngine;

/// <summary>
/// Base of the asset inventories: their assets are public fields, also found by name.
/// </summary>
public class Inventory : MonoBehaviour {
    /// <summary>
    /// The field of that name, or null when there is none.
    /// </summary>
    public object this[string key] {
        get {
            System.Reflection.FieldInfo field = GetType().GetField(key);
            return field == null ? null : field.GetValue(this);
        }
    }
}
