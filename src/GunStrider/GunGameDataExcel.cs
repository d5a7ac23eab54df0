using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;

namespace GunStrider
{
    public partial class GunGameData
    {
        /// <summary>
        /// Fills the collections from a workbook (the developer's data reload): a sheet per collection, named
        /// as its field, with a header row of field names and a row per item. A dictionary's key is the
        /// sheet's first column, a single object takes the first row, and a cell holding "{...}" or "[...]"
        /// is read as JSON.
        /// </summary>
        public void LoadFromExcel(byte[] bytes)
        {
            using (var book = new XLWorkbook(new MemoryStream(bytes)))
            {
                foreach (var sheet in book.Worksheets)
                {
                    var field = GetType().GetField(sheet.Name);
                    var used = sheet.RangeUsed();
                    if (field == null || used == null)
                        continue;

                    var rows = used.RowsUsed().ToList();
                    var header = rows[0].Cells().Select(c => c.GetString()).ToList();
                    var items = rows.Skip(1).Select(row => ReadRow(header, row)).ToList();
                    var type = field.FieldType;
                    JToken json;
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                        json = new JArray(items.Select(i => i.Value));
                    else if (type.IsGenericType)
                        json = new JObject(items.Select(i => new JProperty(i.Key, i.Value)));
                    else
                        json = items.Count > 0 ? items[0].Value : new JObject();
                    field.SetValue(this, json.ToObject(type));
                }
            }
        }

        static KeyValuePair<string, JObject> ReadRow(List<string> header, IXLRangeRow row)
        {
            var item = new JObject();
            for (int i = 0; i < header.Count; ++i)
            {
                var cell = row.Cell(i + 1);
                if (cell.IsEmpty() || header[i].Length == 0)
                    continue;
                var value = cell.Value;
                JToken token;
                if (value.IsNumber)
                    token = value.GetNumber();
                else if (value.IsBoolean)
                    token = value.GetBoolean();
                else
                {
                    var text = cell.GetString();
                    token = (text.StartsWith("{") || text.StartsWith("[")) ? JToken.Parse(text) : text;
                }
                item[header[i]] = token;
            }
            return new KeyValuePair<string, JObject>(row.Cell(1).GetString(), item);
        }
    }
}
