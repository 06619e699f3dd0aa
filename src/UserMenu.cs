using UnityEngine;

/// <summary>
/// The map's menus: the user options, the review alert and the out-of-lives alert. Closing one
/// gives the map player its input back.
/// </summary>
public class UserMenu : MonoBehaviourExtend {
    public static UserMenu instance = null;

    public GameObject userOption;
    public GameObject reviewAlert;
    public GameObject lifeAlert;
    public UserOptionManager userOptionManager;

    public UserOptionManager UserOptionMngr { get { return userOptionManager; } }

    void Awake() {
        instance = this;
    }

    public void SetActiveUserOption(bool active) {
        SetActivePanel(userOption, active);
    }

    public void SetActiveReviewAlert(bool active) {
        SetActivePanel(reviewAlert, active);
    }

    // The review alert's rate button: the game is marked rated and the alert asks no more.
    public void RateGame() {
        GameMngr.Rated = true;
        SetActiveReviewAlert(false);
    }

    public void SetActiveLifeAlert(bool active) {
        SetActivePanel(lifeAlert, active);
    }

    void SetActivePanel(GameObject panel, bool active) {
        panel.SetActive(active);
        if (MapPlayer)
            MapPlayer.LockUserInputMove = active;
    }
}
