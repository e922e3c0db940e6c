/*
 * Loads one AssetBundle, the file beside the mod DLL, on first use and caches it for the session.
 * Prefab, icon and audio lookups search the bundle's asset paths by lowercase file-name suffix.
 * Prefabs and audio clips then fall back to an exact object-name match. Any failure is logged and
 * returns null.
 */
using System;
using System.Reflection;
using UnityEngine;
using WingsOfTheForgottenGods.Core;

namespace WingsOfTheForgottenGods.Assets;

internal static class WingAssetBundle
{
    private const string BundleName = "wingsoftheforgottengods";
    private static AssetBundle? _bundle;
    /// <summary>
    /// Set before the first load so the file is read only once. After a failure, every later call
    /// returns false without retrying.
    /// </summary>
    private static bool _attempted;

    /// <summary>
    /// Reading this property triggers the load.
    /// </summary>
    internal static bool IsLoaded => EnsureLoaded();

    internal static GameObject? LoadPrefab(string prefabName)
    {
        if (!EnsureLoaded())
        {
            return null;
        }

        // Example: prefabName "Foo" becomes "/foo.prefab". The leading slash stops a match against
        // a longer name such as "barfoo.prefab".
        string suffix = "/" + prefabName.ToLowerInvariant() + ".prefab";
        foreach (string assetName in _bundle!.GetAllAssetNames())
        {
            // Backslashes are normalized so path separators do not defeat the suffix test.
            if (!assetName.Replace('\\', '/').EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            GameObject? prefab = _bundle.LoadAsset<GameObject>(assetName);
            if (prefab != null)
            {
                return prefab;
            }
        }

        // Fallback loads every GameObject in the bundle and compares names exactly, case included.
        foreach (GameObject prefab in _bundle.LoadAllAssets<GameObject>())
        {
            if (prefab != null && prefab.name == prefabName)
            {
                return prefab;
            }
        }

        ModLog.Error("Wing visual prefab is missing from bundle: " + prefabName);
        return null;
    }

    internal static Sprite? LoadIcon(string iconName)
    {
        if (!EnsureLoaded())
        {
            return null;
        }

        string suffix = "/" + iconName.ToLowerInvariant() + ".png";
        foreach (string assetName in _bundle!.GetAllAssetNames())
        {
            if (!assetName.Replace('\\', '/').EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // An image imported as sprites stores them as sub-assets, so the first sub-asset
            // sprite is returned. Icons have no name fallback.
            Sprite[] sprites = _bundle.LoadAssetWithSubAssets<Sprite>(assetName);
            if (sprites != null && sprites.Length > 0)
            {
                return sprites[0];
            }
        }

        ModLog.Error("Wing icon is missing from bundle: " + iconName);
        return null;
    }

    internal static AudioClip? LoadAudioClip(string clipName)
    {
        if (!EnsureLoaded())
        {
            return null;
        }

        string suffix = "/" + clipName.ToLowerInvariant() + ".wav";
        foreach (string assetName in _bundle!.GetAllAssetNames())
        {
            if (!assetName.Replace('\\', '/').EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            AudioClip? clip = _bundle.LoadAsset<AudioClip>(assetName);
            if (clip != null)
            {
                return clip;
            }
        }

        foreach (AudioClip clip in _bundle.LoadAllAssets<AudioClip>())
        {
            if (clip != null && clip.name == clipName)
            {
                return clip;
            }
        }

        ModLog.Error("Wing ability audio is missing from bundle: " + clipName);
        return null;
    }

    private static bool EnsureLoaded()
    {
        if (_attempted)
        {
            return _bundle != null;
        }

        _attempted = true;
        string? assemblyFolder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        // The bundle's file name has no extension and is joined straight onto the DLL's folder.
        string? bundlePath = string.IsNullOrEmpty(assemblyFolder) ? null : System.IO.Path.Combine(assemblyFolder, BundleName);
        if (string.IsNullOrEmpty(bundlePath) || !System.IO.File.Exists(bundlePath))
        {
            ModLog.Error("Asset bundle not found beside DLL: " + bundlePath);
            return false;
        }

        // LoadFromFile returns null when the bundle cannot be read. _bundle stays null, so
        // IsLoaded stays false.
        _bundle = AssetBundle.LoadFromFile(bundlePath);
        if (_bundle == null)
        {
            ModLog.Error("Could not load " + bundlePath + "; Unity version must match Valheim.");
            return false;
        }

        ModLog.Info("Loaded wing asset bundle with " + _bundle.GetAllAssetNames().Length + " assets.");
        return true;
    }
}
