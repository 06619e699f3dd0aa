/*
 * Places a score badge beside its parent StageBox and shows the stage's best score as digit
 * sprites. Initialize measures both colliders once for the badge's x and its lowest and highest y.
 * ShowScore sets y by the ratio of scoreMax to GameMngr.stageFullScore and picks sprites. With
 * liftup the badge starts at the lowest y and LiftScoreBox eases it up after a delay.
 */
using System.Collections;
using UnityEngine;

public class ScoreBox : MonoBehaviourExtend
{
    #region Variable Declaration : Exposed

    public Vector2 margin;
	public float speed;
	public float liftDelayTime;
	public Transform digitLeft;
	public Transform digitRight;
	public Transform digitCenter;

	#endregion

	#region Variable Declaration : Hidden

	SpriteRenderer sprdLeft, sprdRight, sprdCenter;
	StageBox stage;
	bool initialized = false;
	float oneDigitLocalPosX = -0.175f;
	Vector3 digitRightLocalPos;
	float scorePosX, minScorePosY, maxScorePosY;
	Vector3 myScorePos;
	float scoreDistance;
	BoxCollider2D bc2d;
	BoxCollider2D stageBoxCollider;
	Vector3 velocity = Vector3.zero;

	#endregion

	#region Main Methods

	void Awake()
	{
		Initialize();
	}

	void Initialize()
	{
		bc2d = GetComponent<BoxCollider2D>();
		stage = GetComponentInParent<StageBox>();

		stageBoxCollider = stage.stageBox.GetComponent<BoxCollider2D>();
		// The badge sits right of the stage box: half the stage width plus half the badge width
		// plus margin.x.
		scorePosX = stageBoxCollider.bounds.extents.x + bc2d.bounds.extents.x + margin.x;
		// With stage extents y 2, badge extents y 0.5 and margin.y 0.1, min is -1.4, max is 1.4
		// and scoreDistance is 2.8.
		minScorePosY = -stageBoxCollider.bounds.extents.y + bc2d.bounds.extents.y + margin.y;
		maxScorePosY = stageBoxCollider.bounds.extents.y - bc2d.bounds.extents.y - margin.y;
		scoreDistance = maxScorePosY - minScorePosY;

		sprdLeft = digitLeft.GetComponent<SpriteRenderer>();
		sprdRight = digitRight.GetComponent<SpriteRenderer>();
		sprdCenter = digitCenter.GetComponent<SpriteRenderer>();

		digitRightLocalPos = digitRight.localPosition;

		initialized = true;
	}

	#endregion

	#region Interactive Methods

	public void ShowScore(bool liftup = false)
	{
		gameObject.SetActive(true);
		// Covers calls made before Awake has run.
		if (!initialized)
			Initialize();


		float scoreRatio = (float)stage.GetStageInfo.scoreMax / (float)GameMngr.stageFullScore;

		// With the numbers above, a ratio of 0.5 puts the badge at y 0.
		float fixedScorePosY = minScorePosY + (scoreDistance * scoreRatio);

		myScorePos = new Vector3(scorePosX, fixedScorePosY, 0);
		transform.localPosition = liftup ? new Vector3(scorePosX, minScorePosY, 0) : myScorePos;

		// All three sprites and the right digit's position are reset so a previous call's layout
		// does not remain.
		sprdLeft.sprite = null;
		sprdRight.sprite = null;
		sprdCenter.sprite = null;
		digitRight.localPosition = digitRightLocalPos;

		// Two-digit scores use the left and right sprites; exactly 100 uses the single centre
		// sprite.
		if (stage.GetStageInfo.scoreMax < 100 && stage.GetStageInfo.scoreMax > 9)
		{
			int left = Mathf.CeilToInt(stage.GetStageInfo.scoreMax / 10);
			int right = Mathf.CeilToInt(stage.GetStageInfo.scoreMax % 10);
			sprdLeft.sprite = Sprites["endingScore_left_" + left.ToString()] as Sprite;
			sprdRight.sprite = Sprites["endingScore_right_" + right.ToString()] as Sprite;
		}
		else if (stage.GetStageInfo.scoreMax == 100)
		{
			sprdCenter.sprite = Sprites.endingScore_100;
		}
		else
		{
			// Any other value shows only the last character of its text, with the right digit
			// moved to the one-digit position.
			string s = stage.GetStageInfo.scoreMax.ToString().Substring(stage.GetStageInfo.scoreMax.ToString().Length - 1, 1);
			digitRight.localPosition = new Vector3(oneDigitLocalPosX, digitRight.localPosition.y, digitRight.localPosition.z);
			sprdRight.sprite = Sprites["endingScore_right_" + s] as Sprite;
		}

		if (liftup)
			StartCoroutine(LiftScoreBox());
	}

	IEnumerator LiftScoreBox()
	{
		yield return new WaitForSeconds(liftDelayTime);
		while (Mathf.Abs(transform.localPosition.y - myScorePos.y) > 0.01f)
		{
			// velocity is a field, so SmoothDamp keeps its speed between frames; the smooth time
			// is deltaTime*speed.
			transform.localPosition = Vector3.SmoothDamp(transform.localPosition, myScorePos, ref velocity, Time.deltaTime * speed);
			yield return null;
		}
	}
	#endregion
}
