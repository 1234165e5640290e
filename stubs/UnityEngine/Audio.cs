// Stand-in of the Unity engine: sound sources and clips. No sound is played: a source holds its
// clip, volume, pitch and whether it is playing.
using UnityEngine.Audio;

namespace UnityEngine;

public class AudioClip : Object
{
    public float length { get; set; }
}

public class AudioSource : Behaviour
{
    public AudioClip clip { get; set; }
    public float volume { get; set; } = 1;
    public float pitch { get; set; } = 1;
    public bool loop { get; set; }
    public float time { get; set; }
    public bool isPlaying { get; private set; }
    public AudioMixerGroup outputAudioMixerGroup { get; set; }

    public void Play() => isPlaying = clip != null;
    public void PlayOneShot(AudioClip clip) { }
    public void PlayOneShot(AudioClip clip, float volumeScale) { }
    public void Stop() => isPlaying = false;
}
