/*
 * Attaches click, press, double-click and drag callbacks to the collider found at a path under a
 * parent object, storing them on a GunClickable component there. The instance methods are
 * Unity-style message receivers matched by name, each forwarding to the stored action or drag
 * handler when one is set. SetAction reuses an existing component, so a later call replaces its
 * click settings, while SetDragAction always adds a new component.
 */
using IxriVo;
using System;
using UnityEngine;

namespace GunStrider
{
	public class GunClickable : MonoBehaviour
	{
		private Action mClickEvent;
		private Action mDoubleClickEvent;
		private bool mActionOnPress;

		private IDragHandler mDragHandler;

		public static void SetAction(GameObject parent, string path, Action action, bool actionOnPress = false, Action doubleClickAction = null)
		{
			// An invalid path targets parent's own collider; when no collider is found the call
			// does nothing.
			Collider collider = path.IsValid() ? parent.FindChild<Collider>(path) : parent.GetComponent<Collider>();
			if(collider != null)
			{
				GunClickable clickable = collider.gameObject.GetOrAddComponent<GunClickable>();
				clickable.mClickEvent = action;
				clickable.mDoubleClickEvent = doubleClickAction;
				clickable.mActionOnPress = actionOnPress;
			}
		}
		public static void SetDragAction(GameObject parent, string path, Action onStart, Action<Vector2> onDrag, Action onEnd)
		{
			SetDragAction(parent, path, new DefaultDragHandler() {
				mOnStart = onStart,
				mOnDrag = onDrag,
				mOnEnd = onEnd,
			});
		}
		public static void SetDragAction(GameObject parent, string path, IDragHandler dragHandler)
		{
			Collider collider = path.IsValid() ? parent.FindChild<Collider>(path) : parent.GetComponent<Collider>();
			if(collider != null)
			{
				GunClickable clickable = collider.gameObject.AddComponent<GunClickable>();
				clickable.mDragHandler = dragHandler;
			}
		}
	
		void OnClick()
		{
			// Depending on mActionOnPress, the click action fires either here or on press-down in
			// OnPress, never both.
			if(mActionOnPress == false && mClickEvent != null)
				mClickEvent();
		}

		void OnDoubleClick()
		{
			if(mDoubleClickEvent != null)
				mDoubleClickEvent();
		}

		void OnPress(bool isPressed)
		{
			if(isPressed && mActionOnPress && mClickEvent != null)
				mClickEvent();
		}
	
		void OnDragStart()
		{
			if(mDragHandler != null)
				mDragHandler.OnStart();
		}
	
		void OnDrag(Vector2 delta)
		{
			if(mDragHandler != null)
				mDragHandler.OnDrag(delta);
		}

		void OnDragEnd()
		{
			if(mDragHandler != null)
				mDragHandler.OnEnd();
		}
	
		private class DefaultDragHandler : IDragHandler
		{
			public Action mOnStart;
			public Action<Vector2> mOnDrag;
			public Action mOnEnd;

			/// <summary>
			/// Each delegate is invoked without a check, so all three passed to SetDragAction must
			/// be non-null.
			/// </summary>
			public void OnStart() { mOnStart(); }
			public void OnDrag(Vector2 delta) { mOnDrag(delta); }
			public void OnEnd() { mOnEnd(); }
		}
	}
}
