/*
 * Plays a looping wall-slide sound while the player slides on a wall and fades it out afterwards.
 * Update pauses the clip when play stops or the player is frozen, and resumes it later. The
 * effects-volume callback subscribed in Start and removed in OnDestroy keeps the volume in step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
public class PlayerSlidingSmoke : MonoBehaviourExtend
{
    private AudioSource efx;
    private bool pauseEfx = false;
    private bool fadingOut = false;

    float muteSpeed = 1f;
    // Use this for initialization
    void Start()
    {
        efx = GetComponent<AudioSource>();
        efx.playOnAwake = false;
        efx.clip = Sounds.redy_wall_slide;


        SoundMngr.efxVolChangedDel += ChangeEfxVolumn;
    }

    private void OnDestroy()
    {
        SoundMngr.efxVolChangedDel -= ChangeEfxVolumn;
    }

    // Update is called once per frame
    void Update()
    {
        if (!GameMngr.IsPlaying || StageMngr.FreezingPlayer)
        {
            if (efx.isPlaying)
            {
                efx.Pause();
                // pauseEfx records that this code paused the clip, so only that pause is undone on
                // resume.
                pauseEfx = true;
            }
            return;
        }
        if (pauseEfx)
        {
            efx.Play();
            pauseEfx = false;
        }

        //벽 잡고 있는거 효과음 on
        if (Player.SlidingWall && !efx.isPlaying)
        {
            // Volume goes back to the effects volume because an earlier fade may have left it at 0.
            efx.volume = GameMngr.EfxVolumn;
            efx.loop = true;
            efx.Play();
        }

        //벽 안잡고 있는거 
        if (!Player.SlidingWall && efx.isPlaying && !fadingOut)
        {
            // fadingOut keeps a second fade from starting while one is running.
            fadingOut = true;
            StartCoroutine(FadeOutSound());
        }
    }

    private IEnumerator FadeOutSound()
    {
        while (efx.isPlaying)
        {
            // Volume falls by muteSpeed per second of scaled time: from 0.8 at muteSpeed 1, it
            // reaches 0 in about 0.8 s. The clip then stops, the loop ends and fadingOut clears.
            efx.volume -= (Time.deltaTime * muteSpeed);

            if (efx.volume <= 0)
            {
                efx.Stop();
                efx.loop = false;
            }
            yield return null;
        }
        fadingOut = false;
    }

    public void ChangeEfxVolumn()
    {
        efx.volume = GameMngr.EfxVolumn;
    }
}
