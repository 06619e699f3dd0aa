using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the player's change of form while the stage is frozen, then hands the new form to the
/// player.
/// </summary>
public class PlayerChangeCharacter : MonoBehaviourExtend {
    public float changeTime = 1f;

    public void ShowChangeAnimation(PlayerCharacterState from, PlayerCharacterState to) {
        StartCoroutine(ChangeCharacter());
    }

    IEnumerator ChangeCharacter() {
        yield return new WaitForSeconds(changeTime);
        Player.CharacterChanged();
    }
}
