/*
 * Reads comma-separated text one record at a time, using a cursor over the whole string. GetValue
 * scans one field and reports whether that field closed the record. FetchLine gathers fields into
 * a reused list until that happens, and GetLine, GetLine(ref) and Lines copy the list out for
 * callers. Every reading call advances the same position, and only Reset moves it back to the
 * start.
 */
namespace IxriVo
{
    using System;
    using System.Collections.Generic;

    public class LCsvReader
    {
        private string mText;
        private int mLength;
        private int mPos;
        /// <summary>
        /// Reused for every record, so its contents hold only until the next fetch.
        /// </summary>
        private List<string> mBuffer;
        private LCsvReader(string text)
        {
            this.mText = text;
            this.mLength = text.Length;
            this.mPos = 0;
            this.mBuffer = new List<string>(4);
        }

        public static LCsvReader Load(string filePath)
        {
            return new LCsvReader(System.IO.File.ReadAllText(filePath, System.Text.Encoding.UTF8));
        }

        public static LCsvReader Parse(string text)
        {
            return new LCsvReader(text);
        }
        /// <summary>
        /// Returns null once the whole text has been read. A blank line gives an empty list rather
        /// than one empty field, so "a\n\nb" reads as [a], [], [b].
        /// </summary>
        private List<string> FetchLine()
        {
            if (this.mLength <= this.mPos)
            {
                return null;
            }
            this.mBuffer.Clear();
            while (true)
            {
                bool lastValue;
                string item = this.GetValue(out lastValue);
                if (lastValue)
                {
                    if ((this.mBuffer.Count == 0) && (item.Length == 0))
                    {
                        return this.mBuffer;
                    }
                    this.mBuffer.Add(item);
                    break;
                }
                this.mBuffer.Add(item);
            }
            return this.mBuffer;
        }

        public string[] GetLine()
        {
            List<string> list = this.FetchLine();
            if (list == null)
            {
                return null;
            }
            return this.mBuffer.ToArray();
        }

        /// <summary>
        /// Fills frontValue in place with the first fields, padding with empty strings when the
        /// record is shorter. It returns only the fields beyond frontValue's length, or an empty
        /// array when there are none.
        /// </summary>
        public string[] GetLine(ref string[] frontValue)
        {
            List<string> list = this.FetchLine();
            if (list == null)
            {
                return null;
            }
            int length = frontValue.Length;
            for (int index = 0; index < length; index++)
            {
                if (index < list.Count)
                {
                    frontValue[index] = list[index];
                }
                else
                {
                    frontValue[index] = string.Empty;
                }
            }
            if (length < list.Count)
            {
                string[] rest = new string[list.Count - length];
                for (int j = length; j < list.Count; j++)
                {
                    rest[j - length] = list[j];
                }
                return rest;
            }
            return new string[0];
        }
        /// <summary>
        /// Evaluated lazily and shares the reader's position, so a second enumeration continues
        /// where the first stopped unless Reset is called.
        /// </summary>
        public IEnumerable<string[]> Lines
        {
            get
            {
                while (true)
                {
                    string[] line = this.GetLine();
                    if (line == null)
                    {
                        yield break;
                    }
                    yield return line;
                }
            }
        }

        public void Reset()
        {
            this.mPos = 0;
        }

        /// <summary>
        /// Leading spaces and tabs are skipped. Outside quotes, endIndex moves only past non-blank
        /// characters, so trailing spaces, tabs and carriage returns are dropped while inner ones
        /// are kept. Inside quotes, commas and newlines belong to the value and a doubled quote
        /// stands for one quote. After the closing quote, everything up to the next comma or
        /// newline is ignored. For the input `  a b ,"x""y"\r\n`, the first call returns "a b" with
        /// lastValue false, and the second returns x"y with lastValue true.
        /// </summary>
        private string GetValue(out bool lastValue)
        {
            char ch;
            while (this.mPos < this.mLength)
            {
                ch = this.mText[this.mPos];
                if ((ch != ' ') && (ch != '\t'))
                {
                    break;
                }
                this.mPos++;
            }
            // A status of 0 is an unquoted field, 1 is inside quotes and 2 is after the closing
            // quote.
            int status = ((this.mPos < this.mLength) && (this.mText[this.mPos] == '"')) ? 1 : 0;
            if (status > 0)
            {
                this.mPos++;
            }
            int startIndex = this.mPos;
            int endIndex = startIndex;
            bool hasDoubledQuote = false;
            while (true)
            {
                if (this.mPos == this.mLength)
                {
                    lastValue = true;
                    break;
                }
                ch = this.mText[this.mPos++];
                if (status == 1)
                {
                    if (ch == '"')
                    {
                        if ((this.mPos < this.mLength) && (this.mText[this.mPos] == '"'))
                        {
                            this.mPos++;
                            hasDoubledQuote = true;
                            endIndex = this.mPos;
                        }
                        else
                        {
                            status = 2;
                        }
                    }
                    else
                    {
                        endIndex = this.mPos;
                    }
                }
                else
                {
                    if (ch == ',')
                    {
                        lastValue = false;
                        break;
                    }
                    if (ch == '\n')
                    {
                        lastValue = true;
                        break;
                    }
                    if (((ch == ' ') || (ch == '\t')) || (ch == '\r'))
                    {
                        continue;
                    }
                    if (status == 0)
                    {
                        endIndex = this.mPos;
                    }
                }
            }
            string value = this.mText.Substring(startIndex, endIndex - startIndex);
            if (hasDoubledQuote)
            {
                value = value.Replace("\"\"", "\"");
            }
            return value;
        }
    }
}
