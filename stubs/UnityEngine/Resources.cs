// Stand-in for UnityEngine (engine core): Resources.Load reading text files under PlayerLoop.ResourcesPath as TextAssets.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string _text;

        internal TextAsset(string text)
        {
            _text = text;
        }

        public string text
        {
            get { return _text; }
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, TextAsset> Loaded = new Dictionary<string, TextAsset>();

        public static Object Load(string path, Type systemTypeInstance)
        {
            // Only text loads here: asking for a type a TextAsset can't be, such as a sprite,
            // gives null, unlike Unity.
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                return null;
            }
            if (Loaded.TryGetValue(path, out var loaded))
            {
                return loaded;
            }
            var file = FindFile(path);
            if (file == null)
            {
                return null;
            }
            var asset = new TextAsset(File.ReadAllText(file));
            asset.name = Path.GetFileNameWithoutExtension(file);
            Loaded[path] = asset;
            return asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is freed here and the cache of loaded text stays, unlike Unity; the
            // operation reports done at once.
            return new AsyncOperation { IsDone = true };
        }

        // The file at the path given without its extension.
        private static string FindFile(string path)
        {
            var full = Path.Combine(PlayerLoop.ResourcesPath, path.Replace('\\', '/'));
            var directory = Path.GetDirectoryName(full);
            var name = Path.GetFileName(full);
            if (!Directory.Exists(directory))
            {
                return null;
            }
            foreach (var file in Directory.GetFiles(directory))
            {
                if (Path.GetFileNameWithoutExtension(file) == name)
                {
                    return file;
                }
            }
            return null;
        }

        internal static void Reset()
        {
            Loaded.Clear();
        }
    }
}
