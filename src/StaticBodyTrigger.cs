/*
 * Reacts to enemies with an EnemyContoller that enter this trigger as solid colliders. A thrown
 * enemy makes this body static, and with absorbEnemy a thrown or grabbed one is absorbed while
 * this object's own EnemyContoller is marked absorbing. The body type and flag are restored when
 * that same collider leaves or, in Update, once it is disabled. Both trigger handlers do nothing
 * while StageMngr.FreezingOthers is set.
 */
using UnityEngine;

public class StaticBodyTrigger : MonoBehaviourExtend
{
    public bool absorbEnemy;
    private Rigidbody2D rb2d;
    private RigidbodyType2D bodyTypeBefore;
    private EnemyContoller enemyController;
    private Collider2D collideEnemy;

    void Start()
    {
        this.rb2d = GetComponent<Rigidbody2D>();
        this.enemyController = GetComponent<EnemyContoller>();
        // Every restore returns the body to the type it had at start.
        this.bodyTypeBefore = this.rb2d.bodyType;
    }

    private void Update()
    {
        if (this.collideEnemy && !this.collideEnemy.enabled)
        {
            this.rb2d.bodyType = this.bodyTypeBefore;
            this.enemyController.Absorbing = false;
            this.collideEnemy = null;
        }
    }
    void OnTriggerEnter2D(Collider2D other)
    {
        if (StageMngr.FreezingOthers)
            return;

        if (other.isTrigger)
            return;

        if (other.tag.ToLower() == "enemy")
        {
            EnemyContoller enemy = other.gameObject.HasComponent<EnemyContoller>() ? other.GetComponent<EnemyContoller>() : null ;

            if (enemy)
            {
                // Remembered for any enemy with the component, thrown or not, so Update and
                // OnTriggerExit2D can match it later.
                this.collideEnemy = other;

                if (this.absorbEnemy)
                {
                    if (enemy.State == EnemyState.thrown || enemy.Grabbed)
                    {
                        this.enemyController.Absorbing = true;
                        enemy.GetAbsorbed();
                    }
                }

                if(enemy.State == EnemyState.thrown)
                    this.rb2d.bodyType = RigidbodyType2D.Static;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (StageMngr.FreezingOthers)
            return;

        if (other.isTrigger)
            return;

        if (other.tag.ToLower() == "enemy" &&  other.Equals(this.collideEnemy))
        {
            this.rb2d.bodyType = this.bodyTypeBefore;
            this.enemyController.Absorbing = false;
        }
    }
}
