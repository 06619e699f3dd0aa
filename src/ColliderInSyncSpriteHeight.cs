using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(SpriteRenderer), typeof(Collider2D))]
public class ColliderInSyncSpriteHeight : MonoBehaviourExtend {
	SpriteRenderer sprd;
	public Collider2D col2d;
	float spriteHeightChange;
	bool syncOn;
	// Use this for initialization
	void Start() {

	}


	// Update is called once per frame
	void Update() {

	}

	/// <summary>
	/// Keeps the drawn height at least the sprite's own height, leaving the width as it is.
	/// </summary>
	void ClampMinHeight() {
		if(sprd.size.y < sprd.sprite.bounds.size.y) {
			sprd.size = new Vector2(sprd.size.x, sprd.sprite.bounds.size.y);
		}
	}
}
