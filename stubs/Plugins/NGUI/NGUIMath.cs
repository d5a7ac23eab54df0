// Stand-in for NGUI's NGUIMath: widget bounds and rectangle constraints.
using System;
using UnityEngine;

public static class NGUIMath
{
    // Bounds of the active widgets at and under content, in relativeTo's local space; zero at the
    // origin when there is none.
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        bool isSet = false;
        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;
        foreach (UIWidget w in content.gameObject.GetComponentsInChildren<UIWidget>(false))
        {
            if (!w.enabled) continue;
            Transform wt = w.transform;
            foreach (Vector3 corner in w.localCorners)
            {
                Vector3 v = relativeTo.InverseTransformPoint(wt.TransformPoint(corner));
                if (!isSet)
                {
                    min = v;
                    max = v;
                    isSet = true;
                    continue;
                }
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
        }
        if (!isSet) return new Bounds(Vector3.zero, Vector3.zero);
        return new Bounds((min + max) * 0.5f, max - min);
    }

    // The offset that moves the rect inside the area; an area smaller than the rect is first
    // widened to the rect's size on both sides.
    public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
    {
        Vector2 offset = Vector2.zero;
        float excessX = (maxRect.x - minRect.x) - (maxArea.x - minArea.x);
        float excessY = (maxRect.y - minRect.y) - (maxArea.y - minArea.y);
        if (excessX > 0f)
        {
            minArea.x -= excessX;
            maxArea.x += excessX;
        }
        if (excessY > 0f)
        {
            minArea.y -= excessY;
            maxArea.y += excessY;
        }
        if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
        if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
        if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
        if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;
        return offset;
    }
}
