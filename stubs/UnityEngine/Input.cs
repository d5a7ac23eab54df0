// Stand-in for UnityEngine.Input: the touches, mouse button and keys of the current frame, fed by the host
// (Host.cs); a touch also presses mouse button 0, as Unity simulates the mouse from touches.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static Touch[] sTouches = new Touch[0];
        internal static readonly HashSet<KeyCode> sKeysDown = new HashSet<KeyCode>();

        public static int touchCount { get { return sTouches.Length; } }
        public static Touch GetTouch(int index) { return sTouches[index]; }
        public static bool GetKeyDown(KeyCode key) { return sKeysDown.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return button == 0 && sTouches.Length > 0 && sTouches[0].phase == TouchPhase.Began; }
        public static Vector3 mousePosition { get { return sTouches.Length > 0 ? (Vector3)sTouches[0].position : Vector3.zero; } }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum KeyCode { None = 0, Escape = 27 }
}
