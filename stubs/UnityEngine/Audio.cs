// Stand-in for the Unity engine: AudioSource and AudioClip as state only (no sound is made).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] int m_Samples, m_Channels = 1, m_Frequency = 44100;

        AudioClip() { }

        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;

        /// <summary>Unity's signature; here it makes a blank clip whose length is lengthSamples / frequency seconds.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, m_Samples = lengthSamples, m_Channels = channels, m_Frequency = frequency };
    }

    /// <summary>
    /// isPlaying is true from Play until the clip's length (over |pitch|) has passed in Time.time, or for ever with
    /// loop; Pause and Stop make it false; UnPause (or Play while paused) resumes where it paused.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f, m_Pitch = 1f;
        [SerializeField] bool m_Mute, m_Loop, m_PlayOnAwake = true;
        [NonSerialized] bool playing, paused;
        [NonSerialized] float startTime, pausedElapsed;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool mute { get => m_Mute; set => m_Mute = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }

        float Elapsed => Time.time - startTime;

        public bool isPlaying
        {
            get
            {
                if (!playing || m_Clip == null) return false;
                if (m_Loop || m_Pitch == 0f) return true;
                return Elapsed < m_Clip.length / Math.Abs(m_Pitch);
            }
        }

        public void Play()
        {
            if (paused) { UnPause(); return; }
            playing = m_Clip != null;
            startTime = Time.time;
        }

        public void Pause()
        {
            if (!playing) return;
            pausedElapsed = Elapsed;
            playing = false;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            playing = m_Clip != null;
            startTime = Time.time - pausedElapsed;
        }

        public void Stop() { playing = false; paused = false; }

        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
