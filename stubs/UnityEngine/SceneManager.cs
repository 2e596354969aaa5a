// Stand-in for UnityEngine.SceneManagement (engine core): scenes built by the host's registered builders; loading destroys the old scene's objects.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly string _name;

        internal Scene(string name)
        {
            _name = name;
        }

        public string name
        {
            get { return _name ?? ""; }
        }
    }

    public enum LoadSceneMode
    {
        Single = 0
    }

    public static class SceneManager
    {
        private sealed class PendingLoad
        {
            public string Name;
            public AsyncOperation Operation;
        }

        private static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        private static readonly List<PendingLoad> Pending = new List<PendingLoad>();
        private static Scene _active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static event Action<Scene> sceneUnloaded;

        // Host side: how the named scene is built (run inside PlayerLoop.Build on load).
        public static void RegisterBuilder(string sceneName, Action build)
        {
            Builders[sceneName] = build;
        }

        public static Scene GetActiveScene()
        {
            return _active;
        }

        // Loads at the start of the next frame, as Unity does.
        public static void LoadScene(string sceneName)
        {
            Pending.Add(new PendingLoad { Name = sceneName });
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            // The async load runs just as LoadScene does, wholly at the start of the next frame,
            // and only then sets IsDone, unlike Unity, which may spread the load over several
            // frames.
            Pending.Add(new PendingLoad { Name = sceneName, Operation = operation });
            return operation;
        }

        internal static void RunPendingLoads()
        {
            if (Pending.Count == 0)
            {
                return;
            }
            var loads = Pending.ToArray();
            Pending.Clear();
            foreach (var load in loads)
            {
                Load(load.Name);
                if (load.Operation != null)
                {
                    load.Operation.IsDone = true;
                }
            }
        }

        private static void Load(string sceneName)
        {
            if (!Builders.TryGetValue(sceneName, out var build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            var old = _active;
            Engine.DestroySceneObjects();
            if (old.name.Length > 0)
            {
                Raise(sceneUnloaded, handler => handler(old));
            }
            _active = new Scene(sceneName);
            Time.LevelLoaded();
            PlayerLoop.Build(build);
            var loaded = _active;
            Raise(sceneLoaded, handler => handler(loaded, LoadSceneMode.Single));
        }

        private static void Raise<T>(T handlers, Action<T> call) where T : Delegate
        {
            if (handlers == null)
            {
                return;
            }
            foreach (T handler in handlers.GetInvocationList())
            {
                try
                {
                    call(handler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void Reset()
        {
            Pending.Clear();
            _active = default(Scene);
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
