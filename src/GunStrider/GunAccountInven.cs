namespace GunStrider
{
    // The inventory lookups that read the datasheet (Gun.GameData).
    public partial class GunAccount
    {
        public const string DefaultGunKey = "Default";
        public const string DefaultShapeId = "PC_Male";

        /// <summary>
        /// The owned gun's data at its level, else null; with orDefault, the default gun's instead.
        /// </summary>
        public GunGameData.GunDataT GetInvenGunData(string gunKey, bool orDefault = false)
        {
            // No gun chosen yet means the default gun, as GunStageStarter has it.
            if (string.IsNullOrEmpty(gunKey))
                gunKey = DefaultGunKey;
            GunGameData.GunDataT data;
            int level = GetGunLevel(gunKey);
            if (level > 0 && Gun.GameData.GunData.TryGetValue(GunGameData.MergeKeyLevel(gunKey, level), out data))
                return data;
            return orDefault && gunKey != DefaultGunKey ? GetInvenGunData(DefaultGunKey) : null;
        }

        /// <summary>
        /// The owned shape's data, else null. No shape id (nothing chosen yet) means the default shape.
        /// </summary>
        public GunGameData.ShapeDataT GetInvenShapeData(string shapeId)
        {
            if (string.IsNullOrEmpty(shapeId))
                shapeId = DefaultShapeId;
            GunGameData.ShapeDataT data;
            if (Shapes.Contains(shapeId) && Gun.GameData.PlayerData.TryGetValue(shapeId, out data))
                return data;
            return null;
        }
    }

    /// <summary>
    /// The gun and shape a screen shows and equips.
    /// </summary>
    public struct EquipmentData
    {
        public GunGameData.GunDataT GunData;
        public GunGameData.ShapeDataT ShapeData;

        /// <summary>
        /// What is not owned falls back to the default gun and shape.
        /// </summary>
        public static EquipmentData FromInventory(GunAccount account, string gunKey, string shapeId)
        {
            var equipment = new EquipmentData();
            equipment.GunData = account.GetInvenGunData(gunKey, true);
            equipment.ShapeData = account.GetInvenShapeData(shapeId) ?? account.GetInvenShapeData(null);
            return equipment;
        }
    }

    public partial class PlayerStat
    {
        /// <summary>
        /// Sums the stat bonuses of the gun, the shape, the extra bonus (a video ad's) and, unless
        /// withoutAdvance, the account's advances at their levels.
        /// </summary>
        public static PlayerStat FromAccount(GunAccount account, GunGameData.GunDataT gunData, GunGameData.ShapeDataT shapeData,
            GunGameData.StatValues extra, bool withoutAdvance)
        {
            var stat = new PlayerStat();
            stat.Add(gunData);
            stat.Add(shapeData);
            stat.Add(extra);
            if (withoutAdvance == false)
            {
                foreach (var advance in account.Advances)
                {
                    GunGameData.PlayerAdvanceDataT data;
                    if (Gun.GameData.PlayerAdvanceData.TryGetValue(GunGameData.MergeKeyLevel(advance.Key, advance.Value), out data))
                        stat.Add(data);
                }
            }
            return stat;
        }

        // Adds a row's stat bonuses; a null row adds nothing.
        public void Add(GunGameData.StatValues v)
        {
            if (v == null)
                return;
            atk += v.addAtk;
            heart += v.addHeart;
            exemption += v.addExemption;
            skillAtk += v.addSkillAtk;
            skillMaxCount += v.addSkillCount;
            skillRecovery += v.addSkillRecovery;
            bulletTimeCount += v.addBulletTimeCount;
            bulletTimeDuration += v.addBulletTimeDuration;
            goldBonus += v.addGoldBonus;
        }
    }
}
