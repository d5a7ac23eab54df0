// Stand-in for NGUI's UIWidget: a rectangle with colour, alpha, depth, size and pivot; draws nothing.
using System;
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    Color mColor = Color.white;
    Pivot mPivot = Pivot.Center;
    int mWidth = 100;
    int mHeight = 100;
    int mDepth;

    public Color color { get { return mColor; } set { mColor = value; } }
    public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public int width { get { return mWidth; } set { mWidth = value; } }
    public int height { get { return mHeight; } set { mHeight = value; } }

    // Sets the pivot without moving the widget's transform.
    public Pivot rawPivot { get { return mPivot; } set { mPivot = value; } }

    public virtual Texture mainTexture
    {
        get { return null; }
        set { throw new NotImplementedException(GetType() + " has no main texture to set"); }
    }

    // The panel the widget is drawn by: the nearest one at or above it.
    public UIPanel panel { get { return FindAbove<UIPanel>(transform); } }

    // Drawn: enabled and active, not transparent, and overlapping the clip area of every clipping
    // panel above it.
    public bool isVisible
    {
        get
        {
            if (!enabled || !gameObject.activeInHierarchy || finalAlpha < 0.001f) return false;
            for (UIPanel p = panel; p != null; p = FindAbove<UIPanel>(p.transform.parent))
            {
                if (p.hasClipping && !p.Overlaps(this)) return false;
            }
            return true;
        }
    }

    // Corners in the widget's own space (bottom-left, top-left, top-right, bottom-right); the
    // pivot is the point at the transform's origin.
    internal Vector3[] localCorners
    {
        get
        {
            float x0 = -((int)mPivot % 3) * 0.5f * mWidth;
            float y0 = -(1f - ((int)mPivot / 3) * 0.5f) * mHeight;
            float x1 = x0 + mWidth;
            float y1 = y0 + mHeight;
            return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
        }
    }

    // Fits the object's BoxCollider (if it has one) to the widget's rectangle, keeping its depth.
    public void ResizeCollider()
    {
        if (!enabled || !gameObject.activeInHierarchy) return;
        Component[] boxes = gameObject.GetComponents(typeof(BoxCollider));
        if (boxes.Length == 0) return;
        BoxCollider box = (BoxCollider)boxes[0];
        Vector3[] c = localCorners;
        box.center = new Vector3((c[0].x + c[2].x) * 0.5f, (c[0].y + c[2].y) * 0.5f, box.center.z);
        box.size = new Vector3(mWidth, mHeight, box.size.z);
    }
}
