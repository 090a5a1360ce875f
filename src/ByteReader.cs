/*
 * Reads UTF-8 text from a byte buffer, given raw or from a TextAsset, through one read offset that
 * every call advances. ReadDictionary and ReadCSV both consume lines through ReadLine, so calls to
 * any of the three continue from where the previous one stopped.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class ByteReader
{
    byte[] mBuffer;
    /// <summary>
    /// Index of the next unread byte; it reaches mBuffer.Length once everything is consumed.
    /// </summary>
    int mOffset;
    public bool canRead
    {
        get { return (mBuffer != null && mOffset < mBuffer.Length); }
    }

    public ByteReader(byte[] bytes) { mBuffer = bytes; }

    public ByteReader(TextAsset asset) { mBuffer = asset.bytes; }
    static string ReadLine(byte[] buffer, int start, int count) { return Encoding.UTF8.GetString(buffer, start, count); }
    public string ReadLine () { return ReadLine(true); }

    /// <summary>
    /// When skipping, every byte below 32 is passed over, including CR, LF and tabs at the start of
    /// the next line. The scan stops on '\n' or '\r', and end points one past it, so the length end
    /// - mOffset - 1 excludes the terminator. At the buffer end, end is pushed to max + 1 so the
    /// same formula keeps the last character. For "ab\ncd" this yields "ab", then "cd". With CRLF
    /// and no skipping, the '\n' yields an empty line.
    /// </summary>
    public string ReadLine (bool skipEmptyLines)
    {
        int max = mBuffer.Length;
        if (skipEmptyLines) while (mOffset < max && mBuffer[mOffset] < 32) ++mOffset;

        int end = mOffset;
        if (end < max)
        {
            for (; ; ++end)
            {
                if (end == max)
                {
                    end++;
                    break;
                }

                int ch = mBuffer[end];
                if (ch == '\n' || ch == '\r')
                {
                    end++;
                    break;
                }
            }
            string line = ReadLine(mBuffer, mOffset, end - mOffset - 1);
            mOffset = end;
            return line;
        }
        // With nothing left, the offset is pinned to the end and null signals exhaustion.
        mOffset = max;
        return null;
    }

    public Dictionary<string, string> ReadDictionary()
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        char[] separator = new char[] { '=' };

        while (canRead)
        {
            string line = ReadLine();
            if (line == null) break;

            // Comments are skipped
            if (line.StartsWith("//")) continue;

            // Only the first '=' separates key from value. A line with an empty key or value
            // yields one part and is ignored. A repeated key keeps its last value, and a literal
            // \n in a value becomes a newline.
            string[] split = line.Split(separator, 2, System.StringSplitOptions.RemoveEmptyEntries);

            if (split.Length == 2)
            {
                string key = split[0].Trim();
                string val = split[1].Trim();
                val = val.Replace("\\n", "\n");
                dict[key] = val;
            }
        }
        return dict;
    }

    /// <summary>
    /// Splits a delimited string such as CSV (comma-separated values) into an array of strings. Ignores delimiters found within quoted text.
    /// </summary>

    public BetterList<string> ReadCSV ()
    {
        BetterList<string> values = new BetterList<string>();
        string line = string.Empty;
        bool wasQuoteOpen = false;
        int lineOffset = 0;

        while (canRead)
        {            
            // If the quote was open, there should have been a new line character that was removed by the ReadLine, so we should take that into consideration
            if (wasQuoteOpen)
            {
                string tmpLine = this.ReadLine(false);

                if (tmpLine == null)
                {
                    return null;
                }
                tmpLine = tmpLine.Replace ("\\n", "\n");
                // Since it was removed, we should consider the newline character in our counters
                line = line + "\n" + tmpLine;
            }
            else
            {
                line = this.ReadLine(true);

                if(line == null)
                {
                    return null;
                }
                // Update every time we read a new line
                line = line.Replace ("\\n", "\n");
                lineOffset = 0;
            }      

            // Starting at lineOffset means that, after a continuation line is appended, the open
            // quoted field is rescanned from its start together with the new text. For `a,"b,c",d`
            // the fields are a, then b,c once the closing quote is followed by a comma, then d
            // from the tail.
            for (int i = lineOffset, length = line.Length; i < length; ++i)
            {
                char character = line[i];

                if (character == ',')
                {
                    if (!wasQuoteOpen)
                    {
                        values.Add(line.Substring(lineOffset, i - lineOffset));
                        lineOffset = i + 1;
                    }
                }
                else if (character == '"')
                {
                    if (wasQuoteOpen)
                    {
                        // A closing quote at the very end of the line finishes the record at once.
                        // Doubled quotes inside the field are collapsed to one.
                        if (i + 1 >= length)
                        {
                            values.Add(line.Substring(lineOffset, i - lineOffset).Replace ("\"\"", "\""));
                            return values;
                        }
                        else if (line[i + 1] != '"')
                        {
                            values.Add(line.Substring(lineOffset, i - lineOffset).Replace ("\"\"", "\""));
                            wasQuoteOpen = false;

                            if (line[i + 1] == ',')
                            {
                                ++i;
                                lineOffset = i + 1;
                            }
                        }
                        else
                        {
                            // A doubled quote is an escaped quote, so its second character is
                            // skipped and the field stays open.
                            ++i;
                        }
                    }
                    else
                    {
                        lineOffset = i + 1;
                        wasQuoteOpen = true;
                    }
                }                
            }
            // Text after the last separator becomes the final field, so a trailing comma adds no
            // empty field. If a quote is still open, the loop instead reads the next raw line and
            // joins it with "\n".
            if (lineOffset < line.Length)
            {
                if(wasQuoteOpen)
                {
                    continue;
                }

                values.Add(line.Substring(lineOffset, line.Length - lineOffset));
            }            
            return values;
        }        
        return null;
    }
}
