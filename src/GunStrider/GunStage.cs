/*
 * Runs one play session as a Unity component. StartStage removes any previous stage, creates a new
 * GameObject, registers it as Gun.Stage, and builds the HUD, phase, player, spawner, bullet time,
 * skill shot, timing, input, stats and background. Each frame while neither paused nor finished, a
 * start delay counts down first, the phase starts when it ends, and the subsystems are then
 * updated in a fixed order. Player shots enter through NormalAttack and SkillAttack and pass
 * through OnPlayerFire, which updates stats and the skill gauge and records bullet-time actions;
 * enemy shots enter through OnEnemyFire, which can end the stage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IxriVo;

namespace GunStrider
{
    public class GunStage : MonoBehaviour
    {
        /// <summary>
        /// The same value drives the HUD countdown and mStartRemainSec, so the countdown display
        /// and the phase start stay in step.
        /// </summary>
        private const float StartDelaySec = 5;

        private StageRunInfo mRunInfo;
        private StageStartInfo mStartInfo;
        private StageType mStageType;
        private StageDifficulty mDifficulty;
        private GunPlayer mPlayer;
        private GunSpawner  mSpawner;
        private GunSpawnList mSpawnList;
        private GunStageTime mTime;
        private GunBulletTime mBulletTime;
        private GunSkillShot mSkillShot;
        private GunStagePhase mPhase;
        private StagePlayLog mPlayLog;
        private GunStageInput mTouchInput;
        private GunStageStat mStageStat;
        private GunBackground mBackground;

        private bool mPaused;
        private bool mFreezeByGuide;
        private bool mFinished;
        /// <summary>
        /// Counts down from StartDelaySec; while it is positive, Update only runs the delay and
        /// shooting is blocked.
        /// </summary>
        private float mStartRemainSec;
        /// <summary>
        /// Kept so that Resume can close the pause popup that Pause opened.
        /// </summary>
        private GunPopupUI mPauseDialog;

        private BgmAudio mBgm;
        private GunAudioAsset mShotSound;
        private GunAudioAsset mSkillShotSound;
        private GunAudioAsset mMissShotCoverSound;

        private Camera mCamera;

        private GunHudUI mHudUI;

        /// <summary>
        /// Seconds of stun left after killing a civilian; a positive value blocks shooting.
        /// </summary>
        private float mStunRemainTime;

        public string RunId { get { return mRunInfo.RunId; } }
        public StageStartInfo StartInfo { get { return mStartInfo; } }
        public StageType StageType { get { return mStageType; } }
        public StageDifficulty Difficulty { get { return mDifficulty; } }
        public GunPlayer Player { get { return mPlayer; } }
        public GunSpawner Spawner { get { return mSpawner; } }
        public GunSpawnList SpawnList { get { return mSpawnList; } }
        public GunStageTime Time { get { return mTime; } }
        public GunBulletTime BulletTime { get { return mBulletTime; } }
        public GunSkillShot SkillShot { get { return mSkillShot; } }
        public GunStagePhase Phase { get { return mPhase; } }
        public StagePlayLog PlayLog { get { return mPlayLog; } }
        public GunStageStat Stat { get { return mStageStat; } }
        public GunBackground Background { get { return mBackground; } }
        public bool IsPaused { get { return mPaused; } }
        public bool FreezedByGuide { get { return mFreezeByGuide; } }
        public bool IsFinished { get { return mFinished; } }
        public bool IsPlaying { get { return !mPaused && !mFinished; } }
        
        public bool NotShootable
        {
            // Any one of these conditions blocks both normal and skill attacks.
            get { return ! IsPlaying || mBulletTime.NotPlayable || IsStartDelaying || mPhase.NotPlayable || IsPlayerStun; }
        }
        
        public BgmAudio Bgm { get { return mBgm; } }
        
        public GunHudUI Hud { get { return mHudUI; } }
        
        public bool IsPlayerStun { get { return mStunRemainTime > 0; } }

        public static void StartStage(S_StageStart startPkt)
        {
            // Only one stage exists at a time: the previous one is cleared and garbage collected
            // before the new object is created.
            if (Gun.Stage != null)
                Gun.Stage.ClearStage();

            GunUtil.CollectGarbage();
            
            var newObj = new GameObject("Stage");
            var stage = newObj.AddComponent<GunStage>();
            // Registered before Init, so anything that reaches Gun.Stage during initialisation
            // finds the new stage.
            Gun.Stage = stage;
            stage.Init(startPkt);
        }

        private void Init(S_StageStart startPkt)
        {
            mRunInfo = startPkt.RunInfo;
            mStartInfo = mRunInfo.StartInfo;
            int stageId = mStartInfo.StageId;
            GunDebug.Log("Stage Started : {0}", StageId.ToString(stageId));

            mStageType = StageId.GetStageType(stageId);
            mDifficulty = StageId.GetDifficulty(stageId);

            // Order matters here. The HUD is needed for the counter, the player and its attached
            // gun must exist before their shot sounds are read below, and mBgm is created in
            // InitBackground before Start is called.
            InitUI();
            InitCoreObjects(startPkt.PlayerStat);
            InitBackground();

            mCamera = Camera.main;

            mFinished = false;
            mPaused = false;

            mPlayer.Anim.Intro();
            mBgm.Start();
            
            mShotSound = mPlayer.AttachedGun.GetLeftGun().ShotSound;
            mSkillShotSound = mPlayer.AttachedGun.GetSkillGun().ShotSound;
            mMissShotCoverSound = GunAudioAsset.Load("_ETC/Sound_MissShotCover_bypass");
            
            mStartRemainSec = StartDelaySec;

            // Preloading needs the two shot sounds assigned just above.
            PreloadAssets();
            
            mHudUI.ShowTurn(1);
        }

        private void InitCoreObjects(PlayerStat playerStat)
        {
            mPhase = new GunStagePhase();
            mPhase.Init(this);

            mPlayer = GunPlayer.Create(mStartInfo.ShapeId);
            mPlayer.Init(this, playerStat, Gun.Account.HaveMuffler());

            var gunData = Gun.Account.GetInvenGunData(mStartInfo.GunKey);
            // The gun is attached here so that Init can later read the left and skill gun sounds.
            mPlayer.AttachedGun.Attach(gunData);

            mSpawnList = new GunSpawnList();
            // The spawner receives the same slot list the stage exposes, so attacks and spawns see
            // the same slots.
            mSpawner = new GunSpawner(mSpawnList);
            mBulletTime = new GunBulletTime(this);
            mSkillShot = new GunSkillShot(this);
            mTime = new GunStageTime(this);

            mTouchInput = gameObject.AddComponent<GunStageInput>();
            mStageStat = new GunStageStat(this);
        }

        private void InitBackground()
        {
            mBackground = gameObject.AddComponent<GunBackground>();
            mBackground.Init(this, mStartInfo.BackgroundId);
            mBackground.Load(0);

            mBgm = new BgmAudio("BGM/Sound_BGM_Stage");
        }

        private void InitUI()
        {
            mHudUI = Gun.UIManager.GetLayer<GunHudUI>();
            mHudUI.OnStartStage(this);
            Gun.UserGuide.OnStage(mHudUI.gameObject);

            // Staging stages show their own dialog; any other type borrows the id of a random
            // stage set entry only to pick the dialog text.
            var stageId = (StageType == StageType.Staging) ? mStartInfo.StageId : LRandom.SelectAny(Gun.GameData.StageSetData).stageId;
            var dialogText = Gun.String.StageDialog(stageId, mStartInfo.ShapeId);

            mHudUI.StartCounter(dialogText, StartDelaySec);
        }

        private void Update()
        {
            if (! IsPlaying)
                return;

            var deltaTime = UnityEngine.Time.deltaTime;
            
            // While the start delay runs, nothing else is updated.
            if (CheckStartDelay(deltaTime))
                return;

            // Subsystems update in a fixed order each frame: time, phase, spawner, bullet time,
            // skill UI, then stats.
            mTime.Update(deltaTime);
            mPhase.Update(deltaTime);
            mSpawner.Update(deltaTime);
            mBulletTime.Update(deltaTime);
            mSkillShot.UpdateUI();
            mStageStat.Update(deltaTime);

            if (mStunRemainTime > 0)
            {
                mStunRemainTime -= deltaTime;
                // The idle animation plays once, on the frame the stun runs out.
                if (mStunRemainTime <= 0)
                    mPlayer.Anim.Idle();
            }
        }

        /// <summary>
        /// Returns true while the delay still runs. On the frame it crosses zero, it starts the
        /// phase and returns false so that frame is simulated too: 0.01 left with a delta of 0.016
        /// becomes -0.006, starts the phase and continues. Afterwards the outer check fails, so
        /// StartPhase runs only once.
        /// </summary>
        private bool CheckStartDelay(float deltaTime)
        {
            if (mStartRemainSec > 0)
            {
                mStartRemainSec -= deltaTime;
                if (mStartRemainSec > 0)
                    return true;
                else
                    mPhase.StartPhase(); // first: when delay remain == 0
            }

            return false;
        }

        public bool IsStartDelaying
        {
            get { return mStartRemainSec > 0; }
        }

        /// <summary>
        /// Subsystems are null-checked and released in this order: skill shot, bullet time, spawner
        /// NPCs, player, background. The HUD and BGM are then shut down, the GameObject is
        /// destroyed, and the global stage, player and stat references are cleared before a final
        /// garbage collection.
        /// </summary>
        public void ClearStage()
        {
            if (mSkillShot != null)
            {
                mSkillShot.Clear();
                mSkillShot = null;
            }

            if (mBulletTime != null)
            {
                mBulletTime.Clear();
                mBulletTime = null;
            }

            if (mSpawner != null)
            {
                mSpawner.DespawnAll();
                mSpawner = null;
            }

            if (mPlayer != null)
            {
                mPlayer.Destroy();
                mPlayer = null;
            }

            if (mBackground != null)
            {
                mBackground.Clear();
                mBackground = null;
            }

            mHudUI.SetActive(false);
            mBgm.Stop();
            mPaused = false;

            mHudUI.OnClearStage();

            this.gameObject.Destroy();
            Gun.Stage = null;

            Gun.Player = null;
            Gun.PlayerStat = null;
            
            GunUtil.CollectGarbage();
        }

        /// <summary>
        /// Index -1 means the touch hit no NPC. While the guide freezes the stage, only targets the
        /// guide allows can be shot.
        /// </summary>
        public void NormalAttack(int index, Vector2 screenPos)
        {
            if (NotShootable)
                return;

            GunNpcBase target = (index == -1) ? null : mSpawnList.GetSpawnedNpc(index);
            if (mFreezeByGuide && !Gun.UserGuide.IsGuideShootable(target))
                return;

            // A miss shot, where the player's exemption covered the shot, replaces the gun sound
            // with the cover sound at the floor point under the touch.
            bool missShot = OnPlayerFire(target, (int)mPlayer.Stat.atk);

            // hit effect
            var viewportHitPos = mHudUI.ScreenToViewport(screenPos);
            PlayHitEffect(viewportHitPos, target);

            // gun shot effect, sound
            if (! missShot)
                PlayGunSound(mShotSound);
            else
            {
                mMissShotCoverSound.PlayAt(TouchToFloor(screenPos), 1f);
            }
            
            // gun shot anim
            var shotTargetPos = (target != null) ? target.Position : TouchToFloor(screenPos);
            mPlayer.Anim.Shoot(shotTargetPos);

            mPlayLog.NormalShot++;
        }

        public void SkillAttack(bool shootLeft)
        {
            if (NotShootable)
                return;

            // Slots 0 to 2 are the left side and 3 to 5 the right; each occupied slot on the
            // chosen side is hit with the skill attack.
            int startIndex = shootLeft ? 0 : 3;

            List<GunNpcBase> targetList = new List<GunNpcBase>();
            for (int i = 0; i < 3; i++)
            {
                var target = mSpawnList.GetSpawnedNpc(startIndex + i);
                if (target != null)
                {
                    OnPlayerFire(target, (int)mPlayer.Stat.skillAtk);
                    targetList.Add(target);
                }
            }

            PlayGunSound(mSkillShotSound);

            // Hit effects are placed after all damage is applied, at each target's world position
            // converted to viewport coordinates.
            for (int i = 0; i < targetList.Count; i++)
            {
                PlayHitEffect(mHudUI.WorldToViewport(targetList[i].Position, 1f), targetList[i]);
            }

            // skill shot effect 3 sets
            int atk = Gun.Account.GetPlayerAdvanceLevel("Skill_Atk");
            PlaySkillEffect(shootLeft, atk);

            mPlayer.Anim.Skill(shootLeft);
            mPlayLog.SkillShot++;
        }

        public void OnBulletStart()
        {
            mPlayLog.BulletTime++;
        }

        /// <summary>
        /// Returns true only when this shot killed the player; a player who is already dead ignores
        /// further shots.
        /// </summary>
        public bool OnEnemyFire(GunEnemy enemy)
        {
            if (mPlayer.IsDead)
                return false;

            // 탱커의 경우 특수 효과 출력
            var isTanker = (enemy.Data.type == EnemyType.Tanker);
            if (isTanker)
                PlayHitEffect(mHudUI.WorldToViewport(mPlayer.Position, 1f), null, true);

            bool playerDead = mPlayer.OnHit(enemy);

            if (! playerDead)
            {
                // When the player survives during bullet time, the firing enemy's slot is recorded
                // for despawn after its shot.
                if (mBulletTime.IsBulleting)
                {
                    var action = new DespawnBulletAction { Index = enemy.SpawnIndex, DespawnAfterShot = true };
                    mBulletTime.AddBulletAction(action);
                }

                return false;
            }

            OnPlayerDeath();
            // FinishStage receives true as its success argument only for Ranking stages, with the
            // enemy passed as the killer.
            var isRanking = (mStageType == StageType.Ranking);
            FinishStage(isRanking, enemy);

            return true;
        }

        /// <summary>
        /// Returns whether the shot was a miss shot, which an enemy hit never is; killing an enemy
        /// updates kill stats and the skill gauge and, during bullet time, records the despawn. A
        /// civilian hit asks the player for an exemption: if it is granted, the civilian is damaged
        /// with that flag, no kill is counted, no stun follows and a cover effect plays. The blood
        /// screen shows on every civilian hit. A shot at no target also asks for an exemption and
        /// counts as a miss only without one.
        /// </summary>
        private bool OnPlayerFire(GunNpcBase npc, int fireAtk)
        {
            bool missShot = false;
            
            if (npc != null)
            {
                if (npc is GunEnemy)
                {
                    var enemy = (GunEnemy)npc;
                    var enemyData = enemy.Data;
                    bool isKilled = enemy.OnDamage(fireAtk);
                    if (isKilled)
                    {
                        mStageStat.OnKillEnemy(enemyData);

                        mSkillShot.AddGauge(enemyData);

                        if (mBulletTime.IsBulleting)
                        {
                            var action = new DespawnBulletAction { Index = npc.SpawnIndex };
                            mBulletTime.AddBulletAction(action);
                        }
                    }
                }
                else if (npc is GunCivilian)
                {
                    var civilian = (GunCivilian)npc;
                    var civilianData = civilian.Data;
                    missShot = mPlayer.HaveExemptionForShot();
                    bool isKilled = civilian.OnDamage(fireAtk, missShot);
                    if (isKilled && ! missShot)
                    {
                        mStageStat.OnKillCivilian(civilianData);
                        StunPlayer();
                    }

                    if (missShot)
                        PlayCoverEffect(civilian.Position);

                    // show red blood screen
                    mHudUI.ShowBloodEffect();
                }
            }
            else
            {
                missShot = mPlayer.HaveExemptionForShot();
                if (! missShot)
                    mStageStat.OnShotMiss();
            }

            return missShot;
        }

        /// <summary>
        /// Bullet time is notified only when it is not Inactive; the stat freeze is then lifted and
        /// the background loses its player.
        /// </summary>
        private void OnPlayerDeath()
        {
            if (mBulletTime.Step != BulletStep.Inactive)
                mBulletTime.OnPlayerDeath();

            mStageStat.SetBulletTimeFreeze(false);

            mBackground.SetPlayer(null);
        }

        /// <summary>
        /// The duration comes from game data. A value of zero or less gives no stun, because
        /// IsPlayerStun stays false and no animation is scheduled; otherwise the stun animation
        /// starts 0.3 seconds later.
        /// </summary>
        private void StunPlayer()
        {
            mStunRemainTime = Gun.GameData.MiscData.stunDuration;
            
            if (mStunRemainTime > 0)
            {
                this.DelayedCall(0.3f, () =>
                {
                    mPlayer.Anim.Stun();
                });
            }
        }

        /// <summary>
        /// Intersects the touch ray with the plane y = 0 using dist = -origin.y / direction.y, so
        /// an origin at y 10 with direction y -0.5 gives dist 20 and a point at y 0. A ray parallel
        /// to the floor returns Vector3.zero.
        /// </summary>
        private Vector3 TouchToFloor(Vector2 touchPos)
        {
            var ray = mCamera.ScreenPointToRay(touchPos);
            if (ray.direction.y == 0)
                return Vector3.zero;

            var dist = -ray.origin.y / ray.direction.y;
            return ray.origin + dist * ray.direction;
        }

        /// <summary>
        /// Places a pooled particle under the HUD container at viewport coordinates, using the
        /// enemy-hit variant when the player is hit, and returns it to the pool after 0.5 seconds.
        /// During bullet time, a hit on an NPC is also recorded one unit above its position.
        /// </summary>
        public void PlayHitEffect(Vector2 viewportPos, GunNpcBase hitNpc, bool playerHit = false)
        {
            // normal particle effect
            var hitObj = Gun.ObjectPool.Acquire(playerHit ? GunObjectPool.Type.Effect_HitEffectByEnemy : GunObjectPool.Type.Effect_HitEffect);
            var hitTransform = hitObj.transform;
            hitTransform.SetParent(mHudUI.Container, false);

            mHudUI.SetUIViewportPos(hitTransform, viewportPos);
            var particle = hitObj.GetComponent<ParticleSystem>();
            particle.ForceStart();
            
            this.DelayedCall(0.5f, () =>
            {
                particle.Stop(true);
                 Gun.ObjectPool.Release(hitObj);
            });

            // when bullet timing
            if (mBulletTime.IsBulleting && hitNpc != null)
            {
                var hitWorldPos = hitNpc.Position + new Vector3(0, 1, 0);
                var action = new HitEffectBulletAction() { TargetWorldPos = hitWorldPos };
                mBulletTime.AddBulletAction(action);
            }
        }

        /// <summary>
        /// Fires one pooled particle from one unit above the player toward each of the chosen
        /// side's three spawn points, and releases each after 0.5 seconds.
        /// </summary>
        public void PlaySkillEffect(bool shootLeft, int atk)
        {
            int startIndex = shootLeft ? 0 : 3;

            var posArr = new[]
            {
                GunSceneData.SpawnPoint[startIndex], 
                GunSceneData.SpawnPoint[startIndex + 1],
                GunSceneData.SpawnPoint[startIndex + 2]
            };

            // Selects one of four consecutive pool types starting at Effect_SkillBullet1, with the
            // advance level clamped to 0 to 3.
            var poolType = GunObjectPool.Type.Effect_SkillBullet1 + LMath.Clamp(atk, 0, 3);

            for (int i = 0; i < posArr.Length; i++)
            {
                var hitObj = Gun.ObjectPool.Acquire(poolType);
                hitObj.SetTransient();
                var hitTransform = hitObj.transform;
                hitTransform.position = GunSceneData.PlayerPos + new Vector3(0, 1, 0);
                hitTransform.rotation = Quaternion.LookRotation(posArr[i] - GunSceneData.PlayerPos, Vector3.up);

                var particle = hitObj.GetComponentInChildren<ParticleSystem>();
                particle.Clear(true);
                particle.Play(true);

                this.DelayedCall(0.5f, () =>
                {
                    Gun.ObjectPool.Release(hitObj);
                });
            }

            // when bullet timing
            if (mBulletTime.IsBulleting)
            {
                // The recorded grade is the advance level before clamping.
                var action = new SkillEffectBulletAction() { ShootLeft = shootLeft, AtkGrade = atk };
                mBulletTime.AddBulletAction(action);
            }
        }

        /// <summary>
        /// Raised one unit above the given position and turned toward the player, then released
        /// after one second.
        /// </summary>
        public void PlayCoverEffect(Vector3 pos)
        {
            var coverObj = Gun.ObjectPool.Acquire(GunObjectPool.Type.Effect_Cover);
            coverObj.SetTransient();
            var coverTransform = coverObj.transform;
            coverTransform.position = pos + new Vector3(0, 1, 0);
            coverTransform.rotation = Quaternion.LookRotation(GunSceneData.PlayerPos - pos, Vector3.up);

            var particle = coverObj.GetComponentInChildren<ParticleSystem>();
            particle.Clear(true);
            particle.Play(true);

            this.DelayedCall(1.0f, () =>
            {
                Gun.ObjectPool.Release(coverObj);
            });
        }

        /// <summary>
        /// During bullet time the sound plays at 0.6 instead of 1.0 and is also recorded as a
        /// bullet action.
        /// </summary>
        public void PlayGunSound(GunAudioAsset audio)
        {
            if (! mBulletTime.IsBulleting)
                audio.PlayAt(GunSceneData.PlayerPos, 1.0f);
            else
            {
                audio.PlayAt(GunSceneData.PlayerPos, 0.6f);

                var action = new AudioBulletAction() { Audio = audio };
                mBulletTime.AddBulletAction(action);
            }
        }

        public void OnStageModeSuccess()
        {
            // Finishes as a success with no killer.
            FinishStage(true, null);
        }

        private void FinishStage(bool success, GunEnemy killer)
        {
            // Setting mFinished stops Update, attacks and pausing; the added GunStageFinish
            // component takes over with the result and the killer.
            mFinished = true;
            var finish = gameObject.AddComponent<GunStageFinish>();
            finish.Init(this, success, killer);
        }

        public void GotoLobby()
        {
            // The stage is cleared before the lobby starts.
            ClearStage();
            Gun.MainUI.StartLobby(false);
        }

        public void Pause()
        {
            // Ignored once finished, already paused or frozen by the guide. Otherwise it pauses
            // the player animation, every NPC and bullet time, then shows the pause popup.
            if (mFinished || mPaused || mFreezeByGuide)
                return;
            
            mPaused = true;
            mPlayer.Anim.SetPause(true);
            mSpawner.SetAllPause(true);
            mBulletTime.SetPause(true);

            mPauseDialog = GunPopupUI.Show(GunPopupUI.PopupType.PauseDialog);
            
        }

        public void Resume()
        {
            // Only undoes a Pause; the popup is closed here if it is still held.
            if (! mPaused)
                return;

            mPaused = false;
            mPlayer.Anim.SetPause(false);
            mSpawner.SetAllPause(false);
            mBulletTime.SetPause(false);

            if (mPauseDialog != null)
            {
                mPauseDialog.Close();
                mPauseDialog = null;
            }
        }

        private void OnApplicationPause(bool pause)
        {
            // Unity calls this when the app loses or regains focus; only losing focus pauses, and
            // returning to the app does not resume.
            if (pause)
                Pause();
        }

        public void OnBackButton()
        {
            // Plays a UI sound, then pauses under Pause's own conditions.
            Gun.Assets.UISound1.Play();
            Pause();
        }

        private void PreloadAssets()
        {
            // Only the two gun sounds are preloaded; the miss-cover sound is loaded in Init.
            mShotSound.Preload();
            mSkillShotSound.Preload();
        }

        public void GuideFreeze(bool freeze)
        {
            // No effect while paused, finished or already in the requested state. Freezing sets
            // the spawner time rate to 0, which halts NPC ticks, and stops spawning; unfreezing
            // sets the rate to 1 rather than restoring an earlier rate.
            if (mPaused || mFinished || (freeze == mFreezeByGuide))
                return;

            mFreezeByGuide = freeze;
            mSpawner.SetTimeRate((! freeze) ? 1 : 0);
            mSpawner.FreezeSpawn(freeze);
        }
    }
}
