/*
 * Stores per-device settings and progress as an encrypted Base64 string in PlayerPrefs. The cipher
 * key comes from a random serial that is made once per device and also kept in PlayerPrefs. Load
 * never throws. A missing, undecodable or version-zero record is replaced with fresh default data.
 */
using System;
using System.Text;
using System.Runtime.Serialization.Json;
using UnityEngine;
using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
	public class GunLocalData
	{
		/// <summary>
		/// Load rejects any record whose Version is 0 or less. Because new data starts at 1, a
		/// freshly made record passes that check.
		/// </summary>
		public int Version = 1;
		public string AccountId;
		public bool LastPlatformLoginFailed;
		public bool LogoShown = false;
		public string Language;
		public string RecentShapeId;
        public string RecentGunKey;
        public string RecentBackgroundAsset;
		public StageDifficulty RecentRankingDifficulty;
		public bool RecentLeaderBoardFriends;
		public int RecentAchievementPage;
		public int LastLobbyJobDate;
		public bool FacebookLoggedIn;
		/// <summary>
		/// A 64-bit flag set. The dev tutorial commands clear its upper 32 bits or set bits 32 to
		/// 59.
		/// </summary>
		public ulong BitFlags;

		public void Save()
		{
			GunLocalDataSerializer.Save(this);
		}
	}

	public static class GunLocalDataSerializer
	{
        const bool UseCompression = true;
        static byte[] mCipherKey;
        public static byte[] CipherKey { get { return mCipherKey; } }

        public static void InitSerial()
        {
            // The serial is made on first run with 16 random characters and reused afterwards.
            // Deleting it from PlayerPrefs changes the key, and the old LocalData then fails to
            // decode.
            string serial = PlayerPrefs.GetString("Serial");
            if (serial.IsEmpty())
            {
                serial = "LocalKey_" + LRandom.RandString(16) + "_만세";
                PlayerPrefs.SetString("Serial", serial);
            }
            mCipherKey = Encoding.UTF8.GetBytes(serial);
        }

        public static GunLocalData Load()
        {
            // Sets the cipher key first, so Save works after Load even when fresh data is
            // returned.
            InitSerial();
            try
            {
                string str = PlayerPrefs.GetString("LocalData", null);
                if (str.IsValid())
                {
                    var encoded = Convert.FromBase64String(str);
                    GunLocalData data = LCipher.DecodeObject<GunLocalData>(encoded, mCipherKey, true);
                    if (data != null && data.Version > 0)
                        return data;
                }
            }
            catch
            {
            }
            GunDebug.Log("GunLocalData: Generate new local data");
            return new GunLocalData();
        }

        /// <summary>
        /// Save must only run after InitSerial, which Load calls, has set the key.
        /// </summary>
        public static void Save(GunLocalData data)
        {
            var encoded = LCipher.EncodeObject(data, mCipherKey, true);
            string str = System.Convert.ToBase64String(encoded);
            PlayerPrefs.SetString("LocalData", str);
        }
	}
}
