/*
 * Records a bullet-time sequence as timed BulletAction objects and plays it back as a staged
 * replay. The caller adds actions through AddAction, calls PrepareReplay once, then calls
 * TickReplay each frame until it returns true, and calls Clear afterwards. PrepareReplay turns the
 * recording into a replay script: it appends an ignored end shot, picks up to two zoom shots, and
 * builds a rhythm of shot times that every action is remapped onto. It then adds finish and zoom
 * actions and sorts by time. TickReplay runs due actions against a replay clock whose speed drops
 * during a camera zoom and returns to 1 when the zoom's callback fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxriVo;
using UnityEngine;

namespace GunStrider
{
    public class GunBulletTimeReplay
    {
        /// <summary>
        /// Seconds of replay time before the first shot's gap starts counting.
        /// </summary>
        const float ReplayPreDelay = 0.3f;

        GunStage mStage;
        List<BulletAction> mBulletActions = new List<BulletAction>();
        /// <summary>
        /// Slot array indexed by the recorded spawn Index, filled and emptied by spawn and despawn
        /// actions; null outside a prepared replay.
        /// </summary>
        GunEnemy[] mReplaySpawnList;
        List<Shot> mShots;
        /// <summary>
        /// Shot indices chosen for zooms, always ending with the last shot index as a terminator
        /// for the rhythm and zoom passes.
        /// </summary>
        List<int> mZoomShotIndices;
        int mPlayingIndex;
        float mReplayElapsed;
        /// <summary>
        /// Multiplier on the replay clock: 1 normally, lower while a zoom plays.
        /// </summary>
        float mTimeRate;
        GunBulletTimePP mPostProcess;
        GunBulletTimeCamera mCamera;

        GunAudioAsset mZoomInSound;
        GunAudioAsset mZoomOutSound;
        BgmAudio mReplayMusic;

        public GunBulletTimeReplay(GunStage stage)
        {
            mStage = stage;
            mCamera = new GunBulletTimeCamera();
            mZoomInSound = GunAudioAsset.Load("Bullet/Sound_Bullet_CameraZoomIn");
            mZoomOutSound = GunAudioAsset.Load("Bullet/Sound_Bullet_CameraZoomOut");
            mReplayMusic = new BgmAudio("Bullet/Sound_Bullet_ReplayMusic");
        }

        public GunBulletTimeCamera Camera
        {
            get { return mCamera; }
        }

        public void Clear()
        {
            mBulletActions.Clear();
            mPlayingIndex = 0;
            mReplayElapsed = 0;
            mCamera.Clear();
            // A fade started by FinishReplay is left to run out on its own.
            if ( !mReplayMusic.Fading )
                mReplayMusic.Stop();

            if ( mReplaySpawnList != null ) 
            {
                for (int i = 0; i < mReplaySpawnList.Length; i++) 
                {
                    if (mReplaySpawnList[i] != null) 
                    {
                        // Enemies still present from the replay are cleared so the next replay
                        // starts empty.
                        mReplaySpawnList[i].Clear();
                    }
                }
                mReplaySpawnList = null;
            }
        }

        public void AddAction(BulletAction actionData)
        {
            mBulletActions.Add(actionData);
        }

        /// <summary>
        /// Precondition: at least one action has been added, since the retiming reads the last
        /// action. ArrangeActionIntevals must run before MakeAdditionalActions, which reads the
        /// shots, the zoom indices and the retimed times.
        /// </summary>
        public void PrepareReplay(GunBulletTimePP postProcess)
        {
            mPlayingIndex = 0;
            mReplayElapsed = 0;
            mTimeRate = 1f;
            mPostProcess = postProcess;
            mReplaySpawnList = new GunEnemy[GunSpawnList.MaxCount];

            ArrangeActionIntevals();
            MakeAdditionalActions();
            mPostProcess.Flash();
            mStage.Background.ShowBulletCylinder(true);
            mCamera.Prepare();
            GunAudioAsset.Play("Bullet/Sound_Bullet_CameraViewChange");
            mReplayMusic.Start();
        }

        void ArrangeActionIntevals()
        {
            // An ignored shot at the last action's time marks the end of the recording. With it,
            // every action lies before some shot, so DistributeShotTime retimes all of them, and
            // the rhythm and zoom passes have a final index to work against.
            mBulletActions.Add(new PlayerAnimBulletAction {
                Time = mBulletActions[mBulletActions.Count -1].Time,
                Ignore = true,
            });

            // FindZoomShot must run before MakeShotRhythm, which shapes the gaps zone by zone up
            // to each zoom index.
            FindShotIndices();
            FindZoomShot();
            var shotTimes = MakeShotRhythm();
            DistributeShotTime(shotTimes);
        }

        void FindShotIndices()
        {
            mShots = new List<Shot>();

            for ( int i = 0; i < mBulletActions.Count; ++i )
            {
                var shotAction = mBulletActions[i] as PlayerAnimBulletAction;
                if (shotAction != null)
                {
                    mShots.Add(new Shot
                    {
                        ActionIndex = i,
                        Action = shotAction,
                        KillEnemyIndex = FindKilledEnemyIndex(i),
                    });
                }
            }

            // A double-hand shot hides the shot just before it, so the two-handed animation stands
            // for both. The loop starts at 1 because the first shot has no predecessor.
            for ( int i = 1; i < mShots.Count; ++i )
            {
                var shot = mShots[i];
                if (shot.IsDoubleHandShot)
                {
                    var prevShot = mShots[i - 1];
                    prevShot.Action.Ignore = true;
                }
            }
        }

        List<float> MakeShotRhythm()
        {
            var shotCount = mShots.Count;
            var times = new List<float>(shotCount);
            // The default gap is the bullet-time duration spread over the shots, clamped to
            // 0.2–0.5 s. For example, 3 s over 10 shots gives 0.3, while over 4 shots 0.75 is cut
            // to 0.5. shotCount is at least 1 because of the appended end shot.
            var defaultInterval = Gun.PlayerStat.bulletTimeDuration.Value / shotCount;
            defaultInterval = defaultInterval.Clamp(0.2f, 0.5f);
            for ( int i = 0; i < shotCount; ++i )
            {
                times.Add(defaultInterval);
            }

            var curve = Gun.Assets.BulletShotRhythm;
            int prevZone = 0;
            // Each zone runs from just past the previous zone to the zoom shot. Each gap in it is
            // divided by the rhythm curve at that shot's place in the zone, so curve values above
            // 1 shorten gaps and values below 1 stretch them.
            for ( int z = 0; z < mZoomShotIndices.Count; ++z )
            {
                var zone = mZoomShotIndices[z];
                for (int i = prevZone + 1; i <= zone; ++i)
                {
                    var ratio = LMath.Ratio(i, prevZone + 1, zone);
                    var rhythm = curve.Evaluate(ratio);
                    times[i] /= rhythm;
                    var shot = mShots[i];
                    if (shot.IsDoubleHandShot)
                    {
                        // A double-hand shot follows its hidden predecessor almost at once.
                        times[i] = 0.001f;
                    }
                }
                // The shot right after a zoom shot keeps the default gap because the next zone
                // starts one further on; shot 0 is never reshaped either.
                prevZone = zone + 1;
            }

            var orderedTimes = new List<float>();
            // Gaps become absolute replay times counted from ReplayPreDelay, so gaps 0.3, 0.3 and
            // 0.4 give 0.6, 0.9 and 1.3.
            var time = ReplayPreDelay;
            for (int i = 0; i < shotCount; ++i)
            {
                time += times[i];
                orderedTimes.Add(time);
            }
            return orderedTimes;
        }

        /// <summary>
        /// Each run of actions, from just after one shot up to and including the next, is remapped
        /// through LMath.RatioToValue. It goes from its recorded span onto the span between the two
        /// shots' replay times. Actions before the first shot map from recorded time 0 onto
        /// ReplayPreDelay.
        /// </summary>
        void DistributeShotTime(List<float> shotTimes)
        {
            var prevActionIndex = -1;
            var prevShotTime = 0f;
            var prevReplayTime = ReplayPreDelay;

            for (int i = 0; i < mShots.Count; ++i)
            {
                var actionIndex = mShots[i].ActionIndex;
                // Read before the inner loop rewrites this action's Time, since it is the recorded
                // end of the span.
                var shotTime = mBulletActions[actionIndex].Time;
                var replayTime = shotTimes[i];
                for (int j = prevActionIndex + 1; j <= actionIndex; ++j)
                {
                    mBulletActions[j].Time = LMath.RatioToValue( mBulletActions[j].Time, prevShotTime, shotTime, prevReplayTime, replayTime);
                }
                prevActionIndex = actionIndex;
                prevShotTime = shotTime;
                prevReplayTime = replayTime;
            }
        }

        void MakeAdditionalActions()
        {
            // The appended end shot is still last here, so this is its replay time.
            var shotEndTime = mBulletActions[mBulletActions.Count - 1].Time;
            mBulletActions.Add(new FinishReplayAction { Time = shotEndTime });
            // A no-op action one second later keeps TickReplay returning false for that extra
            // second after the finish effects start.
            mBulletActions.Add(new BulletAction { Time = shotEndTime + 1f });

            // The last zoom index is the terminator, so it gets no zoom action.
            for (int i = 0; i < mZoomShotIndices.Count - 1; ++i)
            {
                var shotIndex = mZoomShotIndices[i];
                var shot = mShots[shotIndex];
                AddBulletZoomAction(shotIndex, shot.KillEnemyIndex);
            }

            // Inserted actions fall between existing ones, and the replay loop depends on
            // ascending time order; actions of the same time keep their recorded order.
            mBulletActions = mBulletActions.OrderBy(x => x.Time).ToList();
        }

        /// <summary>
        /// Walks back from the shot as far as the previous shot. Returns the Index of the nearest
        /// despawn not flagged DespawnAfterShot, or -1 if there is none.
        /// </summary>
        int FindKilledEnemyIndex(int actionIndex)
        {
            var prevIndex = actionIndex - 1;
            for (int i = prevIndex; i >= 0; --i)
            {
                if (mBulletActions[i] is PlayerAnimBulletAction)
                    return -1;

                var despawnAction = mBulletActions[i] as DespawnBulletAction;
                if (despawnAction != null)
                {
                    if (!despawnAction.DespawnAfterShot)
                        return despawnAction.Index;
                }
            }
            return -1;
        }

        void AddBulletZoomAction(int shotIndex, int enemyIndex)
        {
            var shot = mShots[shotIndex].Action;
            // The predecessor of a double-hand shot is hidden and only 0.001 s earlier, so the gap
            // is measured from the shot before that one. FindZoomShot starts its windows at index
            // 3, so both lookbacks exist.
            var prevShot = mShots[shotIndex].IsDoubleHandShot ? mShots[shotIndex - 2].Action : mShots[shotIndex - 1].Action;
            var nextShot = mShots[shotIndex + 1].Action;
            // The half-window is 80% of the shorter neighbouring gap; the zoom starts that long
            // before the shot and ends half that long after it. With prev 1.0, shot 1.5 and next
            // 2.3 this gives 0.4, so the zoom runs from 1.1 to 1.7 with Duration 0.6.
            var intervalTime = (shot.Time - prevShot.Time).Min(nextShot.Time - shot.Time) * 0.8f;
            var zoomTime = shot.Time - intervalTime;
            var endZoomTime = shot.Time + intervalTime * 0.5f;
            mBulletActions.Add(new BulletZoomCameraAction
            {
                Time = zoomTime,
                Duration = endZoomTime - zoomTime,
                EnemyIndex = enemyIndex,
                AnimInfo = shot.AnimInfo,
            });
            // PlayZoom plays the player's zoom animation for this shot, so the plain shot
            // animation is skipped.
            shot.Ignore = true;
        }

        /// <summary>
        /// Each call advances the replay clock by the scaled delta and runs, in list order, every
        /// action whose time has been reached. It returns true once all actions, including the
        /// trailing no-op, have run. A rate change made by a zoom takes effect on the next call.
        /// </summary>
        public bool TickReplay(float deltaTime)
        {
            mReplayElapsed += deltaTime * mTimeRate;

            for (; mPlayingIndex < mBulletActions.Count; ++mPlayingIndex)
            {
                var action = mBulletActions[mPlayingIndex];
                if (mReplayElapsed < action.Time)
                {
                    break;
                }
                ReplayBulletAction(action);
            }

            return mPlayingIndex == mBulletActions.Count;
        }

        void ReplayBulletAction(BulletAction actionData)
        {
            if (actionData is SpawnBulletAction)
            {
                var spawnAction = (SpawnBulletAction)actionData;
                var enemy = GunEnemy.Acquire(spawnAction.EnemyData);
                enemy.InitReplay(spawnAction.Pos);
                // Slots are keyed by the recorded index so later despawn and zoom actions find the
                // same enemy.
                mReplaySpawnList[spawnAction.Index] = enemy;
            }
            else if (actionData is DespawnBulletAction)
            {
                var despawnAction = (DespawnBulletAction)actionData;
                var enemy = mReplaySpawnList[despawnAction.Index];
                if (enemy != null)
                {
                    // Emptying the slot means a zoom aimed at this enemy is skipped if it comes
                    // after the despawn.
                    enemy.DespawnOnBulletReplay(despawnAction.DespawnAfterShot);
                    mReplaySpawnList[despawnAction.Index] = null;
                }
            }
            else if (actionData is PlayerAnimBulletAction)
            {
                var anim = (PlayerAnimBulletAction)actionData;
                if ( !anim.Ignore )
                    Gun.Player.Anim.PlayShotAnimInfo(anim.AnimInfo);
            }
            else if (actionData is HitEffectBulletAction)
            {
                var hitEffectData = (HitEffectBulletAction)actionData;
                var viewportPos = mStage.Hud.WorldToViewport(hitEffectData.TargetWorldPos, 0f);
                // An effect is shown only for positions with positive depth from the viewport
                // conversion.
                if (viewportPos.z > 0)
                {
                    mStage.PlayHitEffect(viewportPos, null);
                }
            }
            else if (actionData is SkillEffectBulletAction)
            {
                var skillEffectData = (SkillEffectBulletAction)actionData;
                mStage.PlaySkillEffect(skillEffectData.ShootLeft, skillEffectData.AtkGrade);
            }
            else if (actionData is AudioBulletAction)
            {
                var audioData = (AudioBulletAction)actionData;
                mStage.PlayGunSound(audioData.Audio);
            }
            else if (actionData is ChainKillBulletAction)
            {
                var scoreData = (ChainKillBulletAction)actionData;
                mStage.Stat.ReplayChainKillTick(scoreData);
            }
            else if (actionData is FinishReplayAction)
            {
                FinishReplay();
            }
            else if (actionData is CloseBulletWaveAction)
            {
                mPostProcess.Close();
            }
            else if (actionData is BulletZoomCameraAction)
            {
                var zoomData = (BulletZoomCameraAction)actionData;
                // Zoom shots are picked only from killing shots, so EnemyIndex names a real slot.
                // The slot may still be empty if the despawn replayed first, and then there is no
                // zoom and no slowdown.
                var enemy = mReplaySpawnList[zoomData.EnemyIndex];
                if (enemy != null)
                {
                    if (mZoomInSound != null)
                        mZoomInSound.Play();
                    var zoomTimeRate = mCamera.PlayZoom(zoomData, mStage.Player, enemy.Position, () =>
                    {
                        SetTimeRate(1f);
                        if (mZoomOutSound != null)
                            mZoomOutSound.Play();
                    });
                    // Slows the replay clock until the lerp's callback sets it back to 1.
                    SetTimeRate(zoomTimeRate);
                }
            }
        }

        void SetTimeRate(float rate) 
        { 
            mTimeRate = rate;
        }

        void FinishReplay()
        {
            mCamera.Return();
            mPostProcess.Flash();
            mStage.Background.ShowBulletCylinder(false);
            GunAudioAsset.Play("Bullet/Sound_Bullet_ShockWaveEnd");
            mReplayMusic.FadeAndStop(2f);
        }

        /// <summary>
        /// Picks at most two zoom shots from windows around one third and two thirds of the shots.
        /// The window width is max(shotCount / 3, 3) and its half-spread is 20% of shotCount. A
        /// window starts no earlier than index 3 and no earlier than the previous window's end.
        /// With 20 shots the width is 6.67 and the spread 4, so the windows are 3 to 11 and 11 to
        /// 17.
        /// </summary>
        void FindZoomShot()
        {
            var shotCount = mShots.Count;
            var zoomCount = 2;
            var zoneWidth = LMath.Max(shotCount / (zoomCount + 1f), 3f);
            var zoneVariance = shotCount * 0.2f;
            var zoneList = new List<ShotZone>(zoomCount);
            var prevIndex = 3;
            for ( int i = 0; i < zoomCount; ++i )
            {
                var center = (i + 1) * zoneWidth;
                var startIndex = LMath.Round(center - zoneVariance);
                var endIndex = LMath.Round(center + zoneVariance);
                if (startIndex < prevIndex)
                    startIndex = prevIndex;
                // The last shot is the hidden end of the recording, with no shot after it to
                // measure a zoom against, so the windows stop before it.
                if (shotCount - 1 < endIndex)
                    endIndex = shotCount - 1;
                prevIndex = endIndex;

                // The window is visited in shuffled order, so the first killing shot of each kind
                // that is found is a random pick rather than the earliest.
                var indexList = LRandom.SnakeShuffle(startIndex, endIndex - startIndex);
                var zone = new ShotZone();
                for (int index = 0; index < indexList.Count; ++index)
                {
                    var shotIndex = indexList[index];
                    var shot = mShots[shotIndex];
                    zone.Update(shot, shotIndex);
                }

                // A window without any killing shot adds no zoom.
                if ( zone.IsValid )
                {
                    zoneList.Add(zone);
                }
            }

            mZoomShotIndices = SelectShotZone(zoneList);
            // The last shot index is appended as the terminator that MakeShotRhythm and
            // MakeAdditionalActions expect.
            mZoomShotIndices.Add(shotCount - 1);
        }

        /// <summary>
        /// Takes one shot per window, preferring double-hand, then skill, then normal, but never
        /// the same special kind twice in a row. If both windows have double-hand shots, the second
        /// falls back to skill or normal. A window whose only killing shot repeats the previous
        /// special kind adds nothing.
        /// </summary>
        List<int> SelectShotZone(List<ShotZone> zoneList)
        {
            var indexList = new List<int>(zoneList.Count);
            // 0 is normal, 1 is double-hand, 2 is skill.
            int prevShotType = 0;
            for (int i = 0; i < zoneList.Count; i++)
            {
                var zone = zoneList[i];
                if (zone.HaveDouble && prevShotType != 1)
                {
                    indexList.Add(zone.DoubleHand);
                    prevShotType = 1;
                }
                else if (zone.HaveSkill && prevShotType != 2)
                {
                    indexList.Add(zone.SkillShot);
                    prevShotType = 2;
                }
                else if (zone.HaveNormal)
                {
                    indexList.Add(zone.NormalShot);
                    prevShotType = 0;
                }
            }
            return indexList;
        }

        class Shot
        {
            public int ActionIndex;
            public PlayerAnimBulletAction Action;
            /// <summary>
            /// Slot index of the enemy this shot kills, or -1.
            /// </summary>
            public int KillEnemyIndex;

            public bool IsKillingShot
            {
                get { return KillEnemyIndex != -1; }
            }

            public bool IsDoubleHandShot
            {
                get { return Action.AnimInfo != null && Action.AnimInfo.Type == ShotAnimType.DoubleHand; }
            }

            public bool IsSkillShot
            {
                get { return Action.AnimInfo != null && Action.AnimInfo.Type == ShotAnimType.SkillShot; }
            }
        }

        /// <summary>
        /// Holds the first index of each kind of killing shot seen in a window. 0 means none, which
        /// works because windows never include index 0.
        /// </summary>
        struct ShotZone
        {
            public int NormalShot;
            public int DoubleHand;
            public int SkillShot;

            public void Update(Shot shot, int index)
            {
                if (!shot.IsKillingShot)
                    return;

                if (NormalShot == 0 && !shot.IsDoubleHandShot && !shot.IsSkillShot)
                {
                    NormalShot = index;
                }
                if (DoubleHand == 0 && shot.IsDoubleHandShot)
                {
                    DoubleHand = index;
                }
                if (SkillShot == 0 && shot.IsSkillShot)
                {
                    SkillShot = index;
                }
            }

            public bool IsValid
            {
                get { return HaveNormal || HaveDouble || HaveSkill; }
            }

            public bool HaveNormal
            {
                get { return NormalShot != 0; }
            }

            public bool HaveDouble
            {
                get { return DoubleHand != 0; }
            }

            public bool HaveSkill
            {
                get { return SkillShot != 0; }
            }
        }
    }

    public class BulletAction
    {
        /// <summary>
        /// Seconds on the recording clock, until PrepareReplay rewrites it onto the replay clock.
        /// </summary>
        public float Time;
    }

    public class SpawnBulletAction : BulletAction
    {
        public GunGameData.EnemyDataT EnemyData;
        /// <summary>
        /// Slot in the replay spawn array, shared with despawn and zoom actions.
        /// </summary>
        public int Index;
        public Vector3 Pos;
        public string AnimName;
        public float AnimTime;
    }

    public class DespawnBulletAction : BulletAction
    {
        public int Index;
        /// <summary>
        /// A despawn with this flag set is not counted as the kill of the shot that follows it.
        /// </summary>
        public bool DespawnAfterShot;
    }

    public class AudioBulletAction : BulletAction
    {
        public GunAudioAsset Audio;
    }

    public class PlayerAnimBulletAction : BulletAction
    {
        /// <summary>
        /// Set during preparation for shots hidden by a double-hand shot, for zoomed shots and for
        /// the end marker. Ignored shots play no animation but still set the replay timing.
        /// </summary>
        public bool Ignore;
        public ShotAnimInfo AnimInfo;
    }

    public class HitEffectBulletAction : BulletAction
    {
        public Vector3 TargetWorldPos;
    }

    public class SkillEffectBulletAction : BulletAction
    {
        public bool ShootLeft;
        public int AtkGrade;
    }

    public class ChainKillBulletAction : BulletAction
    {
        public int Point;
        public int ChainKill;
        public int Bonus;
    }

    public class BulletZoomCameraAction : BulletAction
    {
        public float Duration;
        /// <summary>
        /// Slot of the killed enemy; the zoom only plays if that slot still holds an enemy.
        /// </summary>
        public int EnemyIndex;
        public ShotAnimInfo AnimInfo;
    }

    public class FinishReplayAction : BulletAction
    {
    }

    public class CloseBulletWaveAction : BulletAction
    {
    }
}
