/*
 * Makes ignoreCollider pass through the chosen player colliders (head, body, and foot with foot
 * slope). It applies this on the first Update and again after each AfterSetCharacter event,
 * unsubscribing on destroy. Separately, a foot that lands while the player is in an enemy box is
 * ignored until the player leaves the box.
 */
using UnityEngine;

public class IgnorePlayerBodyPart : MonoBehaviourExtend {
	public Collider2D ignoreCollider;
	public bool			ignorePlayerHead;
	public bool			ignorePlayerBody;
	public bool			ignorePlayerFoot;

	bool		initiated;


	void Start() {
		Player.AfterSetCharacter += SetIgnoreCollision;
	}

	void Update() {
		if (!initiated) {
			SetIgnoreCollision();

			initiated = true;
		}

		// The flag makes the restore run once, only after OnCollisionEnter2D turned both foot
		// colliders off.
		if (ignoredInboxPlayerFoot && !Player.IsInEnemyBox) {
			Physics2D.IgnoreCollision(ignoreCollider, Player.FootCollider, false);
			Physics2D.IgnoreCollision(ignoreCollider, Player.FootSlopeCollider, false);
			ignoredInboxPlayerFoot = false;
		}
	}

	void OnDestroy() {
		Player.AfterSetCharacter -= SetIgnoreCollision;
	}

	void SetIgnoreCollision() {
		if (ignorePlayerHead) {
			Physics2D.IgnoreCollision(ignoreCollider, Player.HeadCollider);
		}
		if (ignorePlayerBody) {
			Physics2D.IgnoreCollision(ignoreCollider, Player.BodyCollider);
		}
		if (ignorePlayerFoot) {
			Physics2D.IgnoreCollision(ignoreCollider, Player.FootCollider);
			Physics2D.IgnoreCollision(ignoreCollider, Player.FootSlopeCollider);
		}
	}


	bool ignoredInboxPlayerFoot;
	void OnCollisionEnter2D(Collision2D collision) {
		// Ignoring starts only for a foot contact made while in the box, so foot contacts outside
		// the box still collide.
		if (collision.collider.Equals(Player.FootCollider) && Player.IsInEnemyBox) {
			Physics2D.IgnoreCollision(ignoreCollider, Player.FootCollider);
			Physics2D.IgnoreCollision(ignoreCollider, Player.FootSlopeCollider);

			ignoredInboxPlayerFoot = true;
		}
	}
}
