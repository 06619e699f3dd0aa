using UnityEngine;

/// <summary>
/// Short vibrations of the device.
/// </summary>
public class VibeManager : MonoBehaviourExtend {
    public static VibeManager instance = null;

    void Awake() {
        instance = this;
    }

    public void ButtonVibe() {
        Handheld.Vibrate();
    }
}
