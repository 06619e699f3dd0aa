using UnityEngine;

[ExecuteInEditMode]
public class SnapGridInEditor : MonoBehaviour {
    public enum SnapSizeType {
        _64 = 64,
        _32 = 32,
        _128 = 128,
        custom = 0
    }
    public SnapSizeType snapType = SnapSizeType._64;
    public bool snapX = true;
    public bool snapY = true;
    public float customSizeX;
    public float customSizeY;


    float x;
    float y;
    float z;
    float snapSizeX;
    float snapSizeY;

    // Use this for initialization
    void Start() {
        // The component removes itself on Start in play; its snap settings have no effect at run
        // time or in the editor.
        if (Application.isPlaying)
            Destroy(this);
    }

    // Update is called once per frame
    void Update() {
    }
}
