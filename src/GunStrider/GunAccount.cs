/*
 * Tells listeners when the account changes and pushes completed achievement steps to the
 * platform's achievement store. UpdateWithEvent merges new data into the account, then raises the
 * shared static OnAccountUpdated event. GunAchievementChecker subscribes to that event in Init and
 * asks the platform for the store's unlock states. On each update, it reports every store
 * achievement the account has completed but the cached states still show as locked. Updates that
 * arrive before the states load are ignored.
 */
using IxriVo;
using System.Collections.Generic;
using System.Linq;

namespace GunStrider
{
    public static class GunAccountExt
    {
        public static void UpdateWithEvent(this GunAccount account, GunAccount newAccount)
        {
            account.Update(newAccount);
            // Listeners get null as the previous account, so they cannot compare old and new
            // values.
            GunAccountEvents.OnUpdated(null);
        }
    }

    public class GunAccountEvents
    {
        public static event System.Action<GunAccount> OnAccountUpdated;

        public static void ClearEvents()
        {
            OnAccountUpdated = null;
        }

        public static void OnUpdated(GunAccount prevAccount)
        {
            if (OnAccountUpdated != null)
                OnAccountUpdated(prevAccount);
        }

        // friend. call when updated only client. not server
        public static void FireLocalUpdate()
        {
            if (OnAccountUpdated != null)
                OnAccountUpdated(null);
        }
    }

    public static class GunAchievementChecker
    {
        /// <summary>
        /// Store unlock flags keyed by store achievement id. The field stays null until the
        /// platform load callback runs. An entry is set to true once it is reported, so the same id
        /// is not reported again while it stays cached.
        /// </summary>
        static Dictionary<string, bool> mAchievementStates;

        public static void Init()
        {
            GunAccountEvents.OnAccountUpdated += OnAccountUpdated;
            Gun.Platform.LoadAchievements(OnAchievementLoaded);
        }

        static void OnAchievementLoaded(Dictionary<string, bool> states)
        {
            mAchievementStates = states;
            if (states!=null)
                GunDebug.Log("AchievementLoaded : total={0} / achieved={1}", states.Count, states.Count(x=>x.Value));

            // Runs one check as soon as the states arrive, so progress earned before loading
            // finished is still reported.
            OnAccountUpdated(null);
        }

        static void OnAccountUpdated(GunAccount prev)
        {
            if (Gun.Platform.IsLogin == false)
                return;
            if (mAchievementStates == null)
                return;

            GunAccount account = Gun.Account;
            if (account.Achievements == null)
                return;

            var idToSteps = Gun.GameData.AchievementData.GroupByIds();
            List<string> unlockIds = new List<string>();

            foreach (var userAchievement in account.Achievements)
            {
                int achieveId = userAchievement.Key;
                AchievementStepInfo stepInfo = new AchievementStepInfo(userAchievement.Value);
                int completedStep = stepInfo.CompletedStep;

                var achieveSteps = idToSteps[achieveId];
                // Step n maps to list index n-1. For example, completedStep 3 reads indices 0, 1
                // and 2. Steps without a valid store id are skipped.
                for (int step = 1; step <= completedStep; step++)
                {
                    GunGameData.AchievementDataT achieveStep = achieveSteps[step-1];
                    if ( achieveStep.storeAchievementId.IsValid() )
                        unlockIds.Add(achieveStep.storeAchievementId);
                }
            }

            for (int i = 0; i < unlockIds.Count; i++)
            {
                string achievementId = unlockIds[i];
                bool unlocked;
                // Ids missing from the store map are skipped. Only ids the cache shows as locked
                // are reported, always with progress 100.
                if (mAchievementStates.TryGetValue(achievementId, out unlocked) && unlocked == false)
                {
                    mAchievementStates[achievementId] = true;
                    Gun.Platform.ReportAchievement(achievementId, 100);
                }
            }
        }

    }
}
