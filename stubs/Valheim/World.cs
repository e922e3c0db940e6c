// Stand-in for Valheim's world (game): ZNetScene, EnvMan's wind, ZSFX, Utils and the string hash extension.
using System;
using System.Collections.Generic;
using UnityEngine;

// Lookups read the list, so whatever is added to it is found.
public partial class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public GameObject GetPrefab(string name) => m_prefabs.Find(prefab => prefab != null && prefab.name == name);
    public GameObject GetPrefab(int hash) => m_prefabs.Find(prefab => prefab != null && prefab.name.GetStableHashCode() == hash);
}

public partial class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    private Vector3 m_windDir = Vector3.forward;
    private float m_windIntensity;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public Vector3 GetWindDir() => m_windDir;
    public float GetWindIntensity() => m_windIntensity;
    public Vector3 GetWindForce() => m_windDir * m_windIntensity;

    // Stand-in only: the wind blows toward DEGREES clockwise from +Z seen from above (0 = +Z, 90 = +X), intensity 0..1.
    public void SetWind(float degrees, float intensity)
    {
        m_windDir = Quaternion.Euler(0f, degrees, 0f) * Vector3.forward;
        m_windIntensity = Mathf.Clamp01(intensity);
    }
}

// Plays the first clip on the GameObject's AudioSource, at the middle of the pitch and volume ranges.
public partial class ZSFX : MonoBehaviour
{
    public bool m_playOnAwake = true;
    public AudioClip[] m_audioClips = new AudioClip[0];
    public int m_maxConcurrentSources;
    public float m_minPitch = 1f;
    public float m_maxPitch = 1f;
    public float m_minVol = 1f;
    public float m_maxVol = 1f;
    public bool m_distanceReverb = true;
    public int m_hash;

    public void GenerateHash() { m_hash = gameObject.name.GetStableHashCode(); }

    public void Play()
    {
        AudioSource source = GetComponent<AudioSource>();
        if (source == null || m_audioClips.Length == 0) return;
        source.clip = m_audioClips[0];
        source.pitch = (m_minPitch + m_maxPitch) / 2f;
        source.volume = (m_minVol + m_maxVol) / 2f;
    }
}

public static partial class Utils
{
    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject.name);

    public static string GetPrefabName(string name)
    {
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone < 0 ? name : name.Substring(0, clone).TrimEnd();
    }
}

public static partial class StringExtensionMethods
{
    // Deterministic (FNV-1a over the UTF-16 code units), so every run and client gets the same value.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}
