using UnityEngine;

/// <summary>
/// Flies off with an impulse, spins every frame, fades out, and is destroyed once both off screen
/// and faded, or on touching a trigger tagged ground.
/// </summary>
public class StoneBreakPart : MonoBehaviourExtend
{
    public Vector2 breakForce;       // Break force effection on each direction.
    public float breakTorque = 5.0f; // Rotation force when falling.
    public float fadeSpeed = 0.35f;  // Speed for fading out.

    private Rigidbody2D rb2d;
    private SpriteRenderer sprd;
    private  Color color;
    private float alpha = 1.0f;


    // Start is called before the first frame update
    void Start()
    {
        rb2d = GetComponent<Rigidbody2D>();
        // Impulse is applied once, so breakForce is the starting velocity change, not a steady
        // push.
        rb2d.AddForce(breakForce, ForceMode2D.Impulse); // Effect breaking force.

        sprd = GetComponent<SpriteRenderer>();
        color = sprd.color;
    }

    // Update is called once per frame
    void Update()
    {
        // Torque is added every frame with no limit, so spin keeps growing until the part is
        // destroyed.
        rb2d.AddTorque(breakTorque);  // Add rotation force.

        alpha -= fadeSpeed * Time.deltaTime; // Fadeout process.
        // Clamp keeps alpha at 0 once it passes zero, e.g. 1.0 at 0.35 per second reaches 0 after
        // about 2.9 seconds.
        alpha = Mathf.Clamp01(alpha);  // Limite the value between [0..1].
        sprd.color = new Color(color.r, color.g, color.b, alpha);

        // Destroy itself when out of camera range.
        if ((!sprd.isVisible)  &&  (alpha < 0.01f))
        {
            Destroy(gameObject);
        }
    }


    void OnTriggerEnter2D(Collider2D collider)
    {
        // Destroy this stone part when it reached on the ground.
        if (collider.tag.ToLower() == "ground")
        {
            Destroy(gameObject);
        }
    }
}
