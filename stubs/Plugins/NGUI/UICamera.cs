// Stand-in for NGUI's UICamera: the touch that NGUI's events are being sent for (the engine host's pointer).
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        // Screen position in pixels.
        public Vector2 pos;
    }

    public static MouseOrTouch currentTouch { get { return new MouseOrTouch { pos = Host.PointerPosition }; } }
}
