using System.Collections.Generic;

namespace IxriVo
{
    /// <summary>
    /// A localised string table from CSV: the first row is "id, LANG1, LANG2, ...", every other row
    /// an id and its text in each language.
    /// </summary>
    public class LStringTable
    {
        string[] mLanguages;
        Dictionary<string, string[]> mRows = new Dictionary<string, string[]>();
        int mLangIndex;

        public string[] Languages { get { return mLanguages; } }

        public static LStringTable Parse(string csvText)
        {
            var table = new LStringTable();
            var reader = LCsvReader.Parse(csvText);
            var header = reader.GetLine() ?? new string[1];
            table.mLanguages = new string[header.Length - 1];
            System.Array.Copy(header, 1, table.mLanguages, 0, table.mLanguages.Length);

            foreach (var line in reader.Lines)
            {
                if (line.Length == 0 || line[0].Length == 0)
                    continue;
                var texts = new string[table.mLanguages.Length];
                for (int i = 0; i < texts.Length; ++i)
                    texts[i] = i + 1 < line.Length ? line[i + 1] : string.Empty;
                table.mRows[line[0]] = texts;
            }
            return table;
        }

        /// <summary>
        /// A language the table lacks selects the first one.
        /// </summary>
        public void SetLanguage(string lang)
        {
            mLangIndex = System.Math.Max(0, System.Array.IndexOf(mLanguages, lang));
        }

        /// <summary>
        /// The text in one language; null when the id or the language is missing.
        /// </summary>
        public string GetString(string id, string lang)
        {
            string[] texts;
            int index = System.Array.IndexOf(mLanguages, lang);
            if (index < 0 || id == null || mRows.TryGetValue(id, out texts) == false)
                return null;
            return texts[index];
        }

        /// <summary>
        /// The text in the current language with "{key}" replaced by the parameter's value; a
        /// missing id gives the id itself.
        /// </summary>
        public string GetString(string id, LStringParam param)
        {
            string[] texts;
            if (id == null || mRows.TryGetValue(id, out texts) == false || mLanguages.Length == 0)
                return id;
            string text = texts[mLangIndex];
            if (param != null)
                text = text.Replace("{" + param.Key + "}", param.Value == null ? string.Empty : param.Value.ToString());
            return text;
        }
    }

    public class LStringParam
    {
        public string Key;
        public object Value;

        public LStringParam(string key, object value)
        {
            Key = key;
            Value = value;
        }
    }

    public static class LStringGrammar
    {
        /// <summary>
        /// English ordinal suffix: 1st, 2nd, 3rd, 4th, 11th-13th, 21st...
        /// </summary>
        public static string GetOrdinalPostfix(int n)
        {
            int n100 = System.Math.Abs(n) % 100;
            if (n100 >= 11 && n100 <= 13)
                return "th";
            switch (n100 % 10)
            {
                case 1: return "st";
                case 2: return "nd";
                case 3: return "rd";
                default: return "th";
            }
        }
    }
}
