using UnityEngine;
using IxriVo;

namespace GunStrider
{
    public enum BulletStep
    {
        Inactive,
        InGame,
        Bullet,
        Replay,
    }

    /// <summary>
    /// The stage's slow motion. During play (InGame) the gauge charges; holding the player with a
    /// full gauge starts bullet time (Bullet): NPCs slow down and every action is recorded for
    /// bulletTimeDuration seconds. Then the recorded actions are replayed (Replay) and play goes on.
    /// Death, success and clearing the stage end it (Inactive).
    /// </summary>
    public class GunBulletTime
    {
        // Play time that fills the gauge.
        const float ChargeSec = 20f;
        // How long the finger must rest on the player to start bullet time.
        const float HoldSec = 0.5f;
        const float NoticeSec = 1f;
        const float BulletNpcTimeRate = 0.1f;

        GunStage mStage;
        BulletStep mStep;
        GunBulletTimeReplay mReplay;
        GunBulletTimePP mPostProcess;
        GunBulletTimeUI.Notice mNotice;
        GunBulletTimeUI.Gauge mGaugeUI;
        float mCharge;
        int mRemainCount;
        float mElapsed;

        public GunBulletTime(GunStage stage)
        {
            mStage = stage;
            mReplay = new GunBulletTimeReplay(stage);
            mPostProcess = Camera.main.GetComponent<GunBulletTimePP>();
            mNotice = new GunBulletTimeUI.Notice(stage.Hud.FindChild("BulletTime_CutScene"));
            mGaugeUI = new GunBulletTimeUI.Gauge(stage.Hud.FindChild("Bottom_Info/Bullet Time"));
            mRemainCount = (int)Gun.PlayerStat.bulletTimeCount;
            mStep = BulletStep.InGame;
        }

        public BulletStep Step { get { return mStep; } }
        public bool IsBulleting { get { return mStep == BulletStep.Bullet; } }
        public bool NotPlayable { get { return mStep == BulletStep.Replay; } }

        bool Usable
        {
            get { return mRemainCount > 0 && LocalBitFlags.Guide_BulletTime.Get(); }
        }

        public void Update(float deltaTime)
        {
            switch (mStep)
            {
                case BulletStep.InGame:
                    if (! Usable)
                        break;
                    if (! mStage.FreezedByGuide)
                        mCharge = LMath.Min(mCharge + deltaTime / ChargeSec, 1f);
                    mGaugeUI.SetCharging(mCharge);
                    break;

                case BulletStep.Bullet:
                    mElapsed += deltaTime;
                    if (mElapsed < NoticeSec)
                        mNotice.Animate(mElapsed / NoticeSec);
                    else
                        mNotice.Close();

                    var duration = Gun.PlayerStat.bulletTimeDuration.Value;
                    mGaugeUI.SetConsume(mElapsed, duration);
                    if (mElapsed >= duration)
                        StartReplay();
                    break;

                case BulletStep.Replay:
                    mReplay.Camera.Tick(deltaTime);
                    if (mReplay.TickReplay(deltaTime))
                        EndReplay();
                    break;
            }
        }

        public void OnTouchHold(GunStageInput.TouchInfo touchInfo)
        {
            if (mStep != BulletStep.InGame || mStage.NotShootable || ! Usable || mCharge < 1f)
                return;

            if (UnityEngine.Time.time - touchInfo.DownTime >= HoldSec)
            {
                StartBullet();
                // The same touch must not go on to a skill shot.
                touchInfo.HoldPlayer = false;
            }
        }

        public void OnTouchRelease()
        {
        }

        public void RefillGauge()
        {
            mCharge = 1f;
        }

        public void AddBulletAction(BulletAction action)
        {
            action.Time = mElapsed;
            mReplay.AddAction(action);
        }

        void StartBullet()
        {
            mStep = BulletStep.Bullet;
            mElapsed = 0;
            mCharge = 0;
            --mRemainCount;

            // The enemies already on the field are the replay's first spawns.
            for (int i = 0; i < GunSpawnList.MaxCount; ++i)
            {
                var enemy = mStage.SpawnList.GetSpawnedNpc(i) as GunEnemy;
                if (enemy != null)
                    AddBulletAction(new SpawnBulletAction { EnemyData = enemy.Data, Index = i, Pos = enemy.Position });
            }

            // The guide is told first: ending its freeze sets the NPCs' time rate back to 1.
            Gun.UserGuide.OnSkillShotOrBulletTime();
            mStage.OnBulletStart();
            mStage.Player.Anim.BulletTime();
            mStage.Spawner.SetTimeRate(BulletNpcTimeRate);
            mStage.Stat.SetBulletTimeFreeze(true);
            mStage.Background.OnBulletTime(mStep);
            mPostProcess.Open();
            mNotice.Open();
        }

        void StartReplay()
        {
            // The wave closes when the replay reaches the end of the recording.
            AddBulletAction(new CloseBulletWaveAction());
            mStep = BulletStep.Replay;
            mNotice.Close();
            mGaugeUI.SetHide();
            mStage.Spawner.SetTimeRate(0);
            mStage.Spawner.FreezeSpawn(true);
            mStage.Background.OnBulletTime(mStep);
            mReplay.PrepareReplay(mPostProcess);
        }

        void EndReplay()
        {
            mReplay.Clear();
            mStage.Spawner.FreezeSpawn(false);
            mStage.Spawner.SetTimeRate(1);
            mStage.Stat.ReplayChainKillTick(null);
            mStage.Stat.SetBulletTimeFreeze(false);
            mStep = BulletStep.InGame;
            mStage.Background.OnBulletTime(mStep);
        }

        public void SetPause(bool pause)
        {
            // The stage stops calling Update while paused, so the recording and the replay wait.
        }

        public void OnPlayerDeath()
        {
            Stop();
        }

        public void OnStageSuccess()
        {
            Stop();
            mStage.OnStageModeSuccess();
        }

        public void Clear()
        {
            Stop();
        }

        void Stop()
        {
            if (mStep == BulletStep.Bullet || mStep == BulletStep.Replay)
            {
                mNotice.Close();
                mReplay.Clear();
                mPostProcess.CloseImmediately();
                mStage.Stat.SetBulletTimeFreeze(false);
            }
            mGaugeUI.SetHide();
            mStep = BulletStep.Inactive;
            mStage.Background.OnBulletTime(mStep);
        }
    }
}
