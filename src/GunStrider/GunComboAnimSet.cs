/*
 * Picks attack animation names from combo sequences: the constructor sorts clip lists by key
 * prefix into normal and special sets, and each GetComboAnimName call returns the next clip of the
 * current sequence, choosing a new random sequence once the last one is used up.
 */
using UnityEngine;
using IxriVo;
using System.Collections.Generic;
using System.Linq;

namespace GunStrider
{
	public class GunComboAnimSet
	{
		List<GunGameData.ComboAnimT> mComboData;
		
		List<List<AnimationState>> mNormalComboSet = new List<List<AnimationState>>();
		List<List<AnimationState>> mSpecialComboSet = new List<List<AnimationState>>();
		
		List<AnimationState> mCurrentCombo;
		int mCurrentIndex;
		
		public GunComboAnimSet(Dictionary<string, object> clipStates)
		{
			// Without game data no combo table is loaded, so every combo request returns null.
			if (Gun.GameData == null)
			{
				return;
			}
			
			mComboData = Gun.GameData.ComboAnim;

			/* animate controller do not have member function for iterating keys */
			foreach (var kv in clipStates)
			{
				var clips = kv.Value as List<AnimationState>;
				if (clips == null)
				{
					continue;
				}

				if (kv.Key.StartsWith("combo_n"))
				{
					mNormalComboSet.Add(clips);
				}
				else if (kv.Key.StartsWith("combo_s"))
				{
					mSpecialComboSet.Add(clips);
				}
			}
			
			if (mNormalComboSet.Count == 0 && mSpecialComboSet.Count == 0)
			{
				Debug.LogWarning("Animation has no combo set");
			}
		}
		
		void SelectNextCombo()
		{
			if (mComboData == null)
			{
				return;
			}

			// With no stage, a chain kill count of 50 is assumed.
			int chainKill = Gun.Stage != null ? Gun.Stage.Stat.ChainKill : 50;
			
			// reverse order to find max value 	
			for (int i = mComboData.Count - 1; i >= 0; --i)
			{
				// The table is walked from the end and the first entry whose chainKill threshold
				// is met is used, so higher thresholds are expected later in the list.
				var combo = mComboData[i];
				if (combo.chainKill <= chainKill)
				{	
					//selection by ratio
					float[] prob =
					{
						1.0f-combo.normal-combo.special, 
						combo.normal, 
						combo.special,
					};
					
					// The remainder is the chance of no combo: normal 0.3 and special 0.1 leave
					// 0.6, in which case nothing is chosen and the caller gets null.
					int selected = LRandom.Select(prob);

					List<List<AnimationState>> comboSet = null;
					switch (selected)
					{
						case 0: break;
						case 1: comboSet = mNormalComboSet; break;
						case 2: comboSet = mSpecialComboSet; break;
					}
					
					if (comboSet != null)
					{
						mCurrentCombo = LRandom.SelectAny(comboSet);
						mCurrentIndex = 0;
					}
					break;
				}
			}
		}
		
		public string GetComboAnimName()
		{
			if (mCurrentCombo == null)
			{
				SelectNextCombo();
			}
			
			if (mCurrentCombo != null)
			{
				string ret = mCurrentCombo[mCurrentIndex].name;
				++mCurrentIndex;
				
				if (mCurrentIndex >= mCurrentCombo.Count)
				{
					mCurrentCombo = null;
				}

				return ret;
			}
			else
			{
				return null;
			}
		}

		public bool NextIsComboLast
		{
			// True when the next GetComboAnimName call returns the last clip of the sequence.
			get { return mCurrentCombo != null && (mCurrentIndex + 1) == mCurrentCombo.Count; }
		}

		public void ResetCombo()
		{
			mCurrentCombo = null;
		}

		public string GetSpecialAnimName()
		{
			var selected = LRandom.SelectAny(mSpecialComboSet);
			if (selected.Count() > 0)
			{
				return selected.Last().name;
			}
			else
			{
				return null;
			}
		}
	}
}
