/*
 * Wraps Newtonsoft.Json's JsonConvert to serialize objects, optionally indented, and to
 * deserialize either by generic type or by a runtime Type; the same file also declares log types.
 */
namespace IxriVo
{
    public static class LJson
    {
        public static string ToJson(object obj, bool pretty = false)
        {
            // When pretty is set the output is indented; otherwise the JSON is written on one
            // line.
            var format = pretty ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None;
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, format);
        }

        public static T FromJson<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }

        public static object FromJson(string json, System.Type type)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject(json, type);
        }
    }

    // 주의 : 동기화 안되어 있음.
    public class LJsonLog
    {
        public enum LogType
        {
            Normal = 0,
            Warning = 1,
            Error = 2
        }

        class LogItem
        {
            public System.DateTime UtcTime;
            public string Text;
        }

        public LJsonLog()
        {
        }

        public void Msg(string name, object data)
        {
            LJson.ToJson(data);
        }
    }

    public class LJsonLogItem
    {
        public long UtcTick;
        /// <summary>
        /// GetType returns the runtime type, so each subclass reports its own class name rather
        /// than LJsonLogItem.
        /// </summary>
        public string LogType { get { return GetType().Name; } }
    }
}
