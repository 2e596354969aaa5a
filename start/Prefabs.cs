using System;
using System.Collections.Generic;
using UnityEngine;

namespace LastHero.Start
{
    // The project's prefabs, built in code on first use; content and scenes refer to them by name.
    public static class Prefabs
    {
        static readonly Dictionary<string, Func<GameObject>> Builders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> Built = new Dictionary<string, GameObject>();

        public static void Register(string name, Func<GameObject> build)
        {
            Builders[name] = build;
        }

        public static GameObject Get(string name)
        {
            if (Built.TryGetValue(name, out var prefab) && prefab != null)
            {
                return prefab;
            }
            if (Builders.TryGetValue(name, out var build))
            {
                prefab = build();
            }
            else
            {
                Debug.LogWarning("No prefab named " + name + ", using an empty one");
                prefab = PlayerLoop.NewPrefab(name);
            }
            prefab.name = name;
            return Built[name] = prefab;
        }

        public static T Get<T>(string name) where T : Component
        {
            return Get(name).GetComponent<T>();
        }

        // Prefabs die with PlayerLoop.Reset; a new game builds them again.
        public static void Clear()
        {
            Built.Clear();
        }
    }
}
