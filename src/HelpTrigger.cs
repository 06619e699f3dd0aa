/*
 * Shows a help page once, only on the stage's first play. It fires when the player's x passes this
 * object's x minus 0.1: it pauses the game, opens the help panel and destroys this object.
 */
using UnityEngine;

public class HelpTrigger : MonoBehaviourExtend {

	public int			popupPage;

	bool		popuped;
	void Update() {
		if (Fader.IsFading) {
			return;
		}
		if (StageMngr.Playtimes < 1 && !popuped && Player) {
			if (transform.position.x - Player.transform.position.x < 0.1f) {
				PopupHelp();
			}
		}
	}

	void PopupHelp() {
		popuped = true;
		if (GameMngr.pointerId == -1) {
			Player.GoIdle();
		} else {
			Pad.ClearTouchPad();
		}
		GameMngr.PauseGame();
		// popupPage counts from one, so page 1 opens panel index 0.
		UserMenu.UserOptionMngr.SetActiveHelpPanel(true, popupPage - 1);
		Destroy(gameObject);
	}
}
