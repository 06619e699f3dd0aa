/*
 * On pointer release over this slider, tells the user option manager to apply the new volume, to
 * background music or effects depending on audioType.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AudioVolumnSlider : MonoBehaviourExtend, IPointerUpHandler
{

    // BGM or EFFECT
    public enum AudioType {
        bgm,
        effect
    }
    public AudioType audioType;

    public void OnPointerUp(PointerEventData eventData) {
        switch (audioType) {
            case AudioType.bgm:
                UserMenu.UserOptionMngr.ChangeBgmVolumn();
                break;
            case AudioType.effect:
                UserMenu.UserOptionMngr.ChangeExfVolumn();
                break;
        }
    }
}
