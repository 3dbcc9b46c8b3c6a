using UnityEngine;

public static class OneShotAudio
{
    /// <summary>
    /// Plays the clip from a temporary object at the position, removed once the clip has played
    /// through: a higher pitch plays it faster.
    /// </summary>
    public static void Play(AudioClip clip, Vector3 position, float volume, float pitch)
    {
        var go = new GameObject("OneShotAudio");
        go.transform.position = position;

        var source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.pitch = pitch;
        source.Play();

        Object.Destroy(go, clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));
    }
}
