using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// Overlays a full-screen texture whose alpha moves each GUI pass toward 0 on fade-in or 1 on
/// fade-out, and drives scene changes behind it.
/// </summary>
public class ScreenFader : MonoBehaviourExtend {
    public Texture2D fadeTexture;       // Texture that will overlay the screen. This can be a black image or a loading graphic.
    public float fadeSpeed = 1f;              // Speed that the screen fades to and from black.
    public float fadeWaitTime = 0.5f;
    int drawDepth = -1000;              // Texture order in draw hierarchy: a low number means it renders on top.
    float alpha = 1f;                   // Texture's alpha value between 0 and 1.
    FadeInOut fadeInOut;
    bool fading = false;

    /// <summary>
    /// -1 lowers alpha (fade in), 1 raises it (fade out); at fadeSpeed 1, a full fade takes about
    /// one second.
    /// </summary>
    int FadeDir {
        get { return fadeInOut == FadeInOut.fadeIn ? -1 : 1; }
    }

    public bool IsFading {
        get { return fading; }
    }

    void OnGUI() {
        // Fade the texture to alpha if the fadeDir parameter is -1, and vice versa. No return and no out parameter.
        alpha += FadeDir * fadeSpeed * Time.deltaTime;
        // Force (clamp) the number between 0 and 1 because GUI.color uses alpha values between 0 and 1.
        alpha = Mathf.Clamp01(alpha);
        // Set color of our GUI (in this case our texture). All color values remain the same & the 
        // alpha is set to the alpha variable.
        GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha);
        GUI.depth = drawDepth;
        // Draw the texture to fit the entire screen area.
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), fadeTexture);
    }

    void OnEnable() {
        BeginFade(FadeInOut.fadeIn);
    }

    public float BeginFade(FadeInOut inOut) {
        fadeInOut = inOut;
        return fadeWaitTime;
    }

    public void FadeTo(string scene) {
        StartCoroutine(FadeScene(scene));
    }

    IEnumerator FadeScene(string scene) {
        // Waits for any running transition so two scene loads never overlap; fading is only
        // cleared at the very end.
        yield return new WaitWhile(() => fading);
        bool toTitle = scene.ToLower().Contains("title");
        bool toWorld = scene.ToLower().Contains("world");
        bool toStage = WorldMngr ? WorldMngr.GetStageInfo(scene) != null : false;

        fading = true;
        // Music only changes when leaving a stage or title, or when entering the world scene from
        // the final world; world-to-stage keeps the world track playing.
        bool changeBgm = GameMngr.playerIn != WhereIsPlayer.world || (GameMngr.playerIn == WhereIsPlayer.world && toWorld && GameMngr.CurWorld == GameMngr.finalWorld);
        if (changeBgm)
            SoundMngr.FadeOutBgm();
        // The screen must be fully dark before the ad, music switch and load, so the wait length
        // is fadeWaitTime from BeginFade.
        yield return new WaitForSeconds(BeginFade(FadeInOut.fadeOut));                     // Initiate the fade
        // The interstitial only shows on stage-to-world when the stage is dirty and ads are on,
        // and the load waits until it is closed.
        if (GameMngr.playerIn == WhereIsPlayer.stage && toWorld && WorldMngr.IsStageDirty && GameMngr.IsAdShowing()) {
            AdMngr.ShowInterstitialAd();
            yield return new WaitUntil(() => AdMngr.AdClosed);
        }
        if (toWorld && changeBgm)
            SoundMngr.PlayWorldBgm();
        if (toTitle)
            SoundMngr.PlayTitleBgm();
        // WorldMngr is kept only when going from the world into a stage; any other move out of the
        // world destroys it.
        if (WorldMngr && !toStage && GameMngr.playerIn == WhereIsPlayer.world)
            Destroy(WorldMngr.gameObject);                           // Destroy WorldMngr in stage or title
        bool lockWorldTouch = GameMngr.playerIn == WhereIsPlayer.stage && toWorld;
        if (WorldMngr && lockWorldTouch)
            WorldMngr.SetTouchLockTimer();                      // Set touch lock in world right away

        // playerIn is updated before LoadScene, so the new scene's objects read where the player
        // now is.
        if (toWorld)
            GameMngr.playerIn = WhereIsPlayer.world;
        if (toStage)
            GameMngr.playerIn = WhereIsPlayer.stage;
        SceneManager.LoadScene(scene);                                            // Then load the level level



        if (!toStage)
            SoundMngr.FadeInBgm();
        else {
            // For a stage, the fade-in waits until stage info is loaded and the player is active,
            // so the screen never reveals a half-built stage.
            yield return new WaitUntil(() => StageMngr && StageMngr.IsStageInfoLoaded);
            yield return new WaitUntil(() => Player && Player.State == PlayerState.active);
        }

        float fadeInWait = BeginFade(FadeInOut.fadeIn);
        yield return new WaitForSeconds(fadeInWait);
        fading = false;
    }
}
