/*
 * Copies a PlayerStat into LXorData fields once, at construction; since the source fields are
 * ints, later changes to that PlayerStat do not reach this copy.
 */
using IxriVo;

namespace GunStrider
{
    /// <summary>
    /// The stats held masked (LXorData) while a stage runs; hearts and exemptions are spent on it.
    /// </summary>
    public class PlayerStatXor
    {
        public LXorData.Int atk;
        public LXorData.Int heart;
        public LXorData.Int exemption;
        public LXorData.Int skillAtk;
        public LXorData.Int skillMaxCount;
        public LXorData.Int skillRecovery;
        public LXorData.Int bulletTimeCount;
        /// <summary>
        /// The one float field: it is widened from PlayerStat's int seconds, while every other stat
        /// stays an int.
        /// </summary>
        public LXorData.Float bulletTimeDuration;
        public LXorData.Int goldBonus;

        /// <summary>
        /// Relies on the LXorData types converting implicitly from int and float; stat must not be
        /// null.
        /// </summary>
        public PlayerStatXor(PlayerStat stat)
        {
            atk = stat.atk;
            heart = stat.heart;
            exemption = stat.exemption;
            skillAtk = stat.skillAtk;
            skillMaxCount = stat.skillMaxCount;
            skillRecovery = stat.skillRecovery;
            bulletTimeCount = stat.bulletTimeCount;
            bulletTimeDuration = stat.bulletTimeDuration;
            goldBonus = stat.goldBonus;
        }
    }
}
