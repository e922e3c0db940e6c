// Stand-in for UnityEngine's AssetBundle and Sprite (engine). The placeholder bundle is a text file: one asset path a
// line, followed by the component type names its blank object carries; "clip NAME SECONDS [FUNCTION@SECONDS:STRING:INT
// ...]" lines give the clips (with their animation events) of the controller every Animator of the bundle gets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public partial class Sprite : Object
    {
    }

    public partial class AssetBundle : Object
    {
        private readonly List<(string path, string[] components)> m_entries = new List<(string, string[])>();
        private readonly Dictionary<string, Object> m_loaded = new Dictionary<string, Object>();
        private readonly RuntimeAnimatorController m_controller = new RuntimeAnimatorController();

        // Null when the file is missing or a line cannot be read, as Unity gives null for an unreadable bundle.
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            var clips = new List<AnimationClip>();
            foreach (string raw in File.ReadAllLines(path))
            {
                string[] words = raw.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] != "clip")
                {
                    bundle.m_entries.Add((words[0].ToLowerInvariant(), words[1..]));
                    continue;
                }
                if (words.Length < 3) return null;
                var clip = new AnimationClip { name = words[1], m_length = Number(words[2]) };
                for (int i = 3; i < words.Length; i++)
                {
                    // FUNCTION@SECONDS:STRING:INT
                    string[] at = words[i].Split('@');
                    string[] parts = at.Length == 2 ? at[1].Split(':') : new string[0];
                    if (parts.Length != 3) return null;
                    clip.m_events.Add(new AnimationEvent
                    {
                        functionName = at[0], time = Number(parts[0]), stringParameter = parts[1],
                        intParameter = int.Parse(parts[2], CultureInfo.InvariantCulture),
                    });
                }
                clips.Add(clip);
            }
            bundle.m_controller.m_clips = clips.ToArray();
            return bundle;
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        public string[] GetAllAssetNames() => m_entries.ConvertAll(entry => entry.path).ToArray();

        // By full path or by file name without extension, ignoring case; null when the asset is not a T.
        public T LoadAsset<T>(string name) where T : Object
        {
            foreach (var entry in m_entries)
            {
                if (Matches(entry.path, name)) return Load(entry) as T;
            }
            return null;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            var result = new List<T>();
            foreach (var entry in m_entries) if (Load(entry) is T asset) result.Add(asset);
            return result.ToArray();
        }

        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object
        {
            T asset = LoadAsset<T>(name);
            return asset != null ? new[] { asset } : new T[0];
        }

        private static bool Matches(string path, string name) =>
            string.Equals(path, name, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(Path.GetFileNameWithoutExtension(path), name, StringComparison.OrdinalIgnoreCase);

        // The same object each time, as Unity gives for an asset already loaded.
        private Object Load((string path, string[] components) entry)
        {
            if (m_loaded.TryGetValue(entry.path, out Object asset)) return asset;
            string fileName = Path.GetFileNameWithoutExtension(entry.path);
            switch (Path.GetExtension(entry.path))
            {
                case ".prefab":
                    var prefab = new GameObject(fileName) { m_asset = true };
                    foreach (string typeName in entry.components)
                    {
                        Type type = typeof(Object).Assembly.GetType("UnityEngine." + typeName)
                            ?? throw new InvalidDataException("Unknown component " + typeName + " in bundle entry " + entry.path);
                        Component component = prefab.AddComponent(type);
                        if (component is Animator animator) animator.runtimeAnimatorController = m_controller;
                    }
                    asset = prefab;
                    break;
                case ".png":
                    asset = new Sprite { name = fileName };
                    break;
                case ".wav":
                    asset = new AudioClip { name = fileName };
                    break;
                default:
                    throw new InvalidDataException("Unknown asset kind in bundle entry " + entry.path);
            }
            m_loaded[entry.path] = asset;
            return asset;
        }
    }
}
