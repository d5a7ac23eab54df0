// Stand-in for NGUI's UIRect: the base of widgets and panels, carrying alpha down the hierarchy.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }

    // The alpha drawn: this rect's alpha times the final alpha of the nearest rect above it, so a
    // panel's alpha applies to everything beneath it.
    public float finalAlpha
    {
        get
        {
            UIRect parent = FindAbove<UIRect>(transform.parent);
            return parent != null ? parent.finalAlpha * alpha : alpha;
        }
    }

    // Anchors are not kept by the stand-in, so there is nothing to update.
    public void ResetAndUpdateAnchors()
    {
    }

    // The nearest T at t or above it, among the components that exist (no placeholder is made).
    internal static T FindAbove<T>(Transform t) where T : Component
    {
        for (; t != null; t = t.parent)
        {
            Component[] found = t.gameObject.GetComponents(typeof(T));
            if (found.Length > 0) return (T)found[0];
        }
        return null;
    }
}
