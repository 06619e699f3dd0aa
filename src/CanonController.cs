/*
 * When a falling player's foot enters the trigger, places the player at a seat point, shows a
 * direction-matched mask, sends the player into the cannon and fires the Shoot animation.
 * ShootPlayer plays the cannon sound, launches the player with shootVelocity and hides the mask.
 */
using UnityEngine;

public class CanonController : MonoBehaviourExtend {
	public Transform playerPos;
	public Vector2 shootVelocity;
	public Transform playerMask;
	public bool headMaskOn;
	Animator anim;
	// Use this for initialization
	void Start() {
		anim = GetComponent<Animator>();
		SetActivePlayerMask(false);
	}
	void OnTriggerEnter2D(Collider2D collider) {
		if(collider.tag.ToLower() == "player") {
			if(Player.Velocity.y <= 0 && !Player.InCanon && collider.Equals(Player.FootCollider)) {
				float posX = (Player.IsMini ? 0.1f : 0.1f);
				// Dividing by localScale.y makes the local offset equal half the player's ready
				// height in world units.
				float posY = Player.RedyHeightHalf * (1f / transform.localScale.y);
				playerPos.localPosition = new Vector3(posX * Player.FacingDir, posY, playerPos.localPosition.z);
				SetActivePlayerMask(true);
				Player.GoInCanon(playerPos.position, headMaskOn);
				anim.SetTrigger("Shoot");
			}
		}
	}

	void ShootPlayer() {
		SoundMngr.PlaySingle(Sounds.cannon_out, 1f);
		Player.GoOutCanon(shootVelocity);
		SetActivePlayerMask(false);

	}
	void SetActivePlayerMask(bool active) {
		if(playerMask.HasComponent<SpriteMask>()) {
			// 向きを反転させる
			playerMask.localScale = new Vector3(Player.FacingDir * playerMask.localScale.x, playerMask.localScale.y, playerMask.localScale.z);
			playerMask.GetComponent<SpriteMask>().enabled = active;
		}
	}
}
