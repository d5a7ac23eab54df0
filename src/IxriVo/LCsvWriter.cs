/*
 * Builds CSV text field by field into one buffer, quoting fields in a form LCsvReader reads back.
 * Add separates fields with commas, and NewLine ends the record with CRLF.
 */
namespace IxriVo
{
    using System;
    using System.Linq;
    using System.Text;

    public class LCsvWriter
    {
        private StringBuilder mBuilder;
        private bool mLineFirst;
        public LCsvWriter()
        {
            this.mBuilder = new StringBuilder();
            this.mLineFirst = true;
        }

        public void Add(string value)
        {
            if (!this.mLineFirst)
            {
                this.mBuilder.Append(",");
            }
            if (value == null)
            {
                value = string.Empty;
            }
            // Blanks at either end are quoted, as the reader drops them outside quotes.
            bool blankAtEnd = (value.Length > 0) && (char.IsWhiteSpace(value[0]) || char.IsWhiteSpace(value[value.Length - 1]));
            // Line breaks, commas and quotes force quoting so that the reader keeps them inside
            // one field.
            if ((value.IndexOfAny(new char[] { '\n', '\r', ',', '"' }) != -1) || blankAtEnd)
            {
                int start = this.mBuilder.Length;
                this.mBuilder.Append("\"");
                this.mBuilder.Append(value);
                this.mBuilder.Append("\"");
                if (value.Contains("\""))
                {
                    // The range starts after the opening quote and spans only the original value,
                    // so each inner quote is doubled but the enclosing quotes are not: a"b is
                    // written as "a""b".
                    this.mBuilder.Replace("\"", "\"\"", start + 1, value.Length);
                }
            }
            else
            {
                this.mBuilder.Append(value);
            }
            this.mLineFirst = false;
        }

        public void NewLine()
        {
            this.mBuilder.Append("\r\n");
            this.mLineFirst = true;
        }

        public void AddLine(string[] line)
        {
            for (int i = 0; i < line.Length; i++)
            {
                this.Add(line[i]);
            }
            this.NewLine();
        }

        public override string ToString()
        {
            return this.mBuilder.ToString();
        }
    }
}
