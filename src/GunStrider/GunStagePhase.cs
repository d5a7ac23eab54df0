/*
 * Steps through a list of timed spawn phases chosen by stage id and difficulty, and hands each
 * phase's data to the spawner. After the last phase it increments a repeat counter. If more than
 * five seconds of stage time remain, it creates a GunStagePhaseChanger, which freezes spawning,
 * waits for the field to clear, runs the player out, loads the next background, and runs the
 * player back in. When the changer finishes it calls OnNextMapChanged, which removes the changer
 * and restarts the phases. Init and then StartPhase must run before Update, and while a changer
 * exists Update only ticks the changer.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IxriVo;
using UnityEngine;

namespace GunStrider
{
    public class GunStagePhase
    {
        List<GunGameData.StagePhaseData> mPhaseList;
        GunGameData.StagePhaseData mPhaseData;
        int mRepeatCount;
        int mPhaseIndex;
        float mPhaseRemainTime;

        GunGameData.StageModifyData mModifyData;

        GunStagePhaseChanger mChanger;

        public int RepeatCount { get { return mRepeatCount; } }
        public int PhaseIndex { get { return mPhaseIndex; } }
        public bool IsMapChanging { get { return mChanger != null; } }
        public bool NotPlayable { get { return mChanger != null && mChanger.NotPlayable; } }
        public void Init(GunStage stage)
        {
            int stageId = stage.StartInfo.StageId;
            var difficulty = stage.Difficulty;

    #region PhaseInit
            if (StageId.IsRanking(stageId))
            {
                // Ranking phases are filtered by difficulty and Staging phases by stage id, while
                // the modifier table is looked up by difficulty in both modes.
                mPhaseList = Gun.GameData.RankingModeData.Where(x => x.difficulty == difficulty).ToList();

                mModifyData = Gun.GameData.RankingMode_StageModify[difficulty];
            }
            else if (StageId.IsStaging(stageId))
            {
                mPhaseList = Gun.GameData.StageModeData.Where(x => x.stageId == stageId).ToList();

                mModifyData = Gun.GameData.StageMode_StageModify[difficulty];
            }
            else
            {
                // Any stage id that is neither Ranking nor Staging throws.
                throw new Exception();
            }
    #endregion

        }

        public void StartPhase()
        {
            mPhaseIndex = 0;
            OnNextPhase();
        }

        public void Update(float deltaTime)
        {
            if (mChanger != null)
            {
                mChanger.Tick(deltaTime);
                return;
            }

            // The phase timer is paused during a bullet-time replay or while the guide freezes the
            // stage.
            if (Gun.Stage.BulletTime.Step == BulletStep.Replay || Gun.Stage.FreezedByGuide)
                return;

            mPhaseRemainTime -= deltaTime;
            if (mPhaseRemainTime <= 0)
            {
                mPhaseIndex ++;
                // Example: with 3 phases, moving from index 2 to 3 equals Count, so the index
                // wraps to 0 and the repeat count goes up by one. The dev command forces this
                // branch after every phase.
                if (mPhaseIndex == mPhaseList.Count || GunDevCommand.ChangeMapTest)
                {                            
                    mRepeatCount ++;
                    mPhaseIndex = 0;

                    // With 5 seconds or less remaining, there is no map change, and phase 0 starts
                    // again on the current map.
                    if (Gun.Stage.Time.Remain > 5f)
                    {
                        mChanger = new GunStagePhaseChanger(mRepeatCount);
                        return;
                    }
                }

                OnNextPhase();
            }
        }

        void OnNextPhase()
        {
            // This needs a non-empty phase list, because index 0 is read whenever the list wraps.
            mPhaseData = mPhaseList[mPhaseIndex];
            mPhaseRemainTime = mPhaseData.duration;
            Gun.Stage.Spawner.SetPhaseData(mPhaseData, mRepeatCount, mModifyData.spawnInterval_Modify);
        }

        public void OnNextMapChanged()
        {
            mChanger = null;
            OnNextPhase();
        }
    }
    
    /// <summary>
    /// Drives the map change as a state machine, advancing at most one state per Tick.
    /// </summary>
    public class GunStagePhaseChanger
    {
        GunStage mStage;
        GunStagePhase mPhase;
        GunPlayer mPlayer;
        int mNextMapIndex;
        int mRepeatCount;
        float mDelaying;

        LVectorLerp mPosLerper;
        enum State
        {
            WaitBulletTime,
            WaitDespawn,
            MoveWait,
            MoveOut,
            MapLoading,
            MoveIn,
            Completed,
        }
        State mState;

        /// <summary>
        /// This depends on enum order: MoveOut, MapLoading, MoveIn and Completed all block play.
        /// </summary>
        public bool NotPlayable { get { return mState >= State.MoveOut; } }

        public GunStagePhaseChanger(int repeatCount)
        {
            mStage = Gun.Stage;
            mPlayer = mStage.Player;
            mRepeatCount = repeatCount;
            // The background index cycles through 0 to 3 with the repeat count. For example,
            // repeat 1 loads map 1 and repeat 4 loads map 0.
            mNextMapIndex = repeatCount % 4;

            mState = State.WaitBulletTime;
        }

        public void Tick(float deltaTime)
        {
            // A pending delay or position lerp holds the state where it is until it finishes.
            if (mDelaying > 0)
            {
                mDelaying -= deltaTime;
                return;
            }
                
            if (mPosLerper != null)
            {
                if (mPosLerper.Tick(deltaTime))
                {
                    mPosLerper = null;
                }
                return;
            }
            
            switch (mState)
            {
                case State.WaitBulletTime:
                    if (mStage.BulletTime.Step == BulletStep.InGame)
                    {
                        mStage.Spawner.FreezeSpawn(true);
                        mState = State.WaitDespawn;
                    }
                    break;

                case State.WaitDespawn:
                    // If bullet time leaves InGame before the field is empty, the changer goes
                    // back to waiting for it. Spawning stays frozen in the meantime.
                    if (mStage.SpawnList.GetSpawnCount() == 0)
                    {
                        mState = State.MoveWait;
                        mDelaying = 1f;
                        mPlayer.Anim.Idle();
                    }
                    else if (mStage.BulletTime.Step != BulletStep.InGame)
                    {
                        mState = State.WaitBulletTime;
                    }
                    break;

                case State.MoveWait:
                    mState = State.MoveOut;
                    // Without a background instance the player runs toward the origin.
                    Vector3 outPos = mStage.Background.Instance == null? Vector3.zero :
                        mStage.Background.Instance.ExitPoint;
                    RunAndFade(mPlayer.Position, outPos, true);
                    break;

                case State.MoveOut:
                    // The changer reaches this state only after the run-out lerp finishes, because
                    // the lerp blocks Tick.
                    mState = State.MapLoading;
                    break;

                case State.MapLoading:
                    mStage.Background.Load(mNextMapIndex);
                    mState = State.MoveIn;
                    Vector3 inPoint = mStage.Background.Instance == null ? Vector3.zero :
                        mStage.Background.Instance.EnterPoint;
                    RunAndFade(inPoint, GunSceneData.PlayerPos, false);

                    // The HUD shows the repeat count plus one.
                    mStage.Hud.ShowTurn(mRepeatCount + 1);
                    break;

                case State.MoveIn:
                    mPlayer.Anim.Idle();
                    mState = State.Completed;
                    mDelaying = 1f;
                    break;

                case State.Completed:
                    OnFinish();
                    break;
            }
        }

        /// <summary>
        /// Duration is distance divided by 4, which is 4 units per second, so 8 units takes 2
        /// seconds. With t from 0 to 1 and a fade ratio of 3, fading out keeps the fader at 0 until
        /// t reaches 2/3 and then rises to 1. Fading in drops the fader from 1 to 0 over the first
        /// third.
        /// </summary>
        void RunAndFade(Vector3 startPos, Vector3 endPos, bool fadeOut)
        {
            mPlayer.Anim.Run();
            var tm = mPlayer.transform;
            tm.rotation = Quaternion.LookRotation(endPos - startPos, Vector3.up);

            float time = Vector3.Distance(startPos, endPos) / 4f;
            float fadeRatio = 3f;
            mPosLerper = new LVectorLerp(startPos, endPos, time, (v, t) =>
            {
                tm.position = v;
                float fadeT = (fadeOut ? 1-t : t);
                float amount = LMath.Saturate(fadeRatio * fadeT);
                Gun.UIManager.Fader.SetAmount(1-amount);
            });
        }

        /// <summary>
        /// Update already reset the phase index to 0, so OnNextMapChanged restarts the phase list
        /// from its first entry on the new map.
        /// </summary>
        void OnFinish()
        {
            mStage.Spawner.FreezeSpawn(false);
            mStage.Spawner.ResetRemainTime();
            mStage.Phase.OnNextMapChanged();
        }
    }
}
