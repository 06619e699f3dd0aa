using UnityEngine;

public class PongpongSmoke : MonoBehaviourExtend
{
    Animator anim;
    // Use this for initialization
    void Start()
    {
        anim = GetComponent<Animator>();
        anim.SetAnimFreezing(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Follows the player freeze every frame so the puff halts along with the player.
        anim.SetAnimFreezing(StageMngr.FreezingPlayer);
    }


    void VanishSmoke()
    {
        Destroy(gameObject);
    }
}
