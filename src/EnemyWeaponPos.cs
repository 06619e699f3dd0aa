using UnityEngine;


/// <summary>
/// Enemy weapon position.
/// This indicates where enemy's weapon is, and where it will fire.
/// </summary>
public class EnemyWeaponPos : MonoBehaviourExtend {

	public GameObject		bulletPrefab;
	public ForceMode2D		forceMode;			//how to shoot the bullet with forces.

	/// <summary>
	/// Start picks the initial speed and target speed from this; the shown code does not move speed
	/// toward the target.
	/// </summary>
	public enum AccelerationType {

		fastToSlow,
		slowToFast,
		constantSpeed

	};

	public AccelerationType accelType;

	[HideInInspector]
	public float speed;				//current speed
	[HideInInspector]
	public float targetSpeed;		//taget speed to reach
	public float accelSpeed = 10.0f;	//acceleration speed
	public float maxSpeed = 10.0f;		//max speed
	public float minSpeed = 1.0f;		//min speed
	public float constantSpeed;

	public bool freezeRotation;

	/// <summary>
	/// The velocity.
	/// Enemy position's velocity, it will be weapon's velocity.
	/// </summary>
	public Vector2 velocity = Vector2.zero;


	/// <summary>
	/// Parachute Move
	/// </summary>
	public bool parachuteMove;




	public float nextBulletInterval;            //the interval between when the last bullet was fired and until next bullet fire.



	void Start() {

		// fastToSlow begins at maxSpeed aiming for minSpeed, slowToFast the reverse; with defaults
		// that is 10 toward 1 or 1 toward 10.
		switch (accelType) {
		case AccelerationType.fastToSlow:

			speed = maxSpeed;
			targetSpeed = minSpeed;

			break;
		case AccelerationType.slowToFast:

			speed = minSpeed;
			targetSpeed = maxSpeed;

			break;
		case AccelerationType.constantSpeed:

			// constantSpeed sets both values alike, so a zero constantSpeed leaves the mount
			// still.
			speed = constantSpeed;
			targetSpeed = constantSpeed;

			break;
		}
	}




}
