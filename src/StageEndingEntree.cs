/*
 * Starts the ending run when the player's foot collider first enters this trigger. It plays the
 * flag sound, sets EnterStageEnding, applies addImpulseForce if it is nonzero and starts a
 * speedUpTime countdown.
 */
using UnityEngine;

public class StageEndingEntree : MonoBehaviourExtend
{
    public float speedUpTime = 5f;
    public Vector2 addImpulseForce;

    private float speedUpTimer;
    private bool flaged;

    // Update is called once per frame
    void Update()
    {
        if (speedUpTimer > 0f)
        {
            speedUpTimer -= Time.deltaTime;
            // EnterStageEnding is cleared once the countdown drops below 0.1 seconds or the player
            // touches the ending stone.
            if (speedUpTimer < 0.1f || Player.TouchEndingStone)
                Player.EnterStageEnding = false;
        }
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.Equals(Player.FootCollider) && !flaged)
        {
            SoundMngr.PlaySingle(Sounds.ending_flag, 1f);
            Player.EnterStageEnding = true;
            flaged = true;
            speedUpTimer = speedUpTime;
            if (addImpulseForce.magnitude > 0f)
                Player.AddForce(addImpulseForce, ForceMode2D.Impulse);
        }
    }
}
