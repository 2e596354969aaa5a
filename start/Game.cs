using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using BestHTTP;
using LastHero.Network;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LastHero.Start
{
    // The running game as the host drives it: boot, frames, the player's input, and what the screen shows.
    public sealed class Game
    {
        /// <summary>
        /// Game time per frame: Wait(1) runs 30 frames, and WaitUntil's default 30 s runs at most
        /// 900.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        public readonly List<string> Log = new List<string>();

        Game()
        {
            Application.logMessageReceived += (condition, stack, type) =>
            {
                lock (Log)
                {
                    // Kept as type then text, e.g. "Warning: some text".
                    Log.Add(type + ": " + condition);
                }
            };
        }

        // Loads scene Begin against the config service at configUrl, as the player starts the app.
        public static Game Boot(string configUrl, string dataPath = null)
        {
            PlayerLoop.Reset();
            if (dataPath != null)
            {
                PlayerLoop.DataPath = dataPath;
            }
            System.IO.Directory.CreateDirectory(PlayerLoop.DataPath);
            NetworkConfigManager.ConfigUrl = configUrl;
            // Prefabs and every scene builder are registered before LoadScene builds Begin with
            // them.
            Prefabs.Clear();
            PalacePrefabs.Register();
            MapPrefabs.Register();
            WarcampPrefabs.Register();
            Match3Prefabs.Register();
            Content.Load();
            SceneManager.RegisterBuilder("Begin", BeginScene.Build);
            SceneManager.RegisterBuilder("TransitionScene", () => { });
            SceneManager.RegisterBuilder("PalaceScene", PalaceScene.Build);
            SceneManager.RegisterBuilder("MapScene", MapScene.Build);
            SceneManager.RegisterBuilder("WarcampScene", WarcampScene.Build);
            SceneManager.RegisterBuilder("Match3Scene", Match3Scene.Build);
            // Made only now, so messages logged while the content loads above are not in Log.
            var game = new Game();
            SceneManager.LoadScene("Begin");
            // One frame, so Begin has run its first frame when Boot returns.
            game.Frames(1);
            return game;
        }

        public void Frames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                PlayerLoop.RunFrame(FrameTime);
                Thread.Sleep(1);
                // the server answers within a frame of game time, however long it takes in real time
                var waited = System.Diagnostics.Stopwatch.StartNew();
                // After 5 s of real time it gives up, and the next frame runs with the request
                // still open.
                while (HTTPRequest.InFlight > 0 && waited.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(1);
                }
            }
        }

        public void Wait(float seconds)
        {
            Frames(Mathf.CeilToInt(seconds / FrameTime));
        }

        // Runs frames until the condition holds, at most the given game seconds.
        public bool WaitUntil(Func<bool> condition, float seconds = 30f)
        {
            // Checked before each frame and once after the last; false only if it still fails
            // then.
            for (var frames = Mathf.CeilToInt(seconds / FrameTime); frames > 0; frames--)
            {
                if (condition())
                {
                    return true;
                }
                Frames(1);
            }
            return condition();
        }

        public static GameObject Find(string name)
        {
            // Null when no active object has that name.
            return Named(name).FirstOrDefault();
        }

        // The active objects of that name, in the order they stand in the hierarchy, as a list shows them.
        static List<GameObject> Named(string name)
        {
            return Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)
                .SelectMany(root => root.GetComponentsInChildren<Transform>()).Where(t => t.name == name).Select(t => t.gameObject).ToList();
        }

        // Taps the nth active object of that name (1 the first): its click handlers, else a press and release at its place on screen.
        public void Tap(string name, int n = 1)
        {
            var named = Named(name);
            // An n below 1 or above the count throws.
            Tap(n >= 1 && n <= named.Count ? named[n - 1] : throw new ArgumentException("Nothing named " + name + (n > 1 ? " " + n : "") + " is on screen"));
        }

        // Taps one object of several alike (an entry of a list).
        public void Tap(GameObject go)
        {
            if (!Reachable(go))
            {
                throw new ArgumentException(go.name + " can't be reached: the tutorial's blocker is over it, or its colliders are off");
            }
            var handlers = go.GetComponents<IPointerClickHandler>();
            if (handlers.Length > 0)
            {
                // Every click handler on the object gets the same event, placed at its screen
                // point.
                var data = new PointerEventData(EventSystem.current) { position = ScreenPoint(go.transform.position) };
                foreach (var handler in handlers)
                {
                    // As the event system does, an exception in a click handler is logged and the game goes on.
                    try
                    {
                        handler.OnPointerClick(data);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            else
            {
                var point = ScreenPoint(go.transform.position);
                Press(point.x, point.y);
                Frames(1);
                Release(point.x, point.y);
            }
            // One more frame, so what the tap started has run before the caller looks.
            Frames(1);
        }

        // The tutorial's blocker panel takes the pointer before the world does.
        public void Press(float x, float y)
        {
            // While blocked, world input never sees the mouse; only reachable handlers get the
            // press.
            if (!Blocked())
            {
                Input.HostSetMouse(new Vector3(x, y), true);
            }
            Pointer<IPointerDownHandler>(x, y, (handler, data) => handler.OnPointerDown(data));
            Frames(1);
        }

        public void Move(float x, float y)
        {
            if (!Blocked())
            {
                Input.HostSetMouse(new Vector3(x, y), true);
            }
            Frames(1);
        }

        // One frame of the mouse wheel.
        public void Scroll(float delta)
        {
            if (!Blocked())
            {
                Input.HostSetAxis("Mouse ScrollWheel", delta);
            }
            Frames(1);
            // Back to zero, so the wheel turns for one frame only.
            Input.HostSetAxis("Mouse ScrollWheel", 0f);
        }

        public void Release(float x, float y)
        {
            // Always sets the mouse up, even while blocked, so no earlier press stays held.
            Input.HostSetMouse(new Vector3(x, y), false);
            Pointer<IPointerUpHandler>(x, y, (handler, data) => handler.OnPointerUp(data));
            Frames(1);
        }

        // The event system's press and release: with no raycasts in the stand-in, every pointer handler on screen gets them.
        static void Pointer<T>(float x, float y, Action<T, PointerEventData> send)
        {
            var data = new PointerEventData(EventSystem.current) { position = new Vector2(x, y) };
            // Inactive objects are never found, so their handlers get nothing.
            foreach (var handler in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b is T && Reachable(b.gameObject)).Cast<T>())
            {
                try
                {
                    send(handler, data);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // What the engine's raycast reaches: while the tutorial's blocker panel is up, only what is drawn over it (the tutorial's
        // own hint copy and the dialog window); never an object whose own 2D colliders are all switched off (a room has none: it is
        // reached at its point whatever the bags lying in it do).
        static bool Reachable(GameObject go)
        {
            var colliders = go.GetComponents<Collider2D>();
            return (!Blocked() || go.transform.GetComponentInParent<Tutorial.Tutorial>() != null || go.transform.GetComponentInParent<UI.Windows.Dialog.DialogWindow>() != null)
                   && (colliders.Length == 0 || colliders.Any(c => c.enabled));
        }

        static bool Blocked()
        {
            var tutorial = Object.FindObjectOfType<Tutorial.Tutorial>();
            // Throws when a tutorial exists but the value is missing or not a GameObject.
            return tutorial != null && ((GameObject)tutorial.Get("_interactionsBlockerPanel")).activeInHierarchy;
        }

        static Vector3 ScreenPoint(Vector3 world)
        {
            var cam = GameObject.FindGameObjectWithTag("WorldCamera");
            // Without a camera tagged WorldCamera, the world position is taken as the screen
            // point.
            return cam == null ? world : cam.GetComponent<Camera>().WorldToScreenPoint(world);
        }

        // The active windows with their texts, then the other texts on screen.
        public string Screen()
        {
            var text = new StringBuilder();
            // A closed window that stays active (slid off screen) is not shown.
            var windows = Object.FindObjectsOfType<BaseWindow>().Where(w => w.Stage != BaseWindow.ShowStage.Closed).OrderBy(w => w.name).ToList();
            foreach (var window in windows)
            {
                text.AppendLine("[" + window.name + "]");
                foreach (var line in Texts(window.gameObject))
                {
                    text.AppendLine("  " + line);
                }
            }
            // Texts inside any window, closed ones included, never appear under HUD.
            var loose = Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)
                .SelectMany(t => Texts(t.gameObject, true)).ToList();
            if (loose.Count > 0)
            {
                text.AppendLine("[HUD]");
                foreach (var line in loose)
                {
                    text.AppendLine("  " + line);
                }
            }
            return text.ToString();
        }

        // outsideWindows: only the texts that no window holds.
        static IEnumerable<string> Texts(GameObject root, bool outsideWindows = false)
        {
            // Only active texts; TMP texts come before UI Text ones, each as "name: text".
            return root.GetComponentsInChildren<TMP_Text>(false).Where(t => !outsideWindows || t.GetComponentInParent<BaseWindow>() == null).Select(t => t.name + ": " + t.text)
                .Concat(root.GetComponentsInChildren<Text>(false).Where(t => !outsideWindows || t.GetComponentInParent<BaseWindow>() == null).Select(t => t.name + ": " + t.text));
        }
    }
}
