/*
 * Plays background music and sound effects from one instance that persists across scenes, and
 * fades the music over frames. Callers only raise the fade flags or set a target clip and volume.
 * Update then moves bgmSource.volume toward zero or toward curBgmVolumn, and pauses or resumes the
 * music when GameMngr.IsPlaying changes. Most volume targets multiply GameMngr.BgmVolumn by the
 * clip's volumnScale.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using System.Collections;

public class SoundManager : MonoBehaviourExtend {
    /// <summary>
    /// Only the first instance is kept; Awake destroys the GameObject of any later one.
    /// </summary>
    [HideInInspector] public static SoundManager instance = null;
    public AudioSource bgmSource;
    public AudioSource efxSource;

    /************ GameMngr **************/
    public bool MuteBgm {
        get { return bgmSource.mute; }
        set { bgmSource.mute = value; }
    }
    public bool MuteEfx {
        get { return efxSource.mute; }
        set { efxSource.mute = value; }
    }
    public float EfxVolumn {
        get { return efxSource.volume; }
    }

    public bool IsBgmPlaying {
        get { return bgmSource.isPlaying && bgmSource.clip != null; }
    }

    public delegate void EfxVolChanged();
    /// <summary>
    /// Starts as an empty method, so the call in EfxVolumnChange runs even with no subscribers.
    /// </summary>
    public EfxVolChanged efxVolChangedDel = delegate { };


    /************ Bgm Pause **************/
    bool bgmVolFadeOut;
    bool bgmVolFadeIn;
    bool pauseBgm = false;
    bool pauseEfx = false;
    float curBgmVolumn;
    AudioClipInfo curClipInfo;

    void Awake() {
        // The singleton pattern!
        if (instance == null)        // Two rules, if we dont have another instance, this becomes the new instance          
            instance = this;
        else if (instance != this) {         // If the instance is not the same as this,  then we must destroy this
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    // Use this for initialization
    void Start() {
        bgmSource.loop = true;
        bgmSource.volume = 0;
    }

    /// <summary>
    /// Called in GameMngr Awake
    /// </summary>
    public void SetSoundVolumn() {
        bgmSource.mute = GameMngr.MuteBgm;
        efxSource.mute = GameMngr.MuteEfx;
        BgmVolumnChange();
        EfxVolumnChange();
    }

    public void SetBgmVolumn(float vol) {
        curBgmVolumn = vol;
        // A negative volume mutes the music rather than being used as a level.
        bgmSource.mute = vol < 0;
    }

    private void Update() {
        // When GameMngr stops playing, the music fades out and is paused once. When play resumes,
        // pauseBgm is cleared and the music fades back in.
        if (!GameMngr.IsPlaying && !pauseBgm) {
            if (bgmSource.isPlaying) {
                FadeOutBgm();
                pauseBgm = true;
            }
        }
        else if (pauseBgm && GameMngr.IsPlaying) {
            pauseBgm = false;
            FadeInBgm();
        }

        if (bgmVolFadeOut) {
            // Volume drops by one unit per second. While pausing it uses unscaled time, which
            // keeps advancing whatever Time.timeScale is.
            bgmSource.volume -= (pauseBgm ? Time.unscaledDeltaTime : Time.deltaTime);
            // Below 0.02 the volume snaps to zero and the fade ends. Only a fade started by a
            // pause stops the source; an ordinary fade-out leaves it playing silently.
            if (bgmSource.volume < 0.02f) {
                if (pauseBgm)
                    bgmSource.Pause();
                bgmSource.volume = 0;
                bgmVolFadeOut = false;
            }
        }
        // Fade-in waits for any fade-out to finish and restarts the source if it is stopped. It
        // then rises one unit per second; with curBgmVolumn at 0.6 it clamps there after about 0.6
        // seconds.
        if (!bgmVolFadeOut && bgmVolFadeIn) {
            if (!bgmSource.isPlaying)
                bgmSource.Play();
            bgmSource.volume += Time.deltaTime;
            if (bgmSource.volume >= curBgmVolumn) {
                bgmSource.volume = curBgmVolumn;
                bgmVolFadeIn = false;
            }
        }
    }

    public void FadeOutBgm() {
        bgmVolFadeOut = true;
    }
    public void FadeInBgm() {
        bgmVolFadeIn = true;
    }

    public void ChangeBgm(AudioClipInfo clipInfo) {
        StartCoroutine(ChangeBgmSmooth(clipInfo));
        curClipInfo = clipInfo;
    }

    public void ChangeStageBgm() {
        AudioClipInfo clipInfo = GetStageBgm();
        curClipInfo = clipInfo;
        StartCoroutine(ChangeBgmSmooth(clipInfo));
    }

    IEnumerator ChangeBgmSmooth(AudioClipInfo clipInfo) {
        bgmVolFadeIn = false;
        FadeOutBgm();
        yield return new WaitWhile(() => bgmSource.volume > 0.02f);
        // The clip is replaced only when its name differs, so asking for the current track just
        // dips the volume and restores it.
        if (bgmSource.clip.name != clipInfo.clip.name)
            bgmSource.clip = clipInfo.clip;
        curBgmVolumn = GameMngr.BgmVolumn * clipInfo.volumnScale;
        FadeInBgm();
    }

    public AudioClipInfo GetStageBgm(StageTheme theme) {
        AudioClipInfo[] infos = Sounds.bgm_stage;
        // Themes map one-based onto the table, clamped to its ends: with two entries, theme value
        // 3 gives index 1 and value 0 gives index 0.
        int index = Mathf.Clamp((int)theme - 1, 0, infos.Length - 1);
        return infos[index];
    }
    public AudioClipInfo GetStageBgm() {
        AudioClipInfo[] infos = Sounds.bgm_stage;
        StageTheme theme = StageMngr.GetCurTheme();
        int index = Mathf.Clamp((int)theme - 1, 0, infos.Length - 1);
        return infos[index];
    }
    public void PlayStageBgm(StageTheme theme) {
        AudioClipInfo[] infos = Sounds.bgm_stage;
        int index = Mathf.Clamp((int)theme - 1, 0, infos.Length - 1);

        curClipInfo = infos[index];
        bgmSource.clip = infos[index].clip;
        curBgmVolumn = GameMngr.BgmVolumn * infos[index].volumnScale;
        bgmSource.Play();
    }


    public void PlayWorldBgm() {
        AudioClipInfo[] infos = Sounds.bgm_world;
        // CurWorld is clamped to 1..finalWorld. The final world gets entry 1 and every other world
        // gets entry 0; with finalWorld 5, world 5 gives 1 and world 2 gives 0.
        int index = Mathf.Clamp(GameMngr.CurWorld, 1, GameMngr.finalWorld);
        index = index == GameMngr.finalWorld ? 1 : 0;

        curClipInfo = infos[index];
        bgmSource.clip = infos[index].clip;
        curBgmVolumn = GameMngr.BgmVolumn * infos[index].volumnScale;
        bgmSource.Play();
    }

    public void PlayTitleBgm() {
        AudioClipInfo[] infos = Sounds.bgm_world;
        int index = 0;

        curClipInfo = infos[index];
        bgmSource.clip = infos[index].clip;
        curBgmVolumn = GameMngr.BgmVolumn * infos[index].volumnScale;
        bgmSource.Play();
    }

    public void PlaySingle(AudioClip clip, float volumnScale = 1) {
        efxSource.PlayOneShot(clip, volumnScale);
    }

    public void BgmVolumnChange() {
        // Sets the current and target level at once, with no fade. Before any clip is chosen, the
        // scale is 1.
        bgmSource.volume = GameMngr.BgmVolumn * (curClipInfo != null ? curClipInfo.volumnScale : 1);
        curBgmVolumn = GameMngr.BgmVolumn * (curClipInfo != null ? curClipInfo.volumnScale : 1);
    }

    public void EfxVolumnChange() {
        efxSource.volume = GameMngr.EfxVolumn;
        efxVolChangedDel();
    }

    public void PlayButtonClickEfx() {
        PlaySingle(Sounds.click);
    }
}
