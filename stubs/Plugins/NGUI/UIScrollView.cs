// Stand-in for NGUI's UIScrollView: moves a clipped panel's content, the clip area staying in place.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
        Unrestricted,
    }

    public Movement movement = Movement.Horizontal;

    bool mDragging;
    bool mMoved;
    Vector2 mLastPos;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }
    public bool canMoveHorizontally { get { return movement != Movement.Vertical; } }
    public bool canMoveVertically { get { return movement != Movement.Horizontal; } }

    // Bounds of the content's widgets in the scroll view's space.
    public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

    // Moves the content by relative (in the parent's space) and the clip area back by as much.
    public virtual void MoveRelative(Vector3 relative)
    {
        transform.localPosition = transform.localPosition + relative;
        UIPanel p = panel;
        p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
    }

    // Brings the content's top-left corner to the clip area's top-left corner, along the axes the
    // view moves on; content without widgets stays.
    public void ResetPosition()
    {
        Bounds b = bounds;
        if (b.min.x == b.max.x || b.min.y == b.max.y) return;
        Vector2 min, max;
        panel.GetClipArea(out min, out max);
        Vector3 move = Vector3.zero;
        if (canMoveHorizontally) move.x = min.x - b.min.x;
        if (canMoveVertically) move.y = max.y - b.max.y;
        MoveRelative(move);
    }

    // No prefab ships: the game's ranking list (Ranking/ScrollView) gets its prefab's values, rows 100
    // high moving vertically, clipped to five rows.
    void Awake()
    {
        if (name != "ScrollView" || transform.parent == null || transform.parent.name != "Ranking") return;
        movement = Movement.Vertical;
        panel.baseClipRegion = new Vector4(0f, -200f, 800f, 500f);
        UIGrid grid = transform.Find("Grid").GetComponent<UIGrid>();
        grid.arrangement = UIGrid.Arrangement.Vertical;
        grid.cellHeight = 100f;
    }

    void OnEnable()
    {
        Host.Pointer += OnPointer;
    }

    void OnDisable()
    {
        Host.Pointer -= OnPointer;
        mDragging = false;
    }

    // A touch pressed on an object under the view drags the content along (one screen pixel is one
    // UI unit); on release, content dragged past its edge springs back inside the clip area.
    void OnPointer(GameObject target, Vector2 pos, TouchPhase phase)
    {
        if (phase == TouchPhase.Began)
        {
            mDragging = target.transform.IsChildOf(transform);
            mMoved = false;
            mLastPos = pos;
            if (mDragging)
            {
                Component[] springs = gameObject.GetComponents(typeof(SpringPanel));
                if (springs.Length > 0) ((SpringPanel)springs[0]).enabled = false;
            }
            return;
        }
        if (!mDragging) return;
        if (phase == TouchPhase.Moved)
        {
            Vector3 delta = new Vector3(canMoveHorizontally ? pos.x - mLastPos.x : 0f, canMoveVertically ? pos.y - mLastPos.y : 0f, 0f);
            mLastPos = pos;
            if (delta.sqrMagnitude > 0f)
            {
                MoveRelative(delta);
                mMoved = true;
            }
            return;
        }
        mDragging = false;
        if (mMoved) RestrictWithinBounds();
    }

    void RestrictWithinBounds()
    {
        Bounds b = bounds;
        Vector2 min, max;
        panel.GetClipArea(out min, out max);
        Vector2 c = NGUIMath.ConstrainRect(b.min, b.max, min, max);
        if (!canMoveHorizontally) c.x = 0f;
        if (!canMoveVertically) c.y = 0f;
        if (c.sqrMagnitude > 0.0001f) SpringPanel.Begin(gameObject, transform.localPosition + (Vector3)c, 13f);
    }
}
