// Replacement for UniRx: the dispatcher object that runs micro-coroutines, one step each frame before Update.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        private static MainThreadDispatcher _instance;

        [NonSerialized] private readonly List<IEnumerator> _updateMicroCoroutines = new List<IEnumerator>();

        static MainThreadDispatcher()
        {
            // The host's frame loop steps these routines before any Update runs, whereas in UniRx
            // the dispatcher's own Update steps them.
            PlayerLoop.BeforeUpdate += RunUpdateMicroCoroutines;
        }

        // The routine may only yield null; its first step runs in the next frame.
        public static void StartUpdateMicroCoroutine(IEnumerator routine)
        {
            if (_instance == null)
            {
                var gameObject = new GameObject("MainThreadDispatcher");
                _instance = gameObject.AddComponent<MainThreadDispatcher>();
                DontDestroyOnLoad(gameObject);
            }

            _instance._updateMicroCoroutines.Add(routine);
        }

        private static void RunUpdateMicroCoroutines()
        {
            if (_instance == null)
            {
                return;
            }

            var routines = _instance._updateMicroCoroutines;
            foreach (var routine in routines.ToArray())
            {
                bool running;
                try
                {
                    running = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    running = false;
                }

                if (!running)
                {
                    routines.Remove(routine);
                }
            }
        }
    }
}
