using System.Collections.Generic;

namespace GunStrider
{
    // The account's queries on the datasheet's types: stage ids, conditions and achievement rows.
    public partial class GunAccount
    {
        public partial class AchieveMeasureT
        {
            public bool HaveFlag(AchievementCondition c)
            {
                return (Flags & (1 << (int)c)) != 0;
            }
        }

        /// <summary>
        /// The highest story stage cleared (story ids are the stage numbers), 0 for none.
        /// </summary>
        public int GetMaxClearedStageId()
        {
            int max = 0;
            foreach (var stageId in Records.Keys)
            {
                if (StageId.IsStaging(stageId) && stageId > max)
                    max = stageId;
            }
            return max;
        }

        /// <summary>
        /// The step being worked on: the one after the last completed, or null when all are done.
        /// </summary>
        public GunGameData.AchievementDataT GetAchievementActiveStep(int achieveId, List<GunGameData.AchievementDataT> steps)
        {
            int completed = GetAchievementStepInfo(achieveId).CompletedStep;
            return completed < steps.Count ? steps[completed] : null;
        }
    }

    public static class GunAchievement
    {
        public class Progress
        {
            public int Current;
            public int Required;
        }

        /// <summary>
        /// How far the account is with a step: its measured amount against the step's value.
        /// </summary>
        public static Progress GetProgress(GunAccount account, GunGameData.AchievementDataT step)
        {
            int current;
            account.AchieveMeasure.Counts.TryGetValue(step.id, out current);
            return new Progress() { Current = current, Required = step.value };
        }
    }
}
