/*
 * Plays audio clips from the wing bundle through both a Unity AudioSource and Valheim's ZSFX
 * component on one GameObject. PlayAt builds a temporary object at a world position and destroys
 * it after the clip ends. PlayLoopOn attaches a looping source to a host the caller owns and must
 * clean up. Configure must run before PlayThroughValheim, which copies the clamped pitch and
 * volume from the source.
 */
using UnityEngine;
using WingsOfTheForgottenGods.Assets;
using WingsOfTheForgottenGods.Core;

namespace WingsOfTheForgottenGods.Audio;

internal static class WingAbilityAudio
{
    internal static AudioSource? PlayAt(string clipName, Vector3 position, float volume, float minimumDistance, float maximumDistance, float startTime = 0f, float pitch = 1f)
    {
        AudioClip? clip = WingAssetBundle.LoadAudioClip(clipName);
        if (clip == null)
        {
            return null;
        }

        // Clips whose audio data is not yet loaded are loaded now; if that fails, nothing plays.
        if (clip.loadState != AudioDataLoadState.Loaded && !clip.LoadAudioData())
        {
            ModLog.Warning("Could not load wing ability audio data: " + clipName);
            return null;
        }

        GameObject host = new GameObject("WFG audio " + clipName) { transform = { position = position } };
        AudioSource source = Configure(host, clip, volume, minimumDistance, maximumDistance, pitch, loop: false, startTime);
        PlayThroughValheim(host, source, clip, loop: false);
        // Lifetime is the remaining clip time divided by pitch, plus 0.2 seconds. Example:
        // 4-second clip, start 1, pitch 1.5 gives 3 / 1.5 + 0.2 = 2.2 seconds.
        Object.Destroy(host, Mathf.Max(0.1f, (clip.length - source.time) / Mathf.Max(0.01f, source.pitch) + 0.2f));
        return source;
    }

    internal static AudioSource? PlayLoopOn(GameObject? host, string clipName, float volume, float minimumDistance, float maximumDistance, float startTime = 0f, float pitch = 1f)
    {
        if (host == null)
        {
            return null;
        }

        AudioClip? clip = WingAssetBundle.LoadAudioClip(clipName);
        if (clip == null)
        {
            return null;
        }

        if (clip.loadState != AudioDataLoadState.Loaded && !clip.LoadAudioData())
        {
            ModLog.Warning("Could not load wing ability audio data: " + clipName);
            return null;
        }

        AudioSource source = Configure(host, clip, volume, minimumDistance, maximumDistance, pitch, loop: true, startTime);
        PlayThroughValheim(host, source, clip, loop: true);

        return source;
    }

    private static void PlayThroughValheim(GameObject host, AudioSource source, AudioClip clip, bool loop)
    {
        ZSFX sound = host.AddComponent<ZSFX>();
        sound.m_playOnAwake = false;
        sound.m_audioClips = new[] { clip };
        // Looping sounds allow 4 concurrent sources, one-shots 8.
        sound.m_maxConcurrentSources = loop ? 4 : 8;
        sound.m_minPitch = source.pitch;
        sound.m_maxPitch = source.pitch;
        sound.m_minVol = source.volume;
        sound.m_maxVol = source.volume;
        sound.m_distanceReverb = false;
        sound.GenerateHash();
        sound.Play();
    }

    private static AudioSource Configure(GameObject host, AudioClip clip, float volume, float minimumDistance, float maximumDistance, float pitch, bool loop, float startTime)
    {
        AudioSource source = host.AddComponent<AudioSource>();
        source.clip = clip;
        source.playOnAwake = false;
        source.loop = loop;
        source.volume = Mathf.Clamp01(volume);
        // Pitch is limited to 0.5 to 2, and volume to 0 to 1.
        source.pitch = Mathf.Clamp(pitch, 0.5f, 2f);
        source.spatialBlend = 1f;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.minDistance = Mathf.Max(0.1f, minimumDistance);
        // Keeps maxDistance above minDistance. Example: min 5, max 3 gives max 5.1.
        source.maxDistance = Mathf.Max(source.minDistance + 0.1f, maximumDistance);
        source.dopplerLevel = 0f;
        source.reverbZoneMix = 0.45f;
        if (startTime > 0f && clip.length > 0.01f)
        {
            // Start times past the clip's end wrap around. Example: start 7 on a 3-second clip
            // begins at 1.
            source.time = Mathf.Repeat(startTime, clip.length);
        }

        return source;
    }
}
