/*
 * Tracks the skill-shot gauge in units of whole shells, from 0 up to the maximum count. Enemy
 * kills fill it through AddGauge, and a drag longer than the threshold while holding a touch
 * spends one shell. The HUD shell icons are built once from a template and refilled by UpdateUI,
 * which skips the work when the gauge has not changed. A developer ammo flag keeps the gauge full.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using IxriVo;

namespace GunStrider
{
    public class GunSkillShot
    {
        const float SkillDragDist = 0.1f;

        float mDragThredholdSq;
        float mCurrentGauge;
        float mGaugePerKill;
        int mMaxCount;

        List<GameObject> mShellIcons = new List<GameObject>();
        float mLastUpdateGauge;
        GunAudioAsset mSkillChargeSound;

        public GunSkillShot( GunStage stage )
        {
            var dragThred = Screen.width * SkillDragDist;
            // The threshold is stored squared so it can be compared with sqrMagnitude without a
            // square root. For example, a 1080 px wide screen gives 108 px and 11664.
            mDragThredholdSq = dragThred * dragThred;
            mCurrentGauge = 0;
            mMaxCount = ( int )Gun.PlayerStat.skillMaxCount;
            // skillRecovery is truncated to int before dividing. For example, a recovery of 25
            // with a gauge size of 100 gives 0.25 shells per kill, or four kills per shell.
            mGaugePerKill = ( float )( int )Gun.PlayerStat.skillRecovery / Gun.GameData.SkillShotData.gaugeSize;
            // Starting at -1 guarantees that the first UpdateUI call draws the icons.
            mLastUpdateGauge = -1;

            if( GunDevCommand.Ammo )
            {
                mCurrentGauge = mMaxCount;
            }

            InitUI( stage.Hud );
            UpdateUI();

            mSkillChargeSound = GunAudioAsset.Load( "UI/Sound_UI_ETC_SkillCharge" );
        }

        void InitUI( GunHudUI hud )
        {
            var guage = hud.FindChild( "Bottom_Info/Skill Shot" );
            var guageTm = guage.transform;

            var guageTemplate = guage.FindChild( "GaugeTemplate" );
            guageTemplate.SetActive( false );

            for( int i = 0; i < mMaxCount; ++i )
            {
                var shell = GameObject.Instantiate( guageTemplate );
                var shellTm = shell.transform;
                shell.name = "Gauge_" + ( i + 1 ).ToString();
                shell.SetActive( true );
                shellTm.SetParent( guageTm, false );
                var pos = shellTm.localPosition;
                // Each further shell icon sits 30 units to the left of the one before.
                pos.x -= i * 30.0f;
                shellTm.localPosition = pos;

                mShellIcons.Add( shell );
                hud.AddTweener( shell.GetComponentsInChildren<UITweener>( true ) );
            }
        }

        public void Clear()
        {
            foreach( var shell in mShellIcons )
            {
                shell.Destroy();
            }

            mShellIcons.Clear();
        }

        public void UpdateUI()
        {
            if( mLastUpdateGauge == mCurrentGauge )
                return;

            for( int i = 0; i < mMaxCount; ++i )
            {
                var gauge = mShellIcons[i].FindChild<UISprite>( "Gauge" );
                // Icon i shows the part of the gauge above i. For example, a gauge of 1.5 fills
                // icon 0 completely (with its effect on), icon 1 half, and later icons not at all.
                var amount = LMath.Saturate( mCurrentGauge - i );
                gauge.fillAmount = amount;

                mShellIcons[i].FindChild( "Effect" ).SetActive( amount == 1.0f );
            }

            mLastUpdateGauge = mCurrentGauge;
        }

        public void AddGauge( GunGameData.EnemyDataT enemyData )
        {
            if( LocalBitFlags.Guide_SkillShot.IsOff() )
            {
                return;
            }

            // The charge sound plays only when a kill completes a new whole shell, not on every
            // partial gain.
            int prevShells = LMath.Floor( mCurrentGauge );
            mCurrentGauge = LMath.Min( mCurrentGauge + mGaugePerKill, mMaxCount );

            int currShells = LMath.Floor( mCurrentGauge );
            if( currShells > prevShells )
            {
                mSkillChargeSound.Play();
            }
        }

        public void OnTouchHold( GunStageInput.TouchInfo touchInfo )
        {
            if( Gun.Stage.NotShootable )
            {
                return;
            }

            if( LocalBitFlags.Guide_SkillShot.IsOff() )
            {
                return;
            }

            if( GunDevCommand.Ammo )
            {
                mCurrentGauge = mMaxCount;
            }

            if( mCurrentGauge < 1 )
            {
                return;
            }

            if( touchInfo.Down )
            {
                var diff = touchInfo.CurrPos - touchInfo.DownPos;
                // A skill shot fires once the touch has moved past the threshold. The horizontal
                // drag direction chooses the side, and the hold on the player is released.
                if( diff.sqrMagnitude > mDragThredholdSq )
                {
                    StartSkillShot( diff.x < 0 );
                    touchInfo.HoldPlayer = false;
                    return;
                }
            }
        }

        public void OnTouchRelease()
        {
        }

        void StartSkillShot( bool shootLeft )
        {
            // At least one full shell is required.
            if( mCurrentGauge < 1.0f )
            {
                return;
            }

            --mCurrentGauge;

            if( GunDevCommand.Ammo )
            {
                mCurrentGauge = mMaxCount;
            }

            Gun.Stage.SkillAttack( shootLeft );
            Gun.UserGuide.OnSkillShotOrBulletTime();
        }

        public void RefillGauge()
        {
            mCurrentGauge = mMaxCount;
            mSkillChargeSound.Play();
        }
    }
}
