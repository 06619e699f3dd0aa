/*
 * Clicking this box outside UI shows a life reward video ad; hovering locks map movement input.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Life1UpBox : MonoBehaviourExtend {
    void OnMouseUp() {
        if(!EventSystem.current.IsPointerOverGameObject(GameMngr.pointerId)) {
            if(MapPlayer) {
                AdMngr.ShowRewardVideoAd(AdRewardType.life);
            }
        }
    }

    void OnMouseOver() {
        MapPlayer.LockUserInputMove = true;
    }

    void OnMouseExit() {
        MapPlayer.LockUserInputMove = false;
    }
}
