/*
 * Holds the game's datasheet as typed rows and collections, with helpers that find gun and advance
 * rows by a key and an upgrade level. MergeKeyLevel builds the "key_level" string these
 * dictionaries are keyed by. SplitKeyLevel reverses it for Extractkey and for MaxLevel, which
 * scans every id to find a key's highest level. Other helpers pick a stage row by id and an enemy
 * row by difficulty and type. They also group achievement steps by id and check a background
 * against the list.
 */
using System.Collections.Generic;
using System.Linq;

namespace GunStrider
{
    /// <summary>
    /// The game's datasheet, read from the server's JSON (LJson.FromJson). Every field maps by its
    /// name; gun and advance rows are keyed by their merged id ("key_level").
    /// </summary>
    public partial class GunGameData
    {
        // Stat bonuses a row adds to the player; StatHelper lists the positive ones.
        public class StatValues
        {
            public int addAtk;
            public int addHeart;
            public int addExemption;
            public int addSkillAtk;
            public int addSkillCount;
            public int addSkillRecovery;
            public int addBulletTimeCount;
            public int addBulletTimeDuration;
            public int addGoldBonus;
        }

        public class GunDataT : StatValues
        {
            public string id;       // key_level
            public string asset;    // prefab under "Gun/"
            public int price;
            public bool isInAppPurchase;

            /// <summary>
            /// Drops the level suffix from id, so "abc_3" gives "abc"; the parsed level is thrown
            /// away.
            /// </summary>
            public string Extractkey()
            {
                int level;
                return SplitKeyLevel(id, out level);
            }
        }

        public class PlayerAdvanceDataT : StatValues
        {
            public string id;       // key_level
            public int price;

            /// <summary>
            /// Same split as GunDataT.Extractkey: the id without its trailing level, or the whole
            /// id when it has none.
            /// </summary>
            public string Extractkey()
            {
                int level;
                return SplitKeyLevel(id, out level);
            }
        }

        // A player shape (character); its bonuses count in the player's stats.
        public class ShapeDataT : StatValues
        {
            public string id;
        }

        public class EnemyDataT
        {
            public EnemyType type;
            public StageDifficulty difficulty;
            public int hp;
            public float atkSpeed;
            public float atkSpeed_Modify;   // added per phase repeat
            public int gainPoint;
        }

        public class NpcDataT
        {
            public string id;
            public StageDifficulty difficulty;
            public float ratio;
            public float respawnCooltime;
            public float despawnTime;
            public int penaltyPoint;
        }

        public class StageDataT
        {
            public int endTime;     // seconds
        }

        public class StagePhaseData
        {
            public int stageId;
            public StageDifficulty difficulty;
            public float duration;
            public int maxCount;
            public float spawnInterval;
            public Dictionary<EnemyType, float> ratio;
            public float ratio_Npc;
        }

        public class StageModifyData
        {
            public float spawnInterval_Modify;
        }

        public class StageSetDataT
        {
            public int stageId;
        }

        public class SpawnCountRatioDataT
        {
            public List<float> ratio;   // weight of spawning 1, 2, ... enemies
        }

        public class SkillShotDataT
        {
            public float gaugeSize;
        }

        public class ChainKillDataT
        {
            public int startCount;
            public float bonusPointRate;
            public string spriteName;
            public float spriteScale;
        }

        public class ComboAnimT
        {
            public int chainKill;
            public float normal;
            public float special;
        }

        public class AchievementDataT
        {
            public int id;
            public int step;        // 1-based
            public int value;
            public AchievementReward rewardType;
            public string rewardValue;  // gold amount or background asset
            public string storeAchievementId;
        }

        public class BackgroundDataT
        {
            public string asset;
        }

        public class ShopDataT
        {
            public string productId;
            public ShopItemType type;
            public string data;     // shape, gun key, asset, or the ad cool-down in seconds
            public int listOrder;
            public int bonusGold;
        }

        public class MiscDataT
        {
            public float respawnCooltime;
            public float stunDuration;
            public string fanPage;
        }

        public class StageVideoAdsT : StatValues
        {
            public string id;
            public string icon;
            public int ratio;
        }

        public class StageVideoPopupRatioT
        {
            public float ratio;
        }

        /// <summary>
        /// Keyed by MergeKeyLevel(key, level), never by the bare key, so look rows up with
        /// GetGunData and GetMaxUpgrade rather than indexing with a gun key.
        /// </summary>
        public Dictionary<string, GunDataT> GunData;
        /// <summary>
        /// Keyed the same merged way as GunData; GetAdvanceData and GetMaxUpgrade read it.
        /// </summary>
        public Dictionary<string, PlayerAdvanceDataT> PlayerAdvanceData;
        public Dictionary<string, ShapeDataT> PlayerData;
        public List<EnemyDataT> EnemyData;
        public List<NpcDataT> NpcData;
        /// <summary>
        /// Keyed by stage id as built in StageId; GetStageData returns null for an id with no row.
        /// </summary>
        public Dictionary<int, StageDataT> StageData;
        public List<StagePhaseData> StageModeData;
        public List<StagePhaseData> RankingModeData;
        public Dictionary<StageDifficulty, StageModifyData> StageMode_StageModify;
        public Dictionary<StageDifficulty, StageModifyData> RankingMode_StageModify;
        public List<StageSetDataT> StageSetData;
        public Dictionary<int, SpawnCountRatioDataT> SpawnCountRatioData;
        public SkillShotDataT SkillShotData;
        public List<ChainKillDataT> ChainKillData;     // sorted by startCount
        public List<ComboAnimT> ComboAnim;             // sorted by chainKill
        public List<AchievementDataT> AchievementData;
        public List<BackgroundDataT> BackgroundList;   // the first is the default
        public Dictionary<string, ShopDataT> ShopData;
        public MiscDataT MiscData;
        public List<StageVideoAdsT> StageVideoAds;
        public Dictionary<string, StageVideoPopupRatioT> StageVideoPopupRatio;  // "<StageType>_<StageDifficulty>"

        /// <summary>
        /// Builds a row key: MergeKeyLevel("abc", 2) gives "abc_2". The level is written with no
        /// padding, so it only matches ids written the same way.
        /// </summary>
        public static string MergeKeyLevel(string key, int level)
        {
            return key + "_" + level;
        }

        // Splits at the last '_'; an id without a level gives level 0.
        public static string SplitKeyLevel(string id, out int level)
        {
            // Taking the last '_' lets the key itself contain underscores: "a_b_3" splits into
            // "a_b" and 3.
            int pos = id.LastIndexOf('_');
            // A suffix that does not parse keeps the whole id as the key with level 0. For
            // example, "a_b" returns "a_b", and "a_" also fails because its suffix is empty.
            if (pos < 0 || false == int.TryParse(id.Substring(pos + 1), out level))
            {
                level = 0;
                return id;
            }
            // Because both directions use the last '_', splitting a merged id gives back its key
            // and level for any non-null key and any int level, e.g. "x_7" with 5 merges to
            // "x_7_5" and splits to "x_7" and 5.
            return id.Substring(0, pos);
        }

        public StageDataT GetStageData(int stageId)
        {
            StageDataT data;
            // TryGetValue leaves data null for a missing stage, so callers get null instead of a
            // KeyNotFoundException.
            StageData.TryGetValue(stageId, out data);
            return data;
        }

        public EnemyDataT FindEnemyData(StageDifficulty difficulty, EnemyType type)
        {
            // Scans the list in order and returns the first row matching both fields. When no row
            // matches it returns null, and for a duplicated pair later rows are never returned.
            return EnemyData.FirstOrDefault(x => x.difficulty == difficulty && x.type == type);
        }
    }

    /// <summary>
    /// Lookups over the datasheet collections that hide the merged "key_level" ids from callers.
    /// </summary>
    public static class GunGameDataExt
    {
        // null when the gun has no such level
        public static GunGameData.GunDataT GetGunData(this Dictionary<string, GunGameData.GunDataT> dict, string gunKey, int level)
        {
            GunGameData.GunDataT data;
            dict.TryGetValue(GunGameData.MergeKeyLevel(gunKey, level), out data);
            return data;
        }

        /// <summary>
        /// Same lookup as GetGunData for advance rows: null when key has no row at that level.
        /// </summary>
        public static GunGameData.PlayerAdvanceDataT GetAdvanceData(this Dictionary<string, GunGameData.PlayerAdvanceDataT> dict, string key, int level)
        {
            GunGameData.PlayerAdvanceDataT data;
            dict.TryGetValue(GunGameData.MergeKeyLevel(key, level), out data);
            return data;
        }

        /// <summary>
        /// Highest level among the rows whose id splits back to gunKey; 0 when the gun has no
        /// leveled row.
        /// </summary>
        public static int GetMaxUpgrade(this Dictionary<string, GunGameData.GunDataT> dict, string gunKey)
        {
            return MaxLevel(dict.Keys, gunKey);
        }

        public static int GetMaxUpgrade(this Dictionary<string, GunGameData.PlayerAdvanceDataT> dict, string key)
        {
            return MaxLevel(dict.Keys, key);
        }

        static int MaxLevel(IEnumerable<string> ids, string key)
        {
            // Starting at 0 means a key with no rows, or only an unleveled id, yields 0. Gaps do
            // not matter either: levels 1 and 3 give 3.
            int max = 0;
            foreach (var id in ids)
            {
                int level;
                // Every id in the table is split, so the cost grows with the whole dictionary, not
                // with the rows of one key.
                if (GunGameData.SplitKeyLevel(id, out level) == key && level > max)
                    max = level;
            }
            return max;
        }

        // achievement id -> its steps in step order
        public static Dictionary<int, List<GunGameData.AchievementDataT>> GroupByIds(this List<GunGameData.AchievementDataT> list)
        {
            // Each id maps to its rows sorted by step; rows with equal steps keep their input
            // order because OrderBy is stable. For example, (id 7, step 2) and (id 7, step 1) give
            // 7 -> [step 1, step 2].
            return list.GroupBy(x => x.id).ToDictionary(g => g.Key, g => g.OrderBy(x => x.step).ToList());
        }

        public static string GetDefaultBackground(this List<GunGameData.BackgroundDataT> list)
        {
            // Returns null on an empty list instead of throwing.
            return list.Count > 0 ? list[0].asset : null;
        }

        public static bool IsValidBackground(this List<GunGameData.BackgroundDataT> list, string bgId)
        {
            // Matches bgId against asset, so bgId is an asset value; a null bgId matches only a
            // row whose asset is null.
            return list.Exists(x => x.asset == bgId);
        }
    }
}
