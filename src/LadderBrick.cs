/*
 * Represents one climbable ladder segment. While the player overlaps its trigger, it marks the
 * player as able to climb on MyBlock and records that the player is on it. Its animator starts in
 * the Grown state when startGrown is set and freezes while the stage freezes others.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class LadderBrick : MonoBehaviourExtend {
	
	public bool  					growEnd;
	bool					playerOn;

	Animator anim;

	BlockController myBlock;

	public bool				startGrown;

	public bool GrowEnded {
		get { return growEnd; }
	}

	public bool PlayerOn {
		get { return playerOn; }
	}

	public BlockController MyBlock {
		get { return myBlock; }
		set { myBlock = value; }
	}



	void Start() {
		anim = GetComponent<Animator>();
		anim.SetAnimFreezing(false);
		anim.SetBool("Grown", startGrown);
	}

	void Update() {
		if (StageMngr) {
			anim.SetAnimFreezing(StageMngr.FreezingOthers);
		}
	}

	public void GrowEnd() {
		// Nothing here clears growEnd again once it is set.
		growEnd = true;
	}
	
	void OnTriggerEnter2D(Collider2D collider) {
		switch (collider.tag.ToLower()) {
		case "player":
			Player.CanClimb = true;
			Player.CurClimbBlock = myBlock;
			playerOn = true;
			break;
		}
	}
	
	void OnTriggerStay2D(Collider2D collider) {
		switch (collider.tag.ToLower()) {
		case "player":
			// Stay repeats the enter work every physics step. When several bricks touch the
			// player, the last one to report sets CurClimbBlock.
			Player.CanClimb = true;
			Player.CurClimbBlock = myBlock;
			playerOn = true;
			break;
		}
	}
	
	void OnTriggerExit2D(Collider2D collider) {
		switch (collider.tag.ToLower()) {
		case "player":
			// Only playerOn is cleared here; CanClimb and CurClimbBlock are left as they were.
			playerOn = false;
			break;
		}
	}
}
