// Stand-in for NGUI's UIPanel: alpha and depth of a layer, and the clip area its widgets are seen through.
using System;
using UnityEngine;

public class UIPanel : UIRect
{
    float mAlpha = 1f;
    int mDepth;

    // Clip rectangle in the panel's space: x, y its centre and z, w its size; a panel without a
    // size clips to the screen and culls nothing.
    public Vector4 baseClipRegion;
    // Shift of the clip rectangle, moved against the panel by scrolling so the clip stays in place.
    public Vector2 clipOffset;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = value < 0f ? 0f : value > 1f ? 1f : value; }
    }

    public int depth { get { return mDepth; } set { mDepth = value; } }

    public bool hasClipping { get { return baseClipRegion.z > 0f && baseClipRegion.w > 0f; } }

    // Corners of the clip area in the panel's space.
    public void GetClipArea(out Vector2 min, out Vector2 max)
    {
        float w = hasClipping ? baseClipRegion.z : Screen.width;
        float h = hasClipping ? baseClipRegion.w : Screen.height;
        float cx = baseClipRegion.x + clipOffset.x;
        float cy = baseClipRegion.y + clipOffset.y;
        min = new Vector2(cx - w * 0.5f, cy - h * 0.5f);
        max = new Vector2(cx + w * 0.5f, cy + h * 0.5f);
    }

    // Whether any part of the widget lies inside the clip area.
    internal bool Overlaps(UIWidget w)
    {
        Vector2 min, max;
        GetClipArea(out min, out max);
        Transform wt = w.transform;
        float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
        foreach (Vector3 corner in w.localCorners)
        {
            Vector3 v = transform.InverseTransformPoint(wt.TransformPoint(corner));
            x0 = Math.Min(x0, v.x);
            y0 = Math.Min(y0, v.y);
            x1 = Math.Max(x1, v.x);
            y1 = Math.Max(y1, v.y);
        }
        return x1 > min.x && x0 < max.x && y1 > min.y && y0 < max.y;
    }
}
