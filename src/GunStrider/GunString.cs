/*
 * Manages localized text and font. The language comes from saved local data, or from the system
 * language on first use, where it is then saved. The font is loaded per language and falls back to
 * the default. A CSV string table comes from the cached datasheet or from a later SetStringTable
 * call. The helper methods build keys from prefixes and resolve them through Get.
 */
using IxriVo;
using System.Collections.Generic;
using UnityEngine;

namespace GunStrider {
    public class GunString {
		public const string DefaultLanguage		= "ENG";

        public const string DefaultFontName = "NotoSerif-Regular";
        static readonly Dictionary<string, string> FontResources = new Dictionary<string, string>
        {
			{ "KOR", "NanumGothicBold" },
			{ "JPN", "LogoTypeGothicCondense" },
        };

        LStringTable mTable;
        string mCurrentLang;
        Font mCurrentFont;

        public bool IsTableReady { get { return mTable != null; } }
        public string CurrentLang { get { return mCurrentLang; } }
        public Font Font { get { return mCurrentFont; } }
		public string[] Languages { get { return mTable == null ? null : mTable.Languages; } }

        public GunString() {
			// 폰트부터 로딩한다. 이후 문자열 로딩시 폰트 정보 토대로 로딩
			mCurrentLang = LoadCurrentLanguage();
			LoadFont(mCurrentLang);

			// Without a cached datasheet, the table stays null until SetStringTable is called.
			// Until then, Get returns the raw id.
			if( Gun.CachedDatasheet != null )
			{
				string stringTable = Gun.CachedDatasheet.StringTable;
				if(stringTable.IsValid() )
				{
					SetStringTable( stringTable );				
				}
			}
        }

		public void SetStringTable(string csvText)
		{
			mTable = LStringTable.Parse(csvText);
			// The new table takes the current language, so a ChangeLanguage made before any table
			// was loaded still takes effect here.
			mTable.SetLanguage(mCurrentLang);
		}

        private string LoadCurrentLanguage() {
            var lang = Gun.LocalData.Language;
            if (lang.IsEmpty()) {
                // 시스템 언어로 기본 설정
                lang = GetSystemLanguage();
                // The result is saved, so later runs keep this language even if the system
                // language changes.
                Gun.LocalData.Language = lang;
            }
            // 시스템 언어 설정 (경우에 따라 다름)
            return lang;
        }
		public static string GetSystemLanguage() {
			switch (Application.systemLanguage) {
			case SystemLanguage.English:
				return DefaultLanguage;
			case SystemLanguage.Korean:
				return "KOR";
			case SystemLanguage.Japanese:
				return "JPN";
			case SystemLanguage.Chinese:
			// Both Chinese and ChineseSimplified map to "CHI", and ChineseTraditional maps to
			// "CHI1". Any unlisted language falls back to ENG.
			case SystemLanguage.ChineseSimplified:
				return "CHI";
			case SystemLanguage.ChineseTraditional:
				return "CHI1";
			case SystemLanguage.Spanish:	// ESP
				return "SPA";
			case SystemLanguage.French:
				return "FRA";
			case SystemLanguage.German:
				return "GER";
			case SystemLanguage.Portuguese:
				return "POR";
			case SystemLanguage.Russian:
				return "RUS";
			case SystemLanguage.Vietnamese:
				return "VIE";
			case SystemLanguage.Arabic:					// UAE(UAE)
				return "ARA";
			case SystemLanguage.Thai:
				return "TIR";

			default:
				return DefaultLanguage;
			}
		}
			

		public void ChangeLanguage(string lang) {
            // Asking for the current language is a no-op that reloads nothing.
            if (mCurrentLang == lang) {
                return;
            }

            mCurrentLang = lang;
            LoadFont(lang);
            Gun.LocalData.Language = lang;

            // With no table yet, only the font and the saved language change, and the UI is not
            // relocalized.
            if (mTable != null) {
                mTable.SetLanguage(lang);
                Gun.UIManager.ReapplyLocalization();
            }
        }

        private void LoadFont(string lang) {
            // 폰트 체크
            string fontName;
            // Only KOR and JPN have fonts of their own. For example, FRA falls back to
            // NotoSerif-Regular.
            if (!FontResources.TryGetValue(lang, out fontName)) {
                fontName = DefaultFontName;
            }

            // Switching from FRA to GER keeps the loaded font, because both resolve to the same
            // font name.
            if (mCurrentFont != null && fontName == mCurrentFont.name) {
                return;
            }

            mCurrentFont = Resources.Load<Font>("Font/" + fontName);
            if (mCurrentFont == null) {
                // If the default font is also missing, mCurrentFont remains null.
                mCurrentFont = Resources.Load<Font>("Font/" + DefaultFontName);
            }
        }
				
        public bool HaveData(string lang) {
            if (IsTableReady == false)
                return false;

            // A language counts as translated when its cell in the "_Translated" row is exactly
            // "O".
            return mTable.GetString("_Translated", lang) == "O";
        }

        public string Get(string id, LStringParam param = null) {
            if (IsTableReady == false) {
                return id;
            }
            return mTable.GetString(id, param);
        }

        public string StageDialog( int stageId, string shape)
        {
            // For example, StageDialog(3, "A") looks up "Stage_3_A_Dialog".
            return Get("Stage_" + stageId + "_"+shape+"_Dialog");
        }

        public string GunName(string gunId) {
            return Get("Gun_" + gunId);
        }

        public string StatName(string statId) {
            return Get("Stat_" + statId);
        }

        public string StatUnit(string statId) {
            return Get("Stat_" + statId + "_Unit");
        }

        public string AdvanceName(string advanceKey) {
            return Get("Increase_" + advanceKey);
        }

        public string ShapeName(string shapeId)
        {
            return Get("Shape_" + shapeId);
        }

        public string AchievementName(int achieveId, int step) {
            // For example, AchievementName(5, 2) looks up "Achieve_5_2_Name".
            return Get("Achieve_" + achieveId + "_" + step + "_Name");
        }

        public string AchievementDesc(int achieveId, int step, LStringParam param = null) {
            return Get("Achieve_" + achieveId + "_" + step + "_Desc", param);
        }

        public string BackgroundName(string bgAsset)
        {
            return Get("Background_"+bgAsset);
        }

        public string ShopItem(string productId, string propName)
        {
            return Get("Shop_" + productId + "_" + propName);
        }

        public string Guide(string guideId)
        {
            return Get("Guide_" + guideId);
        }

        #region ads

        public string VideoAds( string id)
        {
            return Get("VideoAds_" + id);
        }
        #endregion
    }
}
