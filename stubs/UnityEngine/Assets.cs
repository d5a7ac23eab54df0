// Stand-in for UnityEngine's plain assets and effects: TextAsset, Font, ParticleSystem, and the immediate-mode GUI
// (draws nothing; the frame's labels are kept in Host.GuiLabels).
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text = "";
    }

    public class Font : Object
    {
    }

    // No particle is simulated.
    public class ParticleSystem : Component
    {
        public float playbackSpeed = 1f;
        public void Play(bool withChildren) { }
        public void Stop(bool withChildren) { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t, bool withChildren, bool restart) { }
    }

    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum TextClipping { Overflow = 0, Clip = 1 }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
        public TextAnchor alignment;
        public TextClipping clipping;
    }

    public class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Host.GuiLabels.Add((position, text, style));
        }
    }
}
