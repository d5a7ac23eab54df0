/*
 * Base for UI layers. Close removes the layer from the UI manager, then either destroys it at once
 * or first fades Panel alpha out over 0.2s, and static helpers bind buttons, labels and sprites
 * found under a child path.
 */
using UnityEngine;
using UnityEngine.UI;

using IxriVo;

namespace GunStrider
{
    public abstract class GunUIBase : MonoBehaviour
    {
		public UIPanel Panel;
		
		// 継承時に使用可能
		public virtual void Init()
		{
		}
		
		public virtual bool FullScreenUI
		{
			get{ return true; }
		}
		
		public virtual void Close(bool immediate = false)
		{
			Gun.UIManager.RemoveLayer(this, immediate);
			
			if (!immediate) {
				SetVisible(false, 0.2f, delegate{ LExtenstion.Destroy(gameObject); });
			} else {
				LExtenstion.Destroy(gameObject);
			}
		}

		public virtual void LocalizeDynamic() {}  // 言語切り替え時に動的に生成されたUI要素の言語対応 (継承先で実装すること)
		public virtual void LocalizeStatic() {Gun.UIManager.Localize(this);}  // 静的UI要素の言語対応
		
        public virtual void OnBackButton()
        {
            Gun.Assets.UISound2.Play();  // 戻る操作はキャンセルを兼ねるので り んこ〜ん!
            Close();
        }
		
		public virtual void OnAccountUpdated(GunAccount prevAccount) {}  // Accountに通信由来の動作があり、それに伴って表示を変更すべき場合はオーバーライドする
		
		public void ButtonAction(string path, System.Action action)
		{
			ButtonAction(gameObject, path, action);
		}
		
		/// <summary>
		/// Tries a Button first and falls back to a UIButton; existing handlers are cleared, so
		/// each call replaces the action, and a missing path does nothing.
		/// </summary>
		public static void ButtonAction(GameObject baseObj, string path, System.Action action)
		{
			var button = baseObj.FindChild<Button>(path);
			if (button != null)
			{
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(()=>{
					action();
				});
				return;
			}
			
			var uiButton = baseObj.FindChild<UIButton>(path);
			if (uiButton != null)
			{
				uiButton.onClick.Clear();
				uiButton.onClick.Add(new EventDelegate(()=>{
					action();
				}));
			}
		}
		
		/// <summary>
		/// A missing path or missing UILabel leaves everything unchanged; color is applied only
		/// when given.
		/// </summary>
		public static void SetLabel(GameObject baseObj, string path, string text, Color? color=null)
		{
			var obj = baseObj.FindChild(path);
			if (obj != null)
			{
				SetLabel(obj, text, color);
			}
		}
		
		public static void SetLabel(GameObject uiObj, string text, Color? color=null)
		{
			var label = uiObj.GetComponent<UILabel>();
			if (label != null)
			{
				label.text = text;
				if (color.HasValue) label.color = color.Value; 
			}
		}
		
		public void EnableColliders(bool enabled)
		{
			var colliders = gameObject.GetComponentsInChildren<Collider>();
			foreach(var coll in colliders)
			{
				coll.enabled = enabled;
			}
		}
		
		/// <summary>
		/// Fades from the current alpha; Close uses onFinish to destroy the object after the fade.
		/// </summary>
		public void SetVisible(bool visible, float duration=0f, System.Action onFinish=null)
		{
			this.FloatLerp(
				Panel.alpha,
				visible ? 1f : 0f,
				duration,
				delegate(float f){
					Panel.alpha = f;
				},
				onFinish);
		}
		
		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}
		
		/// <summary>
		/// Returns true only when the sprite exists in its atlas; otherwise the sprite is left
		/// untouched.
		/// </summary>
		public static bool SetSprite(GameObject baseObj, string path, string spriteName)
		{
			var obj = baseObj.FindChild<UISprite>(path);
			if (obj != null)
			{
				var sprite = obj.atlas.GetSprite(spriteName);
				if (sprite != null)
				{
					obj.spriteName = spriteName;
					return true;
				}
			}
			return false;
		}
    }
}
