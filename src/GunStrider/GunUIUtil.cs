/*
 * Shared NGUI helpers: static toggles and a layer setter, a scroll view that fills its grid by
 * cloning a template item, and small lists that switch, toggle or scale groups of objects.
 * GunScrollView keeps the grid's first child as a hidden template and clones it for each item. It
 * then repositions the grid and resets the scroll once per call. ScrollTo computes a panel offset
 * that brings an item inside the clip area. GunRadioUI activates only the chosen entry, while the
 * GunUIItemList types toggle or scale their entries together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IxriVo;

namespace GunStrider
{
    public class GunUIUtil
    {
        /// <summary>
        /// ScaleTabLabel applies this scale to the selected tab. It is a shared mutable static, so
        /// changing it affects every list.
        /// </summary>
        public static Vector3 TabLabelScaler = new Vector3(1.2f, 1.2f, 1f); 

        public static void SetActive(bool active, params GameObject[] goList)
        {
            for (int i = 0; i < goList.Length; ++i)
            {
                goList[i].SetActive(active);
            }
        }
        /// <summary>
        /// Acts on each component's GameObject.
        /// </summary>
        public static void SetActive(bool active, params Component[] compList)
        {
            for (int i = 0; i < compList.Length; ++i)
            {
                compList[i].gameObject.SetActive(active);
            }
        }

        public static void SetLobbyLayer(GameObject go)
        {
            // Moves the object and its children onto the "Lobby3D" layer.
            go.SetLayerRecusively(LayerMask.NameToLayer("Lobby3D"));
        }
    }

    public class GunScrollView
    {
        protected UIScrollView mScroll;
        protected UIGrid mGrid;
        protected Transform mGridTm;
        protected GameObject mItemPrefab;


        public GunScrollView(GameObject go, string path)
        {
            mScroll = go.FindChild<UIScrollView>(path);
            // The grid must have at least one child, because its first child becomes the disabled
            // template. hideInactive keeps that template out of the layout while it stays in the
            // grid.
            mGrid = mScroll.FindChild<UIGrid>("Grid");
            mGrid.hideInactive = true;
            mGridTm = mGrid.transform;
            mItemPrefab = mGridTm.GetChild(0).gameObject;
            mItemPrefab.SetActive(false);

            UIPanel panel = mScroll.GetComponent<UIPanel>();
            panel.ResetAndUpdateAnchors();
        }

        /// <summary>
        /// Each clone is activated before the callback and parented after it, keeping its local
        /// transform. The index restarts at 0 on each call rather than continuing after existing
        /// items. The layout and scroll reset happen once after the loop.
        /// </summary>
        public void Add<T>(IEnumerable<T> data, Action<int, T, GameObject> fillItemDataAction)
        {
            int index = 0;
            foreach (T itemData in data)
            {
                GameObject itemObj = GameObject.Instantiate(mItemPrefab);
                itemObj.SetActive(true);

                fillItemDataAction(index++, itemData, itemObj);

                itemObj.transform.SetParent(mGridTm, false);
            }

            mGrid.Reposition();
            mScroll.ResetPosition();
        }

        /// <summary>
        /// Follows the same flow for count clones, and a count of zero or less adds nothing.
        /// </summary>
        public void Add(int count, Action<int, GameObject> fillItemDataAction)
        {
            for (int i = 0; i < count; ++i)
            {
                GameObject itemObj = GameObject.Instantiate(mItemPrefab);
                itemObj.SetActive(true);

                fillItemDataAction(i, itemObj);
                itemObj.transform.SetParent(mGridTm, false);
            }

            mGrid.Reposition();
            mScroll.ResetPosition();
        }

        /// <summary>
        /// Repositions the grid and resets the scroll on every call, so adding many items through
        /// Add is cheaper.
        /// </summary>
        public GameObject AddItem()
        {
            GameObject itemObj = GameObject.Instantiate(mItemPrefab);
            itemObj.SetActive(true);

            itemObj.transform.SetParent(mGridTm, false);

            mGrid.Reposition();
            mScroll.ResetPosition();

            return itemObj;
        }

        public void EnsureVisible(GameObject itemObj)
        {
            ScrollTo(itemObj);
        }

        /// <summary>
        /// A ratioFromTop of exactly -1 means no ratio. Any other value first places the item's
        /// center at that fraction between the clip's min and max corners, on both axes.
        /// </summary>
        public void ScrollTo(GameObject itemObj, float ratioFromTop = -1, bool instantly = false)
        {
            if (itemObj == null) return;

            UIPanel panel = mScroll.panel;
            Vector2 min, max;
            panel.GetClipArea(out min, out max);

            Bounds relativeBounds = NGUIMath.CalculateRelativeWidgetBounds(panel.transform, itemObj.transform);
            Vector3 center = relativeBounds.center;
            Vector3 extents = relativeBounds.extents;

            if (ratioFromTop != -1)
            {
                center.x = LMath.Lerp(min.x, max.x, ratioFromTop);
                center.y = LMath.Lerp(min.y, max.y, ratioFromTop);
            }

            // Edges are clamped in turn. With extents.x 50, max.x 200 and center.x 180,
            // imminentRight is 30 and the center moves to 150. Because left and top are checked
            // last, an item larger than the clip ends up aligned to the left and top.
            float imminentRight = center.x + extents.x - max.x;
            if (imminentRight > 0) center.x -= imminentRight;

            float imminentLeft = center.x - extents.x - min.x;
            if (imminentLeft < 0) center.x -= imminentLeft;

            float imminentBottom = center.y - extents.y - min.y;
            if (imminentBottom < 0) center.y -= imminentBottom;

            float imminentTop = center.y + extents.y - max.y;
            if (imminentTop > 0) center.y -= imminentTop;

            Vector3 offset = center - relativeBounds.center;

            if (ratioFromTop != -1)
            {
                // With a ratio, the content bounds are shifted by the offset, and ConstrainRect
                // gives the correction that keeps them in the clip. Then one axis is overridden:
                // the content's top is aligned to the clip's top if it fell below it, or otherwise
                // the content's left edge is aligned to the clip's left.
                Bounds realBounds = mScroll.bounds;
                realBounds.center += offset;
                Vector2 bmin = realBounds.min;
                Vector2 bmax = realBounds.max;
                Vector3 constraint = NGUIMath.ConstrainRect(bmin, bmax, min, max);
                if (bmax.y < max.y)
                {
                    constraint.y = max.y - bmax.y;
                }
                else if (bmin.x > min.x)
                {
                    constraint.x = min.x - bmin.x;
                }
                offset += new Vector3(constraint.x, constraint.y, 0);
            }

            if (!mScroll.canMoveHorizontally) offset.x = 0f;
            if (!mScroll.canMoveVertically) offset.y = 0f;

            // Offsets under about 0.03 units (squared, 0.001) are ignored; the spring strength is
            // 8.
            if (offset.sqrMagnitude > 0.001f)
            {
                if (instantly)
                {
                    mScroll.MoveRelative(offset);
                }
                else
                {
                    SpringPanel.Begin(panel.gameObject, panel.transform.localPosition + offset, 8f);
                }
            }
        }

        public void Clear()
        {
            // Walks children from the end so detaching does not shift the indices still to be
            // visited, and keeps the template. Each item is detached before being destroyed, so
            // the Reposition below no longer lays it out.
            for (int i = mGridTm.childCount - 1; i >= 0; --i)
            {
                var go = mGridTm.GetChild(i).gameObject;
                if (go == mItemPrefab) continue;
                go.transform.parent = null;
                LExtenstion.Destroy(go);
            }

            mGrid.Reposition();
            mScroll.ResetPosition();
        }

    }

    public class GunRadioUI
    {
        List<GameObject> mUIList;
        GameObject mActive;

        public GunRadioUI(params GameObject[] uiList)
        {
            mUIList = new List<GameObject>(uiList);
        }

        public GunRadioUI(GameObject parent, params string[] pathList)
        {
            mUIList = new List<GameObject>(pathList.Length);
            for (int i = 0; i < pathList.Length; ++i)
            {
                mUIList.Add(parent.FindChild(pathList[i]));
            }
        }

        public GameObject Active { get { return mActive; } }

        public GameObject Change(int index)
        {
            // An index out of range returns null and touches no object.
            if (index < 0 || mUIList.Count <= index) return null;
            return Change(mUIList[index]);
        }

        public GameObject Change(GameObject active)
        {
            // An empty list returns null and keeps the previous Active. An object not in the list
            // is still stored as Active, and then every entry is deactivated. Null entries are
            // skipped.
            if (mUIList.Count == 0) return null;

            mActive = active;
            for (int i = 0; i < mUIList.Count; ++i)
            {
                var go = mUIList[i];
                if (go != null) go.SetActive(go == mActive);
            }


            return mActive;
        }

        public GameObject this[int index]
        {
            get
            {
                return mUIList[index];
            }
        }

        public int ActiveIndex
        {
            get
            {
                // Returns the position of Active in the list, or -1 when it is not there.
                for (int i = 0; i < mUIList.Count; ++i)
                {
                    if (mUIList[i] == mActive) return i;
                }
                return -1;
            }
        }
    }
    
    public class GunUIItemList
    {
        List<GameObject> mUIList;

        public GunUIItemList(params GameObject[] uiList)
        {
            mUIList = new List<GameObject>(uiList);
        }

        public GunUIItemList(GameObject parent, params string[] pathList)
        {
            mUIList = new List<GameObject>(pathList.Length);
            for (int i = 0; i < pathList.Length; ++i)
            {
                mUIList.Add(parent.FindChild(pathList[i]));
            }
        }

        public GameObject this[int index]
        {
            get
            {
                return mUIList[index];
            }
        }

        public void SetActive(bool active)
        {
            for (int i = 0; i < mUIList.Count; ++i)
            {
                mUIList[i].SetActive(active);
            }
        }

        public void ScaleTabLabel(int index)
        {
            for (int i = 0; i < mUIList.Count; ++i)
            {
                // The entry at index gets TabLabelScaler and all others get unit scale. Index 1 of
                // three tabs scales only the second, and an index out of range resets them all.
                mUIList[i].transform.localScale = index != i ? Vector3.one : GunUIUtil.TabLabelScaler;
            }
        }
    }

    /// <summary>
    /// Looks up each path as a T component and toggles the GameObjects that own them.
    /// </summary>
    public class GunUIItemList<T> where T : Component
    {
        List<T> mUIList;

        public GunUIItemList(GameObject parent, params string[] pathList)
        {
            mUIList = new List<T>(pathList.Length);
            for (int i = 0; i < pathList.Length; ++i)
            {
                mUIList.Add(parent.FindChild<T>(pathList[i]));
            }
        }

        public T this[int index]
        {
            get
            {
                return mUIList[index];
            }
        }

        public void SetActive(bool active)
        {
            for (int i = 0; i < mUIList.Count; ++i)
            {
                var comp = mUIList[i];
                comp.gameObject.SetActive(active);
            }
        }

    }
}
