/*
 * Shows HP as a row of pooled sprites, one per HP point, plus a label with a level number.
 * SetMaxHp lays out the sprites with colors blended across a green-to-red table, then calls SetHp.
 * SetHp releases the sprites at and above the current HP and restyles the label. Release returns
 * every sprite to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
	public class GunHpGauge : MonoBehaviour
	{
		private const int MaxWidgetWidth = 104;
		private const int Border = 9;

		private int mMaxHp;
		private UILabel mLabel;
		private GunTickScaler mLabelScaler; 
		private Transform mGaugeParent;
		private List<UISprite> mGaugeUnits;

		private static Color[] mUnitColor = new Color[] {
			LUtil.Color("#5EBC02"),
			LUtil.Color("#BCB601"),
			LUtil.Color("#BC4C02"),
			LUtil.Color("#B60706"),
		};
		private static Color[] mLabelColor = new Color[] {
			LUtil.Color("#FFFFFF"),
			LUtil.Color("#FFFF00"),
			LUtil.Color("#FF0000"),
		};

		void Awake()
		{
			this.mLabel = this.gameObject.FindChild<UILabel>("Label");
			this.mLabelScaler = this.mLabel.GetComponent<GunTickScaler>();
			this.mGaugeParent = this.gameObject.FindChild<Transform>("Gauges");
			this.mGaugeUnits = new List<UISprite>();
		}

		/// <summary>
		/// For example, i 2 of 5 with a four-color table gives rate 0.5, table position 1.5, and a
		/// color halfway between entries 1 and 2.
		/// </summary>
		private static Color PickColor(int i, int max, Color[] table)
		{
			if (i <= 0)
			{
				return table[0];
			}
			if (i >= max - 1)
			{
				return table[table.Length - 1];
			}
			var rate = LMath.Saturate((float)i / (max - 1));
			var tableRate = rate * (table.Length - 1);
			var idx = LMath.Floor(tableRate);
			var lpRate = tableRate - idx;
			return Color.Lerp(table[idx], table[idx+1], lpRate);
		}

		public void SetMaxHp(int max, int atk)
		{
			this.mMaxHp = max;
			// With a max of 5, units step 19 apart but are 28 wide, so neighbours overlap by the
			// border.
			var w = (MaxWidgetWidth - Border) / (float)max;
			var wI = LMath.Round(w) + Border;
			for (var i = 0; i < max; ++i)
			{
				var unit = Gun.ObjectPool.Acquire(GunObjectPool.Type.UI_HpGaugeUnit, this.mGaugeParent);
				var unitTm = unit.transform;
				var sprite = unit.GetComponent<UISprite>();
				unitTm.localPosition = new Vector3(i * w, 0, 0);
				sprite.width = wI;
				sprite.color = PickColor(i, max, mUnitColor);
				this.mGaugeUnits.Add(sprite);
			}
			this.SetHp(max, atk);
		}

		public void SetHp(int current, int atk)
		{
			// Units are only released here, never added back, so the row can only shrink.
			for (var i = current; i < this.mGaugeUnits.Count; ++i)
			{
				var item = this.mGaugeUnits[i];
				Gun.ObjectPool.Release(item.gameObject);
			}
			this.mGaugeUnits.RemoveRange(current, this.mGaugeUnits.Count - current);
			// The level is current divided by atk, rounded up; 7 HP with atk 3 gives 3.
			var lv = (current + atk - 1) / atk;
			this.mLabel.text = lv.ToString();
			// Level 1 is white and level 15 or more is red, with the label scale rising from 0.9
			// to 1.3 over the same range.
			this.mLabel.color = PickColor(lv - 1, 15, mLabelColor);
			this.mLabelScaler.SetBaseScale(LMath.RatioToValue(lv, 0, 15, 0.9f, 1.3f));
			this.mLabelScaler.Tick();
		}

		public void Release()
		{
			foreach (var item in this.mGaugeUnits)
			{
				Gun.ObjectPool.Release(item.gameObject);
			}
			this.mLabel.text = string.Empty;
			this.mGaugeUnits.Clear();
		}
	}
}
