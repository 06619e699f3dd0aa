using UnityEngine;

/// <summary>
/// The panel that thanks the player for a donation.
/// </summary>
public class ThanksManager : MonoBehaviourExtend {
    public static ThanksManager instance = null;

    public GameObject panel;

    void Awake() {
        instance = this;
    }

    public void OpenPanel() {
        panel.SetActive(true);
    }

    // The donate panel leaves the map player locked for this panel; closing it unlocks.
    public void ClosePanel() {
        panel.SetActive(false);
        if (MapPlayer)
            MapPlayer.LockUserInputMove = false;
    }
}
