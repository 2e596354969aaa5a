// Stand-in for UnityEngine (engine core): the host side of the engine (not Unity API): runs frames, builds scenes and prefabs.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static readonly object PostLock = new object();
        private static List<Action> _posted = new List<Action>();

        // Raised every frame after Time advanced and posted actions ran, before Start/Update.
        public static event Action BeforeUpdate;

        // Root that Resources.Load reads.
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        // Application.persistentDataPath.
        public static string DataPath = DefaultDataPath();

        // Set by Application.Quit.
        public static bool QuitRequested { get; internal set; }

        // Thread-safe; runs on the main thread at the start of the next frame.
        public static void Post(Action action)
        {
            lock (PostLock)
            {
                _posted.Add(action);
            }
        }

        // One frame: Time advances, scene loads, posted actions, BeforeUpdate, Start, FixedUpdate, Update,
        // Invoke and coroutines, animators, LateUpdate, end-of-frame coroutines, then Destroy takes effect.
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            SceneManager.RunPendingLoads();
            RunPosted();
            RaiseBeforeUpdate();
            Engine.RunStarts();
            Engine.Tick("FixedUpdate");
            Engine.Tick("Update");
            Engine.RunDelayed();
            Engine.TickAnimators();
            Engine.Tick("LateUpdate");
            Engine.EndOfFrame();
        }

        // Objects created inside get Awake/OnEnable only after build returns (as a scene load does).
        public static void Build(Action build)
        {
            Engine.DeferDepth++;
            try
            {
                build();
            }
            finally
            {
                Engine.DeferDepth--;
            }
            if (Engine.DeferDepth == 0)
            {
                Engine.RefreshAll();
            }
        }

        // An asset object: outside every scene, gets no messages, not found by Find*, cloned by Object.Instantiate.
        // Children parented under it are assets too.
        public static GameObject NewPrefab(string name)
        {
            return new GameObject(name, true, false);
        }

        // Destroys everything (DontDestroyOnLoad objects and prefabs too) and clears scenes, queues and time.
        // Handlers of BeforeUpdate and the registered scene builders stay.
        public static void Reset()
        {
            Engine.Reset();
            lock (PostLock)
            {
                _posted.Clear();
            }
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            Random.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            SystemInfo.Reset();
            QuitRequested = false;
        }

        private static void RunPosted()
        {
            List<Action> actions;
            lock (PostLock)
            {
                if (_posted.Count == 0)
                {
                    return;
                }
                actions = _posted;
                _posted = new List<Action>();
            }
            foreach (var action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void RaiseBeforeUpdate()
        {
            var handlers = BeforeUpdate;
            if (handlers == null)
            {
                return;
            }
            foreach (Action handler in handlers.GetInvocationList())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static string DefaultDataPath()
        {
            var fromEnvironment = Environment.GetEnvironmentVariable("LASTHERO_DATA");
            if (!string.IsNullOrEmpty(fromEnvironment))
            {
                return fromEnvironment;
            }
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return Path.Combine(home, ".local", "share", "LastHero");
        }
    }
}
