/*
 * Declares the protocol buffer messages the client and server exchange, one request and one
 * response class per server path, each field fixed by its ProtoMember number. S_Login hands back
 * the session id and cipher key for the later requests. It includes a datasheet only when the
 * client's cached hash is stale. A stage runs C_StageStart then C_StageResult, tied by the RunId
 * from S_StageStart, which C_StageVideoAds repeats for its reward. A purchase carries
 * C_PurchasePrepare's ServerKey through the store purchase into C_Purchase. Many responses return
 * a GunAccount for the client to replace its copy.
 */
using ProtoBuf;
using IxriVo.Packet;

namespace GunStrider
{
    // Requests (C_X) and responses (S_X) of the server path "X"; protocol buffers through IxriVo.Packet.

    [ProtoContract]
    public class C_Login
    {
        [ProtoMember(1)] public string AccountId;
        [ProtoMember(2)] public string PlatformId;
        [ProtoMember(3)] public string PlatformName;
        [ProtoMember(4)] public int ClientVersion;
        /// <summary>
        /// The Hash2 of the datasheet the client has cached, as received in S_Datasheet.Hash2.
        /// </summary>
        [ProtoMember(5)] public string DatasheetHash2;
        /// <summary>
        /// Expected in the ranking id range of StageId, i.e. 1000 plus a difficulty.
        /// </summary>
        [ProtoMember(6)] public int LastRankingStageId;
        [ProtoMember(7)] public string Locale;
        [ProtoMember(8)] public DeviceLogInfo DeviceInfo;
    }

    [ProtoContract]
    public class S_Login
    {
        [ProtoMember(1)] public string SessionId;
        // Base64 of the cipher key of the session's later requests
        [ProtoMember(2)] public string CipherKey;
        [ProtoMember(3)] public GunAccount Account;
        // null when the client's cached datasheet (C_Login.DatasheetHash2) is the latest
        [ProtoMember(4)] public S_Datasheet Datasheet;
        // seconds, LDateTime
        [ProtoMember(5)] public int ServerNow;
        // 123 opens the developer panel
        [ProtoMember(6)] public int Token;
        // board of C_Login.LastRankingStageId's difficulty
        [ProtoMember(7)] public LeaderBoardData RankingData;
    }

    // Also cached on the device as JSON (GunUtil.SaveCachedDatasheet).
    [ProtoContract]
    public class S_Datasheet
    {
        /// <summary>
        /// The value the client later sends as C_Login.DatasheetHash2 once this sheet is cached.
        /// </summary>
        [ProtoMember(1)] public string Hash2;
        // GunGameData as JSON
        [ProtoMember(2)] public string GameData;
        // string table CSV
        [ProtoMember(3)] public string StringTable;
    }

    [ProtoContract]
    public class C_SyncFlags
    {
        /// <summary>
        /// Flags packed in a 64-bit field, so at most 64 distinct flags fit.
        /// </summary>
        [ProtoMember(1)] public ulong BitFlags;
    }

    /// <summary>
    /// No fields: the reply carries nothing beyond its arrival.
    /// </summary>
    [ProtoContract]
    public class S_SyncFlags
    {
    }

    [ProtoContract]
    public class C_Dev
    {
        /// <summary>
        /// Names the developer command, such as "AuthDev"; StrArg, IntArg and FloatArg carry its
        /// arguments.
        /// </summary>
        [ProtoMember(1)] public string Command;
        [ProtoMember(2)] public string StrArg;
        [ProtoMember(3)] public int IntArg;
        [ProtoMember(4)] public float FloatArg;
    }

    [ProtoContract]
    public class S_Dev
    {
        // 123 answers a right "AuthDev" code
        [ProtoMember(1)] public int Result;
        [ProtoMember(2)] public GunAccount Account;
    }

    [ProtoContract]
    public class C_StageStart
    {
        [ProtoMember(1)] public StageStartInfo StartInfo;
    }

    [ProtoContract]
    public class S_StageStart
    {
        /// <summary>
        /// RunInfo.RunId identifies this run; C_StageResult and C_StageVideoAds send it back.
        /// </summary>
        [ProtoMember(1)] public StageRunInfo RunInfo;
        /// <summary>
        /// The stats for this run, which the client keeps masked in a PlayerStatXor while playing.
        /// </summary>
        [ProtoMember(2)] public PlayerStat PlayerStat;
    }

    [ProtoContract]
    public class C_StageResult
    {
        [ProtoMember(1)] public string RunId;
        [ProtoMember(2)] public bool StageFailed;
        [ProtoMember(3)] public StageRecord Record;
        [ProtoMember(4)] public StagePlayLog PlayLog;
        /// <summary>
        /// The same 64-bit flag field as C_SyncFlags, sent along with the result.
        /// </summary>
        [ProtoMember(5)] public ulong BitFlags;
    }

    [ProtoContract]
    public class S_StageResult
    {
        [ProtoMember(1)] public GunAccount Account;
        [ProtoMember(2)] public bool IsNewRecord;
        [ProtoMember(3)] public int CurrRank;
        [ProtoMember(4)] public int PrevRank;
        /// <summary>
        /// ExtractGold splits Gold into pure and bonus parts: Gold 120 with GoldBonus 20 gives
        /// 120*100/120 = 100 pure and 20 bonus, with FirstClearGold counted apart.
        /// </summary>
        [ProtoMember(5)] public StageGoldInfo GoldInfo;
        [ProtoMember(6)] public bool FirstClear;
    }

    // Path "StageVideo": the reward for a video ad after a stage.
    [ProtoContract]
    public class C_StageVideoAds
    {
        /// <summary>
        /// The RunId received in S_StageStart for the run just finished.
        /// </summary>
        [ProtoMember(1)] public string RunId;
    }

    [ProtoContract]
    public class S_StageVideoAds
    {
        [ProtoMember(1)] public GunAccount Account;
        [ProtoMember(2)] public int Gold;
    }

    [ProtoContract]
    public class C_LeaderBoard
    {
        [ProtoMember(1)] public StageDifficulty Difficulty;
        [ProtoMember(2)] public int AdditionalRank;
        [ProtoMember(3)] public int RankStart;
        [ProtoMember(4)] public int RankStop;
    }

    [ProtoContract]
    public class S_LeaderBoard
    {
        [ProtoMember(1)] public int AdditionalRank;
        [ProtoMember(2)] public LeaderBoardData Data;
    }

    [ProtoContract]
    public class C_PurchasePrepare
    {
        [ProtoMember(1)] public string ProductId;
    }

    [ProtoContract]
    public class S_PurchasePrepare
    {
        /// <summary>
        /// Passed as the payload of IGunInAppPurchase.Purchase and then sent back in
        /// C_Purchase.ServerKey.
        /// </summary>
        [ProtoMember(1)] public string ServerKey;
    }

    [ProtoContract]
    public class C_Purchase
    {
        [ProtoMember(1)] public StoreType Store;
        [ProtoMember(2)] public string ProductId;
        [ProtoMember(3)] public string OrderId;
        [ProtoMember(4)] public string ServerKey;
        [ProtoMember(5)] public string Receipt;
        [ProtoMember(6)] public bool Restore;
        [ProtoMember(7)] public string Price;
    }

    [ProtoContract]
    public class S_Purchase
    {
        [ProtoMember(1)] public GunAccount Account;
        [ProtoMember(2)] public int BonusGold;
    }

    [ProtoContract]
    public class C_BuyGun
    {
        [ProtoMember(1)] public string GunId;
    }

    [ProtoContract]
    public class S_BuyGun
    {
        [ProtoMember(1)] public GunAccount Account;
    }

    [ProtoContract]
    public class C_BuyAdvance
    {
        [ProtoMember(1)] public string AdvanceId;
    }

    [ProtoContract]
    public class S_BuyAdvance
    {
        [ProtoMember(1)] public GunAccount Account;
    }

    [ProtoContract]
    public class C_Achieve
    {
        [ProtoMember(1)] public int AchieveId;
        [ProtoMember(2)] public int Step;
    }

    // Path "AchieveFlag" answers with S_Achieve too.
    [ProtoContract]
    public class C_AchieveFlag
    {
        [ProtoMember(1)] public AchievementCondition Flag;
    }

    [ProtoContract]
    public class S_Achieve
    {
        [ProtoMember(1)] public GunAccount Account;
    }

    [ProtoContract]
    public class C_Rename
    {
        [ProtoMember(1)] public string NewName;
    }

    [ProtoContract]
    public class S_Rename
    {
        [ProtoMember(1)] public string NewName;
    }

    [ProtoContract]
    public class C_Bind
    {
        [ProtoMember(1)] public string PlatformId;
        [ProtoMember(2)] public SocialInfo SocialInfo;
    }

    [ProtoContract]
    public class S_Bind
    {
        [ProtoMember(1)] public GunAccount Account;
    }

    [ProtoContract]
    public class C_SocialInfo
    {
        [ProtoMember(1)] public SocialInfo SocialInfo;
    }

    /// <summary>
    /// No fields: the reply carries nothing beyond its arrival.
    /// </summary>
    [ProtoContract]
    public class S_SocialInfo
    {
    }

    [ProtoContract]
    public class C_RegPush
    {
        // "<push provider>_<device id>"
        [ProtoMember(1)] public string Id;
    }

    [ProtoContract]
    public class S_RegPush
    {
        // the id stored in GunAccount.PushId
        [ProtoMember(1)] public string RegId;
    }
}
