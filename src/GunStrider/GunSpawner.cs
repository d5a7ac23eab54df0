/*
 * Decides when and what NPCs appear in the spawn slots of a GunSpawnList, and drives their
 * per-frame ticking and time scaling. SetPhaseData must be called before anything spawns, because
 * UpdateSpawn does nothing while phase data is null. Each Update first advances any time-rate
 * tween. It then counts the enemy timer down and, when it expires, spawns an enemy wave followed
 * by a civilian attempt, and finally ticks every occupied slot. An override interval and count can
 * temporarily replace the phase values, and the current time rate is pushed to existing NPCs and
 * given to each newly spawned one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IxriVo;

namespace GunStrider
{
    public class GunSpawner
    {
        /// <summary>
        /// Slot table shared with the owning stage; spawns are placed into it and despawns are
        /// removed from it.
        /// </summary>
        private GunSpawnList mSpawnList;
        private GunGameData.StagePhaseData mPhaseData;
        private StageDifficulty mPhaseDifficulty;
        private int mRepeatCount;
        /// <summary>
        /// Civilian data of the phase difficulty, mapped to its ratio, which serves as the
        /// selection weight for each civilian spawned.
        /// </summary>
        private Dictionary<GunGameData.NpcDataT, float> mCivilianList;
        private float mSpawnInterval;

        /// <summary>
        /// Seconds until the next wave. It is refilled from the override or phase interval, and
        /// overshoot is not carried over.
        /// </summary>
        private float mEnemyRemainTime;
        /// <summary>
        /// Civilian cooldown, only consulted when the phase civilian ratio is below 1.
        /// </summary>
        private float mCivilianRemainTime;
        private bool mFreezeSpawn;

        private float mOverrideInterval;
        private int mOverrideSpawnCount;

        private bool mNoCivilian;

        /// <summary>
        /// Target rate and seconds left of a tween started by SetTimeRate with a duration; a
        /// duration of zero means no tween is running.
        /// </summary>
        private float mTimeRateDest;
        private float mTimeRateDuration;

        private float mTimeRate = 1;

        public GunSpawner(GunSpawnList spawnList)
        {
            mSpawnList = spawnList;
        }

        public float TimeRate
        {
            get { return mTimeRate; }
        }

        public void SetPhaseData(GunGameData.StagePhaseData phaseData, int repeatCount, float spawnIntervalModification)
        {
            mPhaseData = phaseData;
            mPhaseDifficulty = phaseData.difficulty;
            mRepeatCount = repeatCount;
            // The interval changes with each repeat and is clamped to at least 0.1 seconds:
            // spawnInterval 2, repeat 3 and modification -0.2 give 1.4, while a modification of -1
            // would give -1 and becomes 0.1.
            mSpawnInterval = LMath.Max(0.1f, phaseData.spawnInterval + repeatCount * spawnIntervalModification);
            mCivilianList = Gun.GameData.NpcData
                .Where(x => x.difficulty == mPhaseDifficulty)
                .ToDictionary(x => x, x => x.ratio);
        }

        public void FreezeSpawn(bool freeze)
        {
            mFreezeSpawn = freeze;
        }

        /// <summary>
        /// Zeroing only the enemy timer makes the next UpdateSpawn start a wave; the civilian
        /// cooldown is left as is.
        /// </summary>
        public void ResetRemainTime()
        {
            mEnemyRemainTime = 0;
        }

        /// <summary>
        /// The first override wave waits a full override interval because the timer is set to it; a
        /// count of zero or less falls back to the phase maxCount.
        /// </summary>
        public void SetSpawnOverride(float interval, int count, bool noCivilian)
        {
            mOverrideInterval = interval;
            mOverrideSpawnCount = count;
            mEnemyRemainTime = interval;
            mNoCivilian = noCivilian;
        }

        public void ClearSpawnOverride()
        {
            SetSpawnOverride(0, 0, false);
            // The timer restarts at the phase interval, replacing the zero that SetSpawnOverride
            // just set, so no wave fires at once.
            mEnemyRemainTime = mSpawnInterval;
        }

        public void Update(float deltaTime)
        {
            // The tween runs before spawning so that NPCs spawned this frame get the updated rate.
            if (mTimeRateDuration > 0)
            {
                var timeRate = LMath.MoveTowards(mTimeRate, mTimeRateDest, mTimeRateDuration, deltaTime);
                mTimeRateDuration -= deltaTime;
                InternalSetTimeRate(timeRate);
            }

            UpdateSpawn(deltaTime);
            TickNpc(deltaTime);
        }

        private void UpdateSpawn(float deltaTime)
        {
            // Freezing stops both timers but not NPC ticking, which TickNpc does separately.
            if (mFreezeSpawn || mPhaseData == null)
                return;

            if (GunDevCommand.NoSpawn)
                return;

            mEnemyRemainTime -= deltaTime;
            if (! mNoCivilian)
                mCivilianRemainTime -= deltaTime;

            if (mEnemyRemainTime <= 0)
            {
                mEnemyRemainTime = mOverrideInterval > 0 ? mOverrideInterval : mSpawnInterval;
                SpawnEnemies();
                if (! mNoCivilian)
                    SpawnCivilians();
            }
        }

        private void SpawnEnemies()
        {
            // With a positive count, the count table gives weights for how many enemies to make
            // (selected value plus one), and each type is drawn from the phase ratio weights. With
            // zero or less, each type gets its ratio rounded as a fixed number of copies, so
            // ratios of 2 and 1 give two and one.
            var spawnCount = mOverrideSpawnCount <= 0 ? mPhaseData.maxCount : mOverrideSpawnCount;
            
            List<EnemyType> typeList = new List<EnemyType>();

            if (spawnCount > 0)
            {
                var spawnRatios = Gun.GameData.SpawnCountRatioData[spawnCount].ratio;
                var candCount = LRandom.Select(spawnRatios) + 1;

                for (int i = 0; i < candCount; i++)
                {
                    var ratio = mPhaseData.ratio;
                    var type = LRandom.Select(ratio);
                    typeList.Add(type);
                }
            }
            else
            {
                foreach (var pair in mPhaseData.ratio)
                {
                    var type = pair.Key;
                    var spawnRatio = pair.Value;
                    var candCount = LMath.Round(spawnRatio);

                    for (int i = 0; i < candCount; i++)
                        typeList.Add(type);
                }
            }

            // Shuffling keeps the type order from matching the slot order, which matters most in
            // the fixed-copy branch.
            LRandom.Shuffle(typeList);

            // Fewer indices than types may come back, and the surplus types are dropped; because
            // typeList[i] is read per index, the index list must not be longer than typeList.
            var spawnableIndices = mSpawnList.GetSpawnableIndices(typeList.Count);
            for (int i = 0; i < spawnableIndices.Count; i++)
            {
                var type = typeList[i];
                var data = Gun.GameData.FindEnemyData(mPhaseDifficulty, type);
                int index = spawnableIndices[i];

                GunEnemy enemy = GunEnemy.Acquire(data);
                enemy.SpawnIndex = index;
                // Attack speed scales with repeats: repeat 2 with atkSpeed_Modify 0.1 passes 0.2.
                enemy.Init(mRepeatCount * data.atkSpeed_Modify);
                enemy.SetTimeRate(mTimeRate);

                mSpawnList.SetSpawn(index, enemy);

                // During bullet time the spawn is also recorded as an action holding the enemy's
                // start position.
                if (Gun.Stage.BulletTime.IsBulleting)
                {
                    var action = new SpawnBulletAction
                    {
                        EnemyData = data,
                        Index = index,
                        Pos = enemy.InitialPosition
                    };
                    Gun.Stage.BulletTime.AddBulletAction(action);
                }
            }
        }

        private void SpawnCivilians()
        {
            // A ratio below 1 is a chance of one civilian, tried only once the cooldown has run
            // out. From 1 up it is a rounded count that ignores the cooldown, and below 0.001
            // nothing spawns.
            var spawnRate = mPhaseData.ratio_Npc;
            if (spawnRate < 0.001f)
                return;

            int spawnCount = 0;
            if (spawnRate < 1)
            {
                if (mCivilianRemainTime > 0)
                    return;

                if (LRandom.Test(spawnRate))
                    spawnCount = 1;
            }
            else
            {
                spawnCount = LMath.Round(spawnRate);
            }

            var spawnableIndices = mSpawnList.GetSpawnableIndices(spawnCount);
            for (int i = 0; i < spawnableIndices.Count; i++)
            {
                var index = spawnableIndices[i];
                var data = LRandom.Select(mCivilianList);
                var civilian = GunCivilian.Acquire(data);
                civilian.SpawnIndex = index;
                civilian.Init();
                civilian.SetTimeRate(mTimeRate);

                mSpawnList.SetSpawn(index, civilian);

                // The cooldown takes the value of the last civilian spawned in this call.
                mCivilianRemainTime = data.respawnCooltime;

                Gun.UserGuide.OnSpawn(civilian);
            }
        }

        private void TickNpc(float deltaTime)
        {
            // A rate of zero, as GuideFreeze sets, halts every NPC by skipping ticks entirely.
            if (mTimeRate == 0)
                return;

            for (int i = 0; i < GunSpawnList.MaxCount; i++)
            {
                var npc = mSpawnList.GetSpawnedNpc(i);
                if (npc != null)
                    npc.Tick(deltaTime);
            }
        }

        /// <summary>
        /// Releases the NPC, marks it slotless with -1, then removes it from the spawn list.
        /// </summary>
        public void Despawn(GunNpcBase npc)
        {
            npc.Release();
            npc.SpawnIndex = -1;
            mSpawnList.SetDespawn(npc);
        }

        public void DespawnAll()
        {
            foreach (var npc in mSpawnList.NpcList)
                Despawn(npc);
        }

        /// <summary>
        /// Only enemies flagged Finished are removed; civilians stay.
        /// </summary>
        public void DespawnFinished()
        {
            foreach (var enemy in mSpawnList.EnemyList)
            {
                if (enemy.Finished)
                    Despawn(enemy);
            }
        }

        public void DespawnExcept(GunNpcBase exceptNpc)
        {
            foreach (var npc in mSpawnList.NpcList)
            {
                if (npc != exceptNpc)
                    Despawn(npc);
            }
        }

        /// <summary>
        /// Only NPCs already in the list get the rate; new ones receive mTimeRate when spawned.
        /// </summary>
        private void InternalSetTimeRate(float timeRate)
        {
            mTimeRate = timeRate;

            foreach (var npc in mSpawnList.NpcList)
                npc.SetTimeRate(timeRate);
        }

        /// <summary>
        /// Setting a rate immediately also cancels a tween and makes its target equal to the new
        /// rate.
        /// </summary>
        public void SetTimeRate(float timeRate)
        {
            if (timeRate == mTimeRate)
                return;

            InternalSetTimeRate(timeRate);

            // cancel any duration tweener-
            mTimeRateDuration = 0;
            mTimeRateDest = timeRate;
        }

        public void SetTimeRate(float timeRate, float duration)
        {
            // A non-positive duration applies at once; otherwise Update moves the rate toward the
            // target over the duration.
            if (duration <= 0)
            {
                SetTimeRate(timeRate);
                return;
            }

            mTimeRateDest = timeRate;
            mTimeRateDuration = duration;
        }

        /// <summary>
        /// 시간계수만 변경(가속중일수도 있으므로) 실제 적용은 하지 않음
        /// </summary>
        public void SetTimeRateNoApply(float timeRate)
        {
            // Live NPCs keep their old rate, but TickNpc's zero check and later spawns use the new
            // value.
            mTimeRate = timeRate;
            mTimeRateDuration = 0;
        }

        public void SetAllPause(bool pause)
        {
            foreach (var npc in mSpawnList.NpcList)
                npc.SetPause(pause);
        }
        
        public void SetAllActive(bool active)
        {
            foreach (var npc in mSpawnList.NpcList)
                npc.SetActive(active);
        }
    }
}
