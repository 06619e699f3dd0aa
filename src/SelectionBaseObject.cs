using UnityEngine;

/// <summary>
///     When you select a child in the Unity editor, the entire hierarchy
///     of classes being instantiated is selected, even if the class is out of view. 
///     Instead, if you select a child the parent that has the [SelectionBaseObject]
///     attribute will be selected.  Found on forums.
/// </summary>
[SelectionBase]
public class SelectionBaseObject : MonoBehaviour {
}
