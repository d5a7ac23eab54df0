/*
 * Formats each positive bonus of a stat record as a colored NGUI string, in a fixed order of nine
 * stats. Zero or negative values are left out.
 */
using System;
using System.Xml.Serialization;
using IxriVo;
using UnityEngine;

namespace GunStrider
{
    public static class StatHelper
    {
        /// <summary>
        /// Every call returns this one buffer, so the next call overwrites the result; use or copy
        /// it first.
        /// </summary>
        static string[] mCachedStat = new string[16];

        static string StatString(string statName, int value, string color)
        {
            var displayName = Gun.String.StatName(statName);
            var unit = Gun.String.StatUnit(statName);
            // A display name ATK, value 5, unit % and color ffffff give "ATK [ffffff]+5%[-]",
            // where the bracket codes color only the bonus.
            return string.Format("{0} [{3}]+{1}{2}[-]", displayName, value, unit, color);
        }

        public static string[] GetStatList(GunGameData.StatValues data, string color="ffffff")
        {
            string[] stats = mCachedStat;
            // Slots are reset to empty strings, so entries after the last positive stat are blank.
            for (int i = 0; i < mCachedStat.Length; ++i) stats[i] = string.Empty;

            int count = 0;
            if (data.addAtk > 0) stats[count++] = StatString("Atk", data.addAtk, color);
            if (data.addSkillAtk > 0) stats[count++] = StatString("SkillAtk", data.addSkillAtk, color);
            if (data.addSkillCount > 0) stats[count++] = StatString("SkillCount", data.addSkillCount, color);
            if (data.addSkillRecovery > 0) stats[count++] = StatString("SkillRecovery", data.addSkillRecovery, color);
            if (data.addExemption > 0) stats[count++] = StatString("Exemption", data.addExemption, color);
            if (data.addBulletTimeDuration > 0) stats[count++] = StatString("BulletTimeDuration", data.addBulletTimeDuration, color);
            if (data.addBulletTimeCount > 0) stats[count++] = StatString("BulletTimeCount", data.addBulletTimeCount, color);
            if (data.addGoldBonus > 0) stats[count++] = StatString("GoldBonus", data.addGoldBonus, color);
            if (data.addHeart > 0) stats[count++] = StatString("Heart", data.addHeart, color);

            return stats;
        }
    }
}
