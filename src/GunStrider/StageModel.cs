using System.Collections.Generic;
using ProtoBuf;

namespace GunStrider
{
    /// <summary>
    /// A stage's record. A struct, so default(StageRecord) is the "no record" value whose Point is 0.
    /// </summary>
    [ProtoContract]
    public struct StageRecord
    {
        [ProtoMember(1)] public int Point;
        [ProtoMember(2)] public int TotalKill;
        [ProtoMember(3)] public int ChainKill;
        [ProtoMember(4)] public int NpcKill;
        [ProtoMember(5)] public int MissShot;
        [ProtoMember(6)] public int Seconds;
        [ProtoMember(7)] public string ShapeId;

        /// <summary>
        /// 0 to 3 grades: one for a clear, one for no civilian killed, one for no missed shot.
        /// </summary>
        public int GetGrade()
        {
            if (Point <= 0)
                return 0;
            int grade = 1;
            if (NpcKill == 0)
                grade++;
            if (MissShot == 0)
                grade++;
            return grade;
        }
    }

    [ProtoContract]
    public struct StageStartInfo
    {
        [ProtoMember(1)] public int StageId;
        [ProtoMember(2)] public string GunKey;
        [ProtoMember(3)] public string ShapeId;
        [ProtoMember(4)] public string BackgroundId;
        // Id of the video ad watched before the stage; null when none was.
        [ProtoMember(5)] public string VideoAdsId;
        [ProtoMember(6)] public bool Retry;
    }

    [ProtoContract]
    public struct StageRunInfo
    {
        [ProtoMember(1)] public string RunId;
        [ProtoMember(2)] public StageStartInfo StartInfo;
    }

    [ProtoContract]
    public struct StagePlayLog
    {
        [ProtoMember(1)] public int NormalShot;
        [ProtoMember(2)] public int SkillShot;
        [ProtoMember(3)] public int BulletTime;
    }

    [ProtoContract]
    public class StageGoldInfo
    {
        // Gold won by the play, the bonus included; the first clear gold comes on top.
        [ProtoMember(1)] public int Gold;
        // Bonus in percent of the pure gold.
        [ProtoMember(2)] public int GoldBonus;
        [ProtoMember(3)] public int FirstClearGold;

        public void ExtractGold(out int pureGold, out int bonusGold)
        {
            pureGold = Gold * 100 / (100 + GoldBonus);
            bonusGold = Gold - pureGold;
        }
    }

    [ProtoContract]
    public class UserInfo
    {
        [ProtoMember(1)] public string Name;
        // URL of the profile picture.
        [ProtoMember(2)] public string Thumbnail;
    }

    [ProtoContract]
    public class SocialInfo
    {
        // Platform ids (PlatformId.Merge) of the friends.
        [ProtoMember(1)] public List<string> Friends;
        [ProtoMember(2)] public string Thumbnail;
    }
}
