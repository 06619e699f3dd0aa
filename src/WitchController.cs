using UnityEngine;

/// <summary>
/// WitchController
/// 
/// 날아가는 witch
/// 
/// </summary>
public class WitchController : MonoBehaviourExtend {

    #region PUBLIC
    // Witch 속도
    public float moveSpeed;

    // Witch 아름답게 roll
    public Vector2 moveVelocity;

    public Vector2 fixedFlyVertext;
    #endregion

    #region PRIVATE
    //flyPosition
    private Vector3 flyVertext;
    private bool moving;
    // 아름답게 roll
    private float moveAccTime;
    private Vector3 moveStartPos;
    private Vector2 velocity;

    // Component 
    private Animator anim;
    private SpriteRenderer sprd;
    #endregion
    // Use this for initialization
    void Start() {
        sprd = GetComponent<SpriteRenderer>();
        anim = GetComponent<Animator>();

        moveStartPos = transform.position;
        // The fly target is fixed once, relative to the start position, so moving the witch later
        // doesn't change her path.
        flyVertext = transform.position + (Vector3)fixedFlyVertext;
    }

    // Update is called once per frame
    void Update() {
        if (moving) {
            // roll 시작
            moveAccTime += Time.deltaTime;

            // 속도 조정
            velocity.x = ((flyVertext - moveStartPos).x - 2.56f) * moveVelocity.x * moveSpeed;
            // Vertical speed grows with moveAccTime, bending the path upward over time; if start
            // and target share the same x, the divisor is zero.
            velocity.y = moveVelocity.y * moveSpeed * (Mathf.Abs(moveStartPos.y - flyVertext.y + 5.12f) / Mathf.Pow(moveStartPos.x - flyVertext.x, 2)) *
                (moveVelocity.y * 0.5f * moveSpeed * moveAccTime + Mathf.Abs(moveStartPos.x - flyVertext.x));


            //Fly
            transform.Translate(velocity * Time.deltaTime);
            // 카메라 밖으로 나갔을 때 moving false
            if (velocity.y > 0f) {
                // Once rising, moving turns false as soon as the sprite's bottom edge passes one
                // unit above the camera's top, and Update then stops moving her.
                moving = transform.position.y - sprd.sprite.bounds.extents.y < Camera.main.transform.position.y + Camera.main.orthographicSize + 1f;
            }
        }
    }

    // titleManager 에서 컨트롤
    public void StartMove() {
        // 움직임
        moving = true;

        // Trigger Animation
        anim.SetTrigger("Fly");
    }
}
