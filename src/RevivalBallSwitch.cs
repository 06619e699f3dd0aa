/*
 * A crystal ball that sets the player's revival point on its first hit. It turns on from the
 * player's head on the playerSwitch collider, the object the player is grabbing, or a thrown
 * enemy, each needing an upward contact normal. Its animator pauses whenever the stage freezes
 * other objects.
 */
using UnityEngine;

public class RevivalBallSwitch : MonoBehaviourExtend
{
    public Transform playerRevivalPos;
    public BoxCollider2D playerSwitch;

    Animator anim;
    bool switchOn;
    
    void Start()
    {
        anim = GetComponent<Animator>();
        ExtensionMethods.SetAnimFreezing(anim, false);
        // An already stored revival point means the switch starts lit, without the bounce
        // animation.
        if (StageMngr.RevivalPos != Vector3.zero)
        {
            anim.SetBool("Bounce", false);
            anim.SetBool("On", true);
            switchOn = true;
        }
    }

    void Update()
    {
        ExtensionMethods.SetAnimFreezing(anim, StageMngr.FreezingOthers);
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        string tag = collision.collider.tag.ToLower();

        ContactPoint2D[] contacts = new ContactPoint2D[1];
        if (collision.GetContacts(contacts) > 0)
        {
            var contact = contacts[0];

            // Both player checks need a positive dot product between the contact normal and up.
            bool CheckPlayerGrab = Player.Grabbing && (collision.collider.gameObject.Equals(Player.GrabObject) && Vector3.Dot(contact.normal, Vector2.up) > 0f);
            bool CheckPlayerHead = collision.collider.Equals(Player.HeadCollider) && collision.otherCollider.Equals(playerSwitch) && Vector3.Dot(contact.normal, Vector2.up) > 0;

            bool CheckThrowEnemy = false;
            if (tag == "enemy" && ExtensionMethods.HasComponent<EnemyContoller>(collision.collider.transform))
            {
                EnemyContoller enemy = collision.collider.GetComponent<EnemyContoller>();
                Debug.Log(contact.normal.x + "===" + contact.normal.y);
                CheckThrowEnemy = enemy.State == EnemyState.thrown && contact.normal.y > 0;
            }

            if (CheckPlayerHead || CheckPlayerGrab || CheckThrowEnemy)
            {
                TouchCrystalBall();
            }
        }
    }

    public void TouchCrystalBall()
    {
        // switchOn limits this to the first touch.
        if (!switchOn)
        {
            SoundMngr.PlaySingle(Sounds.crystalBall);
            // Keeps the player's current z.
            StageMngr.RevivalPos = new Vector3(playerRevivalPos.position.x, playerRevivalPos.position.y, Player.transform.position.z);
            anim.SetBool("Bounce", true);
            anim.SetBool("On", true);
            switchOn = true;
        }
    }
}
