/*
 * Holds the flag, set by WayBuilt, that UnLockStage waits on.
 */
using UnityEngine;

public class StageWay : MonoBehaviourExtend
{
    [HideInInspector]
    public bool wayBuilt;
    void WayBuilt()
    {
        wayBuilt = true;
    }
}
