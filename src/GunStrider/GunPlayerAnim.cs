/*
 * Drives the player character's legacy Animation component and the effects attached to it. The
 * constructor indexes each clip under its own name and under a shared base name for numbered
 * variants. The state methods (Intro, Idle, Run, Death, Stun and others) reset the shot-hand
 * tracking, set the facing and call Play. A shot goes from Shoot to GetShotAnimInfo, which picks a
 * one-handed or two-handed animation from the tap side and timing. It is then either deferred into
 * bullet time or passed to PlayShotAnimInfo, which rotates, plays the clip and schedules muzzle
 * flashes. The speed set by SetSpeed is also pushed to the trails, muffler, bone simulation and
 * gun.
 */
using System;
using System.Collections.Generic;
using IxriVo;
using UnityEngine;

namespace GunStrider
{
    public class GunPlayerAnim
    {
        public const float RunSpeed = 4.0f;

        /// <summary>
        /// Window in seconds: a tap on the other screen side within this time of the last
        /// one-handed shot becomes a two-handed shot in GetShotAnimInfo.
        /// </summary>
        public const float DoubleShotThredholdSec = 0.1f;

        GunPlayer mPlayer;
        Transform mTm;
        Animation mAnim;
        /// <summary>
        /// Values are either one AnimationState or a List of states that share a base name, so
        /// callers must type-test before use.
        /// </summary>
        Dictionary<string, object> mClipStates;
        AnimationState mAnimState;

        float mSpeed = 1.0f;
        /// <summary>
        /// Stays -1 until the first bullet-replay shot, which then seeds the slow_NN rotation.
        /// </summary>
        int mBulletAnimInt = -1;

        float mLastTime;
        Vector3 mLastTargetPos;
        Hand mLastHand = Hand.Left;
        Touch mLastTouch = Touch.Left;
        bool mLastCross = true;
        bool mSkillGunVisible = false;

        GunTrailEffect[] mTrail;
        GunMuffler mMuffler;
        GunBoneSim[] mBoneSim;

        MuzzleData mMuzzleData;
        GunComboAnimSet mComboSet;

        GameObject mStunEffect;

        public GunPlayerAnim( GunPlayer player, string muzzleInfo )
        {
            mPlayer = player;
            mTm = player.transform;
            mAnim = player.GetComponentInChildren<Animation>();
            // The clip table must exist before the combo set is built, because the combo set is
            // given the table.
            ArrageClipStates();

            mComboSet = new GunComboAnimSet( mClipStates );

            ResetHandState();

            mTrail = player.GetComponentsInChildren<GunTrailEffect>();
            mMuffler = player.GetComponentInChildren<GunMuffler>();
            mBoneSim = player.GetComponentsInChildren<GunBoneSim>();


            mMuzzleData = new MuzzleData( muzzleInfo );
        }


        public GunMuffler Muffler
        {
            get { return mMuffler; }
        }

        void ResetHandState()
        {
            mLastHand = Hand.Left;
            mLastTouch = Touch.Left;
            mLastCross = true;
        }


        /// <summary>
        /// Resolves a name to a state, falling back to a direct lookup on the Animation. It returns
        /// the name actually played, or stops all animation and returns null when the clip is
        /// unknown.
        /// </summary>
        string Play( string animName, bool queue = false )
        {
            object stateObject;
            // A clip the enumeration did not list is looked up by name (null when the Animation lacks it).
            if( mClipStates.TryGetValue( animName, out stateObject ) || ( stateObject = mAnim[animName] ) != null )
            {
                var prevAnimState = mAnimState;
                if( stateObject is List<AnimationState> )
                {
                    // A base name with numbered variants resolves to one list entry chosen through
                    // SelectAny.
                    mAnimState = ( ( List<AnimationState> )stateObject ).SelectAny();
                }
                else if( stateObject is AnimationState )
                {
                    mAnimState = ( AnimationState )stateObject;
                }

                if( queue )
                {
                    mAnim.PlayQueued( mAnimState.name );
                }
                else
                {
                    // Restarting the state that is already current rewinds it to the start, so a
                    // repeated shot replays instead of continuing mid-clip.
                    if( prevAnimState == mAnimState )
                        mAnimState.normalizedTime = 0;
                    mAnim.Play( mAnimState.name );
                }

                // The current global speed is applied to every newly started clip, so a slowdown
                // survives state changes.
                mAnimState.speed = mSpeed;

                return mAnimState.name;
            }
            else
            {
                mAnim.Stop();
                return null;
            }
        }

        /// <summary>
        /// Writes mAnimState directly, so at least one clip must have been played first.
        /// </summary>
        public void SetSpeed( float f )
        {
            mSpeed = f;
            mAnimState.speed = f;

            foreach( var et in mTrail )
            {
                et.SetTimeRate( f );
            }

            if( mMuffler != null )
            {
                mMuffler.SetTimeRate( f );
            }

            foreach( var bone in mBoneSim )
            {
                bone.SetTimeRate( f );
            }

            mPlayer.AttachedGun.SetTimeRate( f );
        }

        public void Intro()
        {
            ResetHandState();
            RotateToFront();
            SetSkillGunVisible( false );

            Play( "start" );
            Play( "idle", queue: true );
        }

        public void Idle()
        {
            ResetHandState();
            RotateToFront();
            SetSkillGunVisible( false );

            Play( "idle" );
            mComboSet.ResetCombo();

            if( mMuffler != null )
            {
                mMuffler.SetShakeAmount( 0.0f );
            }

            ClearEffect();
        }

        public void ReturnToIdle()
        {
            ResetHandState();
            SetSkillGunVisible( false );

            // Freezes the outgoing clip on its last pose at full weight with zero speed, so the
            // 0.2 s CrossFade blends from a still pose rather than a moving one.
            var outgoingState = mAnimState;
            outgoingState.enabled = true;
            outgoingState.weight = 1.0f;
            outgoingState.normalizedSpeed = 0.0f;
            outgoingState.normalizedTime = 0.999f;

            mAnim.CrossFade( "idle", 0.2f );
        }

        public void Death( Vector3 firingEnemyPos )
        {
            ResetHandState();
            RotateToTarget( firingEnemyPos );
            SetSkillGunVisible( false );

            Play( "dead" );
            ClearEffect();
        }

        public void DeathPose( float rot )
        {
            ResetHandState();
            Rotate( rot );

            mPlayer.AttachedGun.SetVisible( false, false );
            Play( "dead" );
            // Jumps straight to the final frame to show the lying pose without playing the fall.
            mAnimState.normalizedTime = 1;

            if( mPlayer.ShapeId == "PC_Bunny" )
            {
                mPlayer.FindChild( "Mesh" ).transform.localPosition = new Vector3( 0.0f, 0.0f, 1.5f );
            }
        }

        public void Skill( bool shootLeft )
        {
            ShotAnimInfo info = new ShotAnimInfo()
            {
                Type = ShotAnimType.SkillShot,
                AnimName = "shot_skill",
                FaceRot = shootLeft ? -90 : 90
            };

            ResetHandState();

            // During bullet time the shot is handed to the bullet-time system as an action instead
            // of being played now.
            if( Gun.Stage != null && Gun.Stage.BulletTime.IsBulleting )
            {
                Gun.Stage.BulletTime.AddBulletAction( new PlayerAnimBulletAction() { AnimInfo = info } );
            }
            else
            {
                PlayShotAnimInfo( info );
            }
        }

        public void BulletTime( int index = 0 )
        {
            ResetHandState();
            RotateToFront();
            SetSkillGunVisible( false );

            string anim = "bullettime";
            // Index 3 gives "bullettime_03"; zero or a negative index uses the plain "bullettime"
            // clip.
            if( index > 0 )
            {
                anim += string.Format( "_{0:D2}", index );
            }
            Play( anim );
        }

        public void Success()
        {
            ResetHandState();
            RotateToFront();
            SetSkillGunVisible( false );

            Play( "stage_clear" );
        }

        public void Run()
        {
            ResetHandState();
            SetSkillGunVisible( false );

            Play( "run" );

            if( mMuffler != null )
            {
                mMuffler.SetShakeAmount( 1.0f );
            }
        }

        public void Stun()
        {
            ResetHandState();
            RotateToFront();
            SetSkillGunVisible( false );

            Play( "frustrate" );

            // Only one stun effect exists at a time; a new stun replaces the old one.
            if( mStunEffect != null )
            {
                mStunEffect.Destroy();
            }

            mStunEffect = LUtil.Instantiate( "Effect/FxStun" );
            mStunEffect.SetTransient();

            var et = mStunEffect.transform;
            et.position = mTm.position + new Vector3( 0.0f, 1.5f, -0.5f );

            var ps = et.GetComponent<ParticleSystem>();
            ps.ForceStart();
            // The particle playback speed matches the animation speed, so the effect slows with
            // the character.
            ps.SetPlaybackSpeed( mSpeed );
        }

        public void Shoot( Vector3 targetPos )
        {
            ShotAnimInfo animInfo = GetShotAnimInfo( targetPos );

            if( Gun.Stage != null && Gun.Stage.BulletTime.IsBulleting )
            {
                Gun.Stage.BulletTime.AddBulletAction( new PlayerAnimBulletAction() { AnimInfo = animInfo } );
            }
            else
            {
                PlayShotAnimInfo( animInfo );
            }
        }

        ShotAnimInfo GetShotAnimInfo( Vector3 targetPos )
        {
            ShotAnimInfo info = new ShotAnimInfo();

            bool isDoubleShot = false;
            // The side is taken from the sign of the target's x; x = 0 counts as Right.
            Touch touch = ( targetPos.x < 0.0f ) ? Touch.Left : Touch.Right;
            if( touch != mLastTouch )
            {
                // mLastTime is only set by one-handed shots, so the 0.1 s window is measured from
                // the previous single shot.
                if( ( Time.time - mLastTime ) < DoubleShotThredholdSec )
                {
                    isDoubleShot = true;
                }
            }

            if( !isDoubleShot )
            {
                info.Type = ShotAnimType.Normal;
                info.AnimName = GetPlayerAnimName( touch );
                info.FaceRot = GetRotation( targetPos );
                info.TargetPos = targetPos;

                mLastTime = Time.time;
                mLastTouch = touch;
                mLastTargetPos = targetPos;
                // The hand toggles after GetPlayerAnimName has read it, so consecutive one-handed
                // shots alternate hands.
                mLastHand = mLastHand == Hand.Left ? Hand.Right : Hand.Left;
            }
            else
            {
                // The target positions are used as directions from the origin, measured against
                // the front direction (0,0,-1).
                Vector3 srcDir = mLastTargetPos;
                Vector3 destDir = targetPos;
                Vector3 frontDir = new Vector3( 0, 0, -1 );


                float firstAngle = Vector3.Angle( frontDir, srcDir );
                float secondAngle = Vector3.Angle( frontDir, destDir );
                float totalAngle = firstAngle + secondAngle;

                //중간지점 두개의 각도의 평균으로 처리
                info.Type = ShotAnimType.DoubleHand;
                // Each angle is 0–180, so the total is 0–360. For example, targets 60° and 60° off
                // front give 120, which selects shot_both_120.
                info.AnimName = totalAngle < 150 ? "shot_both_120" : totalAngle > 210 ? "shot_both_240" : "shot_both";
                // In that same example, 60 - 120/2 = 0, so the facing is 180 (straight ahead).
                info.FaceRot = mLastTouch != Touch.Left ? 180.0f - (firstAngle - totalAngle / 2.0f) : 180.0f + (firstAngle - totalAngle / 2.0f);
                info.TargetPos = targetPos;

                // Zeroing the time makes the next tap compare against time zero, so it normally
                // cannot pair into another two-handed shot.
                mLastTime = 0;
                ResetHandState();
            }

            return info;
        }

        string GetPlayerAnimName( Touch touch )
        {
            // A valid combo clip name takes priority and clears the hand tracking, so the next
            // shot starts a fresh left/right sequence.
            var comboAnimName = mComboSet.GetComboAnimName();
            if( comboAnimName.IsValid() )
            {
                ResetHandState();

                return comboAnimName;
            }
            else
            {
                string prefix = "shot";
                string cross = string.Empty;
                // The clip uses the hand opposite to the last one.
                string side = ( mLastHand == Hand.Right ) ? "_left" : "_right";

                // The side is unchanged, or the previous shot was already a cross or half, so a
                // plain shot follows. This also means two cross or half shots never come back to
                // back.
                if( mLastTouch == touch || mLastCross == true )
                {
                    mLastCross = false;
                }
                else
                {
                    // Example: the last tap was Left with the Left hand and the new tap is Right.
                    // That is parallel, and because the last hand was Left the side is "_right",
                    // giving "shot_cross_right".
                    bool parallel = ( mLastTouch == Touch.Right && mLastHand == Hand.Right ) ||
                        ( mLastTouch == Touch.Left && mLastHand == Hand.Left );

                    cross = parallel ? "_cross" : "_half";
                    mLastCross = true;
                }

                return prefix + cross + side;
            }
        }

        public string PlayShotAnimInfo( ShotAnimInfo info )
        {
            Rotate( info.FaceRot );
            SetSkillGunVisible( info.Type == ShotAnimType.SkillShot );

            var animName = Play( info.AnimName );

            // Two-handed shots ask the guns to hide any earlier muzzle flash still showing.
            PlayMuzzle( animName, info.Type == ShotAnimType.DoubleHand );

            return animName;
        }

        /// <summary>
        /// The hand codes come from MuzzleData: 0 left gun, 1 right gun, 2 both guns, 3 skill gun.
        /// </summary>
        void PlayMuzzle( string animName, bool hidePrev )
        {
            if( animName.IsEmpty() || mPlayer.AttachedGun == null ) return;

            int hand;
            float delay = mMuzzleData.GetMuzzleDelayAndHand( animName, out hand );
            if( hand == ( int )Hand.Left || hand == 2 )
            {
                mPlayer.AttachedGun.GetLeftGun().EnqueMuzzleEffect( delay, hidePrev );
            }

            if( hand == ( int )Hand.Right || hand == 2 )
            {
                mPlayer.AttachedGun.GetRightGun().EnqueMuzzleEffect( delay, hidePrev );
            }

            if( hand == 3 )
            {
                mPlayer.AttachedGun.GetSkillGun().EnqueMuzzleEffect( delay, hidePrev );
            }
        }

        float GetRotation( Vector3 targetPos )
        {
            // Yaw in degrees toward the target. For example, (1,0,0) gives 90, and (0,0,-1) gives
            // 180, the same as RotateToFront.
            return Mathf.Atan2( targetPos.x, targetPos.z ) * 180f / Mathf.PI;
        }

        void RotateToTarget( Vector3 targetPos )
        {
            Rotate( Mathf.Atan2( targetPos.x, targetPos.z ) * 180f / Mathf.PI );
        }

        void RotateToFront()
        {
            Rotate( 180f );
        }

        void Rotate( float destRot )
        {
            // The previous yaw is read before it is overwritten, so the trails and muffler can
            // interpolate across the turn.
            var prevRot = mTm.localRotation.eulerAngles.y;

            mTm.localRotation = Quaternion.Euler( new Vector3( 0.0f, destRot, 0.0f ) );

            for( int i = 0; i < mTrail.Length; ++i )
                mTrail[i].Interpolate( prevRot, destRot );

            if( mMuffler != null )
                mMuffler.Interpolate( prevRot, destRot );
        }

        public void SetPause( bool pause )
        {
        }

        public GunAnimEvent AttachAnimEvent()
        {
            return mAnim.gameObject.AddComponent<GunAnimEvent>();
        }

        public void SetTrailEnable( bool enabled )
        {
            foreach( var et in mTrail )
            {
                et.gameObject.SetActive( enabled );
            }
        }

        void SetSkillGunVisible( bool visible )
        {
            // Toggles only on change. The normal guns are shown exactly when the skill gun is
            // hidden.
            if( mSkillGunVisible != visible )
            {
                mPlayer.AttachedGun.SetVisible( !visible, visible );
                mSkillGunVisible = visible;
            }
        }

        void ArrageClipStates()
        {
            // Lookups in the clip table ignore case.
            mClipStates = new Dictionary<string, object>( StringComparer.OrdinalIgnoreCase );

            foreach( AnimationState state in mAnim )
            {
                var name = state.name;

                // A name ending in "_" plus two digits is a numbered variant. For example,
                // "slow_01" and "slow_02" are grouped under "slow".
                bool nameWithOrder = ( name.Length > 3 && name[name.Length - 3] == '_' && char.IsDigit( name[name.Length - 2] ) && char.IsDigit( name[name.Length - 1] ) );
                var nameWithoutOrder = nameWithOrder ? name.Substring( 0, name.Length - 3 ) : name;

                object stateObject;
                if( mClipStates.TryGetValue( nameWithoutOrder, out stateObject ) )
                {
                    if( stateObject is List<AnimationState> )
                    {
                        ( ( List<AnimationState> )stateObject ).Add( state );
                    }
                    else if( stateObject is AnimationState )
                    {
                        // A second variant turns the single stored state into a list holding both.
                        mClipStates[nameWithoutOrder] = new List<AnimationState>() { ( AnimationState )stateObject, state };
                    }
                }
                else
                {
                    mClipStates[nameWithoutOrder] = state;
                }

                // Each clip also stays reachable by its full name, so a specific variant can still
                // be requested.
                mClipStates[name] = state;
            }
        }

        public void GetSpeicalAnimData( out string animName, out float muzzleDelay )
        {
            animName = mComboSet.GetSpecialAnimName();

            int unused;
            // Only the delay is needed here; the hand code is dropped.
            muzzleDelay = mMuzzleData.GetMuzzleDelayAndHand( animName, out unused );
        }

        public string PlayBulletReplayZoom( ShotAnimInfo animInfo )
        {
            switch( animInfo.Type )
            {
                case ShotAnimType.Normal:
                    {
                        if( mBulletAnimInt == -1 )
                        {
                            // The first call seeds from LRandom.RandInt() % 3. For example, a seed
                            // of 1 becomes 2, giving "slow_03", and the next call gives "slow_01".
                            mBulletAnimInt = LRandom.RandInt() % 3;
                        }

                        ++mBulletAnimInt;
                        mBulletAnimInt %= 3;
                        animInfo.AnimName = string.Format( "slow_{0:D2}", mBulletAnimInt + 1 );
                    }
                    break;
                case ShotAnimType.DoubleHand:
                    animInfo.AnimName = "slow_both";
                    break;
                case ShotAnimType.SkillShot:
                    animInfo.AnimName = "slow_skill";
                    break;
                default:
                    return null;
            }

            return PlayShotAnimInfo( animInfo );
        }

        public void ClearEffect()
        {
            if( mStunEffect != null )
            {
                mStunEffect.Destroy();
                mStunEffect = null;
            }
        }

        enum Hand
        {
            Left = 0,
            Right = 1
        }

        enum Touch
        {
            Left = 0,
            Right = 1
        }

        /// <summary>
        /// Per-clip muzzle timing, parsed from text records of the form "name, direction, delay".
        /// Each record is packed into one int with the hand code in the high bits and the delay in
        /// the low 16 bits.
        /// </summary>
        class MuzzleData
        {
            Dictionary<string, int> mMuzzleDir;


            public MuzzleData( string text )
            {
                mMuzzleDir = new Dictionary<string, int>();

                var records = ( text ?? "" ).Split( '\n' );
                foreach( var rec in records )
                {
                    // Commas, colons, spaces, tabs and stray carriage returns all separate tokens.
                    // Records with fewer than three tokens are ignored.
                    var tokens = rec.Split( new char[] { ',', ':', ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries );
                    if( tokens.Length >= 3 )
                    {
                        var name = tokens[0];
                        var direction = tokens[1].ToLower();
                        // An unrecognised direction maps to 0, the left-gun code.
                        var hand = ( direction == "left" ) ? 0 : ( direction == "right" ) ? 1 : ( direction == "both" ) ? 2 : ( direction == "skill" ) ? 3 : 0;
                        var delay = int.Parse( tokens[2] );
                        // Example: "shot_left, left, 6" stores (0 << 16) | 6 = 6. A later record
                        // with the same name replaces the earlier one.
                        mMuzzleDir[name] = ( hand << 16 ) | delay;
                    }
                }
            }

            public float GetMuzzleDelayAndHand( string anim, out int hand )
            {
                // Unknown names get the packed value 2, which decodes to hand 0 and a delay of
                // 2/30 s.
                var info = 2;
                if( !mMuzzleDir.TryGetValue( anim, out info ) )
                {
                    info = 2;
                    Debug.Log( "Muzzle data not found for " + anim );
                }

                hand = info >> 16;
                var delay = info & 0xFFFF;
                // The delay is stored in thirtieths of a second. For example, a value of 6 returns
                // 0.2 s.
                return delay / 30.0f;
            }
        }
    }
}
