using System.Collections.Generic;
using ProtoBuf;

namespace GunStrider
{
    /// <summary>
    /// The server's account snapshot. It arrives in the responses and is copied in place by Update,
    /// so references to Gun.Account stay valid.
    /// </summary>
    [ProtoContract]
    public partial class GunAccount
    {
        [System.Flags]
        public enum AccountFlags
        {
            NameChanged = 1,
            Muffler = 2,
        }

        /// <summary>
        /// Measures the achievements are counted by, and the one-off conditions (AchievementCondition).
        /// </summary>
        [ProtoContract]
        public partial class AchieveMeasureT
        {
            // achievement id -> measured amount
            [ProtoMember(1)] public Dictionary<int, int> Counts = new Dictionary<int, int>();
            // bit n = AchievementCondition n
            [ProtoMember(2)] public int Flags;
        }

        [ProtoMember(1)] public string Id;
        [ProtoMember(2)] public UserInfo UserInfo = new UserInfo();
        // Earned gold and bought gold, kept apart.
        [ProtoMember(3)] public int Gold;
        [ProtoMember(4)] public int PaidGold;
        // gun key -> level
        [ProtoMember(5)] public Dictionary<string, int> Guns = new Dictionary<string, int>();
        // advance key -> level
        [ProtoMember(6)] public Dictionary<string, int> Advances = new Dictionary<string, int>();
        [ProtoMember(7)] public List<string> Shapes = new List<string>();
        [ProtoMember(8)] public List<string> Backgrounds = new List<string>();
        // stage id -> best record; only cleared stages have one.
        [ProtoMember(9)] public Dictionary<int, StageRecord> Records = new Dictionary<int, StageRecord>();
        // achievement id -> step value (AchievementStepInfo)
        [ProtoMember(10)] public Dictionary<int, int> Achievements = new Dictionary<int, int>();
        [ProtoMember(11)] public AchieveMeasureT AchieveMeasure = new AchieveMeasureT();
        // Product ids bought.
        [ProtoMember(12)] public List<string> Purchases = new List<string>();
        // Time (LDateTime seconds) the last rewarded shop ad was shown.
        [ProtoMember(13)] public int AdShownTime;
        [ProtoMember(14)] public string PushId;
        // Platform ids (PlatformId.Merge) bound to the account.
        [ProtoMember(15)] public List<string> PlatformIds = new List<string>();
        [ProtoMember(16)] public AccountFlags Flags;
        // Mirror of GunLocalData.BitFlags (LocalBitFlags).
        [ProtoMember(17)] public ulong BitFlags;

        public int TotalGold { get { return Gold + PaidGold; } }

        public void Update(GunAccount newAccount)
        {
            Id = newAccount.Id;
            UserInfo = newAccount.UserInfo;
            Gold = newAccount.Gold;
            PaidGold = newAccount.PaidGold;
            Guns = newAccount.Guns;
            Advances = newAccount.Advances;
            Shapes = newAccount.Shapes;
            Backgrounds = newAccount.Backgrounds;
            Records = newAccount.Records;
            Achievements = newAccount.Achievements;
            AchieveMeasure = newAccount.AchieveMeasure;
            Purchases = newAccount.Purchases;
            AdShownTime = newAccount.AdShownTime;
            PushId = newAccount.PushId;
            PlatformIds = newAccount.PlatformIds;
            Flags = newAccount.Flags;
            BitFlags = newAccount.BitFlags;
        }

        public int GetGunLevel(string gunKey)
        {
            int level;
            return gunKey != null && Guns.TryGetValue(gunKey, out level) ? level : 0;
        }

        public int GetPlayerAdvanceLevel(string advanceKey)
        {
            int level;
            return advanceKey != null && Advances.TryGetValue(advanceKey, out level) ? level : 0;
        }

        public bool HaveBackgroundAsset(string asset)
        {
            return Backgrounds.Contains(asset);
        }

        public bool AlreadyPurchased(string productId)
        {
            return Purchases.Contains(productId);
        }

        public bool HaveMuffler()
        {
            return (Flags & AccountFlags.Muffler) != 0;
        }

        public bool HaveNameChanged()
        {
            return (Flags & AccountFlags.NameChanged) != 0;
        }

        public void SetNameChanged()
        {
            Flags |= AccountFlags.NameChanged;
        }

        public bool HaveFacebookBound()
        {
            return PlatformIds.Exists(x => x.StartsWith(PlatformId.kFB + PlatformId.Separator));
        }

        /// <summary>
        /// The record of a cleared stage, else default(StageRecord).
        /// </summary>
        public StageRecord GetStageRecord(int stageId)
        {
            StageRecord record;
            Records.TryGetValue(stageId, out record);
            return record;
        }

        public AchievementStepInfo GetAchievementStepInfo(int achieveId)
        {
            int value;
            Achievements.TryGetValue(achieveId, out value);
            return new AchievementStepInfo(value);
        }
    }

    /// <summary>
    /// An account's achievement value: the low 16 bits are the last completed step, the high 16
    /// bits the last step whose reward was received. Steps are 1-based; 0 means none.
    /// </summary>
    public class AchievementStepInfo
    {
        public int CompletedStep;
        public int RewardReceivedStep;

        public AchievementStepInfo(int value)
        {
            CompletedStep = value & 0xffff;
            RewardReceivedStep = (value >> 16) & 0xffff;
        }

        public AchievementStepInfo(int completedStep, int rewardReceivedStep)
        {
            CompletedStep = completedStep;
            RewardReceivedStep = rewardReceivedStep;
        }

        public int Value { get { return CompletedStep | (RewardReceivedStep << 16); } }
    }
}
