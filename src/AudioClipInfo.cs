using System;
using UnityEngine;

/// <summary>
/// A music clip with the volume scale it plays at.
/// </summary>
[Serializable]
public class AudioClipInfo {
    public AudioClip clip;
    public float volumnScale = 1f;
}
