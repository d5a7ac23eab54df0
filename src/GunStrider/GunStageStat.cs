/*
 * Tracks score, kill and miss counts, the current and best chain kill, and a chain-based point
 * bonus, and keeps the HUD labels in sync with them. Points, chain values and the bonus are held
 * in LXorData wrappers. Kills made during bullet time are also stored as ChainKillBulletAction
 * entries. ReplayChainKillTick can later swap those stored values in as the displayed values. A
 * freeze flag hides the chain widget and stops the scale ticks, while the point label keeps
 * moving.
 */
using IxriVo;
using UnityEngine;

namespace GunStrider
{
    public class GunStageStat
    {
        LXorData.Int mChainKill = 0;
        LXorData.Int mChainKillMax = 0;
        LXorData.Int mPoint = 0;

        int mEnemyKill;
        int mCivilianKill;
        int mMissShot;

        LXorData.Int mPointBonus = 0;
        LXorData.Float mPointBonusRate = 1f;

        bool mNeedUpdateUI;

        UILabel mPointUI;
        GameObject mChainKillUI;
        UISprite mChainKillUI_Sprite;
        UILabel mChainKillUI_Count;
        UILabel mChainKillUI_Bonus;
        GunTickScaler mPointScaler;
        GunTickScaler mChainImageScaler;
        GunTickScaler mChainCountScaler;

        /// <summary>
        /// Each UpdateUI moves this 20% of the way toward the target. Going from 0 toward 1000, the
        /// label shows 200, then 360, then 488.
        /// </summary>
        float mPointInterpValue;
        bool mFreeze;

        ChainKillBulletAction mExternalData;

        public GunStageStat(GunStage stage)
        {
            InitUI(stage.Hud);
            mNeedUpdateUI = true;
            UpdateUI();
        }

        public int Point { get { return mPoint.Value; } }
        public int ChainKill { get { return mChainKill.Value; } }
        public int ChainKillMax { get { return mChainKillMax.Value; } }
        public int EnemyKill { get { return mEnemyKill; } }
        public int CivilianKill { get { return mCivilianKill; } }
        public int MissShot { get { return mMissShot; } }

        void InitUI(GunHudUI hud)
        {
            mPointUI = hud.FindChild<UILabel>("Top_Info/Point/Point_Label");
            mChainKillUI = hud.FindChild("ChainKill");
            mChainKillUI_Sprite = mChainKillUI.FindChild<UISprite>("ImageText");
            mChainKillUI_Count = mChainKillUI.FindChild<UILabel>("ChainKill_Count/Count_Text");
            mChainKillUI_Bonus = mChainKillUI.FindChild<UILabel>("ImageText/Bonus_Text");

            mFreeze = false;
            mPointScaler = mPointUI.GetComponent<GunTickScaler>();
            mChainImageScaler = mChainKillUI_Sprite.GetComponent<GunTickScaler>();
            mChainCountScaler = mChainKillUI_Count.GetComponent<GunTickScaler>();
        }

        public void Update(float deltaTime)
        {
            UpdateUI();
        }

        void UpdateUI()
        {
            if (mFreeze)
                return;

            // During a replay the displayed values come from the stored bullet action instead of
            // the live values.
            int calcPoint = mPoint;
            int calcChainKill = mChainKill;
            int calcBonus = mPointBonus;

            if (mExternalData != null)
            {
                calcPoint = mExternalData.Point;
                calcChainKill = mExternalData.ChainKill;
                calcBonus = mExternalData.Bonus;
            }

            mPointInterpValue = LMath.Lerp(mPointInterpValue, calcPoint, 0.2f);
            mPointUI.text = LMath.Round(mPointInterpValue).ToCommaString();

            // The point label updates every frame, but the chain widgets update only after
            // something sets the flag.
            if (!mNeedUpdateUI)
                return;
            
            mChainKillUI.SetActive(calcChainKill > 0);
            mChainKillUI_Count.text = calcChainKill.ToString();
            mChainKillUI_Bonus.text = string.Format("Point +{0}%", calcBonus);
            mNeedUpdateUI = false;
        }

        public void OnKillEnemy(GunGameData.EnemyDataT enemyData)
        {
            // The bonus is a percentage and uses the bonus from before this kill. For example,
            // gainPoint 100 with a bonus of 20 gives round(100 * 1.2) = 120. The bonus is
            // recalculated after the chain grows.
            int calcPoint = LMath.Round(enemyData.gainPoint * (1 + mPointBonus * 0.01f));
            mPoint += calcPoint;
            mEnemyKill++;

            mChainKill++;
            if (GunDevCommand.ChainKillKing)
                mChainKill += 9;


            mChainKillMax = LMath.Max(mChainKillMax, mChainKill); 
            mPointBonus = CalcPointBonus(mChainKill); 


            mNeedUpdateUI = true;

            if (!mFreeze)
            {
                mPointScaler.Tick();
                mChainImageScaler.Tick();
                mChainCountScaler.Tick();
            }

            if (Gun.Stage.BulletTime.IsBulleting)
            {
                var bulletTime = Gun.Stage.BulletTime;
                // Bonus is left unset here. ReplayChainKillTick computes it from the stored chain
                // count.
                var action = new ChainKillBulletAction();
                action.ChainKill = mChainKill;
                action.Point = mPoint;
                bulletTime.AddBulletAction(action);
            }

    
        }

        public void OnKillCivilian(GunGameData.NpcDataT civilianData)
        {
            int penaltyPoint = civilianData.penaltyPoint;
            // A civilian penalty cannot push the score below zero.
            mPoint = LMath.Max(0, mPoint - penaltyPoint);
            mCivilianKill++;

            ResetChainKill();
        }

        public void OnShotMiss()
        {
            mMissShot++;

            ResetChainKill();
        }

        void ResetChainKill()
        {
            if (GunDevCommand.ChainKillKing)
                return;

            mChainKill = 0;
            mPointBonus = 0;
            mNeedUpdateUI = true;
        }

        public void SetPointBonusRate(int rate)
        {
            // The rate is a percentage. 150 becomes 1.5 and scales each table bonus, and
            // ClearPointBonusRate goes back to 100.
            mPointBonusRate = rate * 0.01f;
            mPointBonus = CalcPointBonus(mChainKill);
            mNeedUpdateUI = true;
        }

        public void ClearPointBonusRate()
        {
            SetPointBonusRate(100);
        }

        int CalcPointBonus(int chainKill)
        {
            var data = Gun.GameData.ChainKillData;
            // UpperBound minus one picks the last entry whose startCount does not exceed the
            // chain, provided the table is sorted by startCount. For example, with startCounts 5
            // and 10, a chain of 7 picks the first entry, and a chain of 3 gives -1 and a bonus of
            // 0.
            int index = data.UpperBound(chainKill, (item, key) => { return item.startCount.CompareTo(key); }) - 1;

            if (0 <= index)
            {
                var item = data[index];
                // Besides returning the bonus, this also changes the chain sprite and its base
                // scale when not frozen.
                if (!mFreeze)
                {
                    mChainKillUI_Sprite.gameObject.SetActive(item.spriteName.IsValid());
                    mChainKillUI_Sprite.spriteName = item.spriteName;
                    mChainImageScaler.SetBaseScale(item.spriteScale);
                }
                return LMath.Round(item.bonusPointRate * mPointBonusRate);
            }

            // The base scale is reset here even while frozen.
            mChainImageScaler.SetBaseScale(1);
            return 0;
        }

        public string GetChainKillSpriteName(int chainKill)
        {
            var data = Gun.GameData.ChainKillData;
            int index = data.UpperBound(chainKill, (item, key) => { return item.startCount.CompareTo(key); }) - 1;

            if (0 <= index)
            {
                var item = data[index];
                return item.spriteName;
            }
            return null;
        }

        public void SetBulletTimeFreeze(bool freeze)
        {
            mFreeze = freeze;
            // Freezing always hides the chain widget. Unfreezing shows it again only if a chain is
            // running.
            mChainKillUI.SetActive(mChainKill > 0 && !mFreeze);
        }

        public void ReplayChainKillTick(ChainKillBulletAction data)
        {
            mFreeze = false;

            mExternalData = data;
            // A non-null action is displayed with its own recalculated bonus and scale ticks. A
            // null action makes the display return to the live values.
            if (data != null)
            {
                mExternalData.Bonus = CalcPointBonus(mExternalData.ChainKill);

                mPointScaler.Tick();
                mChainImageScaler.Tick();
                mChainCountScaler.Tick();
            }
            mNeedUpdateUI = true;
        }

        public void ResetChainKillScale()
        {
            mChainImageScaler.Reset();
        }
    }
}
