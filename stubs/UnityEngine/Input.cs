// Stand-in for UnityEngine (engine core): Input as the host sets it (mouse, buttons, axes, touches).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly Dictionary<string, bool> Buttons = new Dictionary<string, bool>();
        private static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        private static Touch[] _touches = new Touch[0];
        private static bool _leftDown;

        public static Vector3 mousePosition { get; private set; }

        public static int touchCount
        {
            get { return _touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return _touches[index];
        }

        // "Fire1" is also the left mouse button.
        public static bool GetButton(string buttonName)
        {
            // A button that was never set reads false in this stub, while Unity throws for a name
            // missing from its input settings.
            return (buttonName == "Fire1" && _leftDown) || (Buttons.TryGetValue(buttonName, out var down) && down);
        }

        public static float GetAxis(string axisName)
        {
            // An axis that was never set reads 0 in this stub, while Unity throws for a name
            // missing from its input settings.
            return Axes.TryGetValue(axisName, out var value) ? value : 0f;
        }

        // Host side: the pointer position in screen pixels and whether the left button is held.
        public static void HostSetMouse(Vector3 position, bool leftDown)
        {
            mousePosition = position;
            _leftDown = leftDown;
        }

        // Host side: a virtual button such as "Fire3".
        public static void HostSetButton(string buttonName, bool down)
        {
            Buttons[buttonName] = down;
        }

        // Host side: an axis such as "Mouse ScrollWheel" (kept until set again).
        public static void HostSetAxis(string axisName, float value)
        {
            Axes[axisName] = value;
        }

        // Host side: the touches of this frame.
        public static void HostSetTouches(params Touch[] touches)
        {
            _touches = touches ?? new Touch[0];
        }

        internal static void Reset()
        {
            Buttons.Clear();
            Axes.Clear();
            _touches = new Touch[0];
            _leftDown = false;
            mousePosition = Vector3.zero;
        }
    }
}
