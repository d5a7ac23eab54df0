using ProtoBuf;

namespace GunStrider
{
    /// <summary>
    /// The player's stats for a stage. heart is the hearts beyond the first life; exemption the
    /// missed shots forgiven; bulletTimeDuration is in seconds.
    /// </summary>
    [ProtoContract]
    public partial class PlayerStat
    {
        [ProtoMember(1)] public int atk;
        [ProtoMember(2)] public int heart;
        [ProtoMember(3)] public int exemption;
        [ProtoMember(4)] public int skillAtk;
        [ProtoMember(5)] public int skillMaxCount;
        [ProtoMember(6)] public int skillRecovery;
        [ProtoMember(7)] public int bulletTimeCount;
        [ProtoMember(8)] public int bulletTimeDuration;
        [ProtoMember(9)] public int goldBonus;
    }
}
