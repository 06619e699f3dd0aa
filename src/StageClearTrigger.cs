/*
 * Clears and then ends the stage the first time a collider tagged player, in any letter case,
 * enters this trigger; the flag blocks any repeat.
 */
using UnityEngine;

public class StageClearTrigger : MonoBehaviourExtend
{
    bool triggered = false;
    
    private void OnTriggerEnter2D(Collider2D collider)
    {
        if(collider.tag.ToLower() == "player" && !triggered)
        {
            triggered = true;
            this.StageMngr.ClearStage();
            this.StageMngr.StageEnd();
        }
    }
}
