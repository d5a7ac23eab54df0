/*
 * Maps stage numbers and difficulties into one int id space. Story stages sit below 1000 and the
 * three ranking stages at 1000 to 1002. The predicates, the difficulty lookup and the text form
 * all classify an id by those ranges.
 */
namespace GunStrider
{
    public enum StageType
    {
        Staging = 0,    // story mode
        Ranking = 1,
    }

    public enum StageDifficulty
    {
        Easy = 0,
        Normal = 1,
        Hard = 2,
    }

    /// <summary>
    /// Stage ids are plain ints: a story stage is its number (1, 2, ...; eight stages a difficulty),
    /// a ranking stage is RankingBase plus its difficulty.
    /// </summary>
    public static class StageId
    {
        const int RankingBase = 1000;
        const int StagesPerDifficulty = 8;

        public static int Staging(int stageNo)
        {
            return stageNo;
        }

        public static int Ranking(StageDifficulty difficulty)
        {
            return RankingBase + (int)difficulty;
        }

        public static bool IsStaging(int stageId)
        {
            // Ids 0 and below, and 1003 and up, are neither staging nor ranking; 1000 to 1002 are
            // never staging.
            return 0 < stageId && stageId < RankingBase;
        }

        public static bool IsRanking(int stageId)
        {
            return RankingBase <= stageId && stageId <= RankingBase + (int)StageDifficulty.Hard;
        }

        public static StageType GetStageType(int stageId)
        {
            // Anything outside the ranking range counts as Staging, including 0 or 5000.
            return IsRanking(stageId) ? StageType.Ranking : StageType.Staging;
        }

        public static StageDifficulty GetDifficulty(int stageId)
        {
            if (IsRanking(stageId))
                return (StageDifficulty)(stageId - RankingBase);
            // Stages 1-8 Easy, 9-16 Normal, 17 and on Hard.
            int index = (stageId - 1) / StagesPerDifficulty;
            // Clamped at both ends. Stage 0 gives (0-1)/8 = 0 (Easy), stage -10 gives -1 raised to
            // Easy, and stage 30 gives 3, held at Hard.
            return (StageDifficulty)System.Math.Min(System.Math.Max(index, 0), (int)StageDifficulty.Hard);
        }

        public static string ToString(int stageId)
        {
            if (IsRanking(stageId))
                return "Ranking " + GetDifficulty(stageId);
            return "Staging " + stageId + " (" + GetDifficulty(stageId) + ")";
        }
    }
}
