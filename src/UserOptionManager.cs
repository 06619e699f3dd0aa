using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The user options: music and effect volumes and mutes, and the help panel opened from them.
/// </summary>
public class UserOptionManager : MonoBehaviourExtend {
    public Slider bgmSlider;
    public Slider efxSlider;
    public HelpManager helpManager;

    // A panel opened from the options, such as the help, is showing.
    public bool IsChildPanelOpened { get; set; }

    // The options open with the saved volumes.
    void OnEnable() {
        bgmSlider.value = GameMngr.BgmVolumn;
        efxSlider.value = GameMngr.EfxVolumn;
    }

    public void ChangeBgmVolumn() {
        GameMngr.BgmVolumn = bgmSlider.value;
        SoundMngr.BgmVolumnChange();
    }

    public void ChangeExfVolumn() {
        GameMngr.EfxVolumn = efxSlider.value;
        SoundMngr.EfxVolumnChange();
    }

    public void ToggleMuteBgm() {
        GameMngr.MuteBgm = !GameMngr.MuteBgm;
        SoundMngr.MuteBgm = GameMngr.MuteBgm;
    }

    public void ToggleMuteEfx() {
        GameMngr.MuteEfx = !GameMngr.MuteEfx;
        SoundMngr.MuteEfx = GameMngr.MuteEfx;
    }

    public void SetActiveHelpPanel(bool active, int page) {
        if (active)
            helpManager.OpenPanel(page);
        else
            helpManager.ClosePanel();
    }
}
