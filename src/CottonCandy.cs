/*
 * A collectible taken on first contact with the player, or with an enemy in the thrown state. It
 * plays a sound, sets the player's candy flag at its color's index and starts the Vanish
 * animation. Its animator freezes and resumes with StageMngr.FreezingOthers.
 */
using UnityEngine;


public class CottonCandy : MonoBehaviourExtend
{
    public enum CottoncandyColor
    {
        red,
        blue,
        purple
    }

    public CottonCandy.CottoncandyColor candyColor;         // 솜사탕 색 선택
    public int bonusScore = 20;                             // 이 물체로 얻을 보너스 점수
    
    private Animator anim;
    private bool triggered = false;

    void Start()
    {
        anim = GetComponent<Animator>();
        anim.SetAnimFreezing(false);
    }

    void Update()
    {
        anim.SetAnimFreezing(this.StageMngr.FreezingOthers);
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        // Tags are compared lowercased, so any capitalisation matches.
        var tag = collider.tag.ToLower();

        // 플레이어가 부딪힘.
        if (tag == "player" || tag == "enemy")
        {
            // 적과 충돌한 경우 던져진 상태가 아니면 무시.
            if (tag.Equals("enemy"))
            {
                if (collider.transform.HasComponent<EnemyContoller>())
                {
                    var enemyCon = collider.transform.GetComponent<EnemyContoller>();
                    if (enemyCon.State != EnemyState.thrown) return;
                }
                else return;
            }

            // triggered stops repeat contacts during the vanish animation from collecting again.
            if (!triggered)
            {
                triggered = true;

                SoundMngr.PlaySingle(Sounds.item_cottoncandy, 1f);
                // The color order red, blue, purple gives indices 0, 1, 2, the ones
                // CottoncandyStatus reads.
                this.Player.SetCottoncandy((int)candyColor, true);
                anim.SetTrigger("Vanish");
            }
        }
    }

    private void Vanished()
    {
        Destroy(gameObject);
    }
}
