// Host API of the engine stand-in (not part of Unity): the start program (example/) and the tests drive the
// player loop and feed input through it. A frame is 1/60 s of game time scaled by Time.timeScale; per frame:
// Start, Update, coroutines, LateUpdate, OnGUI, end-of-frame coroutines, destroys (Awake/OnEnable run on AddComponent).
// FeedTouch/Touch/Drag/PressKey/Click run the frames they need; Click delivers OnPress(true), OnPress(false), OnClick to
// the object's components as NGUI's UICamera does, and raises Pointer first so the NGUI stand-in can follow.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Host
    {
        public const float FrameTime = 1f / 60f;

        // Set by Application.Quit: the host's loop ends; RunFrames/RunSeconds stop early.
        public static bool QuitRequested { get { return Application.sQuit; } }

        // The last exception logged through Debug.LogException (a script's exception is logged and the loop goes
        // on, as in Unity).
        public static Exception LastException;

        // The object and screen position of the touch or click being delivered, and its phase
        // (Began = press, Moved = drag, Ended = release); raised before the messages.
        public static event Action<GameObject, Vector2, TouchPhase> Pointer;
        public static GameObject PointerTarget { get; private set; }
        public static Vector2 PointerPosition { get; private set; }

        // What OnGUI drew with GUI.Label in the last frame.
        public static readonly List<(Rect position, string text, GUIStyle style)> GuiLabels = new List<(Rect, string, GUIStyle)>();

        static readonly List<Touch> sNextTouches = new List<Touch>();
        static readonly HashSet<KeyCode> sNextKeys = new HashSet<KeyCode>();

        // The scene's root objects, in creation order (for listing the scene).
        public static GameObject[] Roots()
        {
            return PlayerLoop.sObjects.FindAll(go => !go.mDestroyed && !go.mAsset && go.transform.parent == null).ToArray();
        }

        // One frame, with the input fed for it.
        public static void Step()
        {
            Input.sTouches = sNextTouches.ToArray();
            Input.sKeysDown.Clear();
            Input.sKeysDown.UnionWith(sNextKeys);
            sNextTouches.Clear();
            sNextKeys.Clear();
            Time.Advance(FrameTime);
            PlayerLoop.RunFrame();
        }

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; ++i) { Step(); }
        }

        // Seconds of unscaled game time (a slowed game still gets 60 frames a second).
        public static void RunSeconds(float seconds) { RunFrames((int)Math.Round(seconds / FrameTime)); }

        // A touch held still for the given time: Began, Stationary frames, Ended.
        public static void Touch(Vector2 position, float seconds = 0f)
        {
            FeedTouch(position, Vector2.zero, TouchPhase.Began);
            for (int i = (int)Math.Round(seconds / FrameTime); i > 0; --i) { FeedTouch(position, Vector2.zero, TouchPhase.Stationary); }
            FeedTouch(position, Vector2.zero, TouchPhase.Ended);
        }

        // A touch moving from one point to another; with a target, NGUI's drag messages go to it as well
        // (OnPress(true), OnDragStart, OnDrag(delta) each frame, OnDragEnd, OnPress(false)).
        public static void Drag(Vector2 from, Vector2 to, float seconds = 0.25f, GameObject target = null)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            Deliver(target, from, TouchPhase.Began, "OnPress", true);
            FeedTouch(from, Vector2.zero, TouchPhase.Began);
            Vector2 last = from;
            for (int i = 1; i <= frames; ++i)
            {
                Vector2 pos = from + (to - from) * ((float)i / frames);
                if (i == 1) { Deliver(target, pos, TouchPhase.Moved, "OnDragStart", null); }
                Deliver(target, pos, TouchPhase.Moved, "OnDrag", pos - last);
                FeedTouch(pos, pos - last, TouchPhase.Moved);
                last = pos;
            }
            Deliver(target, to, TouchPhase.Ended, "OnDragEnd", null);
            Deliver(target, to, TouchPhase.Ended, "OnPress", false);
            FeedTouch(to, Vector2.zero, TouchPhase.Ended);
        }

        // A key down for one frame (Input.GetKeyDown sees it during that frame).
        public static void PressKey(KeyCode key)
        {
            sNextKeys.Add(key);
            Step();
        }

        // A click on an object as NGUI delivers it: OnPress(true) in one frame, OnPress(false) and OnClick in the next.
        public static void Click(GameObject target, Vector2 position = default(Vector2))
        {
            Deliver(target, position, TouchPhase.Began, "OnPress", true);
            Step();
            Deliver(target, position, TouchPhase.Ended, "OnPress", false);
            Deliver(target, position, TouchPhase.Ended, "OnClick", null);
            Step();
        }

        // The application going to the background (true) and back (false): OnApplicationPause.
        public static void Pause(bool paused)
        {
            foreach (var b in PlayerLoop.sBehaviours.ToArray())
            {
                if (b.isActiveAndEnabled) { PlayerLoop.Call(b, "OnApplicationPause", paused, true); }
            }
        }

        // For tests: destroys every object, restarts time, clears the Quit flag, input and loaded resources,
        // and reloads PlayerPrefs from their file.
        public static void Reset()
        {
            foreach (var go in PlayerLoop.sObjects.ToArray())
            {
                if (!go.mDestroyed && go.transform.parent == null) { PlayerLoop.DestroyNow(go); }
            }
            PlayerLoop.sObjects.Clear();
            PlayerLoop.sBehaviours.Clear();
            PlayerLoop.sCoroutines.Clear();
            PlayerLoop.sDestroyQueue.Clear();
            Time.Reset();
            Application.sQuit = false;
            sNextTouches.Clear();
            sNextKeys.Clear();
            Input.sTouches = new Touch[0];
            Input.sKeysDown.Clear();
            GuiLabels.Clear();
            Resources.sCache.Clear();
            PlayerPrefs.sValues = null;
            LastException = null;
            PointerTarget = null;
        }

        // One frame with one touch in the given phase (a Began touch also presses mouse button 0).
        public static void FeedTouch(Vector2 position, Vector2 delta, TouchPhase phase)
        {
            sNextTouches.Add(new Touch { fingerId = 0, position = position, deltaPosition = delta, phase = phase });
            Step();
        }

        static void Deliver(GameObject target, Vector2 position, TouchPhase phase, string message, object value)
        {
            if (target == null) { return; }
            PointerTarget = target;
            PointerPosition = position;
            if (Pointer != null) { Pointer(target, position, phase); }
            target.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
        }
    }
}
