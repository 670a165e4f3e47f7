/*
 * Reads JSON text with a recursive-descent parser that moves a single position through the string,
 * and writes values by runtime type into a StringBuilder. Each parser method starts at the current
 * position, consumes its construct and leaves the position just past it. The parser reports
 * malformed input with FormatException, which Deserialize turns into null. Writing tests types in
 * a fixed order, so a value that is both a dictionary and a list is written as an object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace FENREREN.Lib.MiniJSON
{
    /// <summary>
    /// Small JSON reader and writer. Objects become Dictionary&lt;string, object&gt;, arrays
    /// List&lt;object&gt;, integers long, other numbers double. Deserialize returns null for text
    /// that is not valid JSON.
    /// </summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                Parser parser = new Parser(json);
                object value = parser.ReadValue();
                parser.SkipWhite();
                // Trailing text makes the whole input invalid: for "1 2" the parser reads 1, skips
                // the space, finds "2" left over and returns null.
                return parser.AtEnd ? value : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            StringBuilder builder = new StringBuilder();
            WriteValue(builder, obj);
            return builder.ToString();
        }

        private sealed class Parser
        {
            private readonly string mText;
            /// <summary>
            /// Index of the next unread character.
            /// </summary>
            private int mPos;

            internal Parser(string text)
            {
                mText = text;
            }

            internal bool AtEnd { get { return mPos >= mText.Length; } }

            internal void SkipWhite()
            {
                while (!AtEnd && char.IsWhiteSpace(mText[mPos]))
                {
                    mPos++;
                }
            }

            private char Next()
            {
                if (AtEnd)
                {
                    throw new FormatException("Unexpected end of JSON");
                }
                // Used where running out of input means the JSON is cut off; for "[1", the read
                // after 1 throws here.
                return mText[mPos++];
            }

            private void Expect(string word)
            {
                // Compares the literal at the current position, so both "tru" at the end of input
                // and "trux" fail.
                if (string.CompareOrdinal(mText, mPos, word, 0, word.Length) != 0)
                {
                    throw new FormatException("Unexpected token at " + mPos);
                }
                mPos += word.Length;
            }

            internal object ReadValue()
            {
                SkipWhite();
                // At the end of input '\0' falls through to ReadNumber, which finds no digits and
                // throws, so empty or truncated text is rejected.
                char c = AtEnd ? '\0' : mText[mPos];
                switch (c)
                {
                    case '{': return ReadObject();
                    case '[': return ReadArray();
                    case '"': return ReadString();
                    case 't': Expect("true"); return true;
                    case 'f': Expect("false"); return false;
                    // Only the first letter picks the literal; Expect checks the rest of it.
                    case 'n': Expect("null"); return null;
                    default: return ReadNumber();
                }
            }

            private Dictionary<string, object> ReadObject()
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                mPos++;
                SkipWhite();
                // Handles "{}" only here. After a comma an empty member is not allowed, so
                // {"a":1,} fails at the key check.
                if (!AtEnd && mText[mPos] == '}')
                {
                    mPos++;
                    return result;
                }
                while (true)
                {
                    SkipWhite();
                    if (AtEnd || mText[mPos] != '"')
                    {
                        throw new FormatException("Expected a key at " + mPos);
                    }
                    string key = ReadString();
                    SkipWhite();
                    if (Next() != ':')
                    {
                        throw new FormatException("Expected ':' at " + mPos);
                    }
                    // A repeated key keeps its last value: {"a":1,"a":2} gives a = 2.
                    result[key] = ReadValue();
                    SkipWhite();
                    char c = Next();
                    if (c == '}')
                    {
                        return result;
                    }
                    if (c != ',')
                    {
                        throw new FormatException("Expected ',' or '}' at " + mPos);
                    }
                }
            }

            private List<object> ReadArray()
            {
                List<object> result = new List<object>();
                mPos++;
                SkipWhite();
                // Handles "[]" only here. In "[1,]" the ']' reaches ReadValue, falls to ReadNumber
                // and throws.
                if (!AtEnd && mText[mPos] == ']')
                {
                    mPos++;
                    return result;
                }
                while (true)
                {
                    result.Add(ReadValue());
                    SkipWhite();
                    char c = Next();
                    if (c == ']')
                    {
                        return result;
                    }
                    if (c != ',')
                    {
                        throw new FormatException("Expected ',' or ']' at " + mPos);
                    }
                }
            }

            private string ReadString()
            {
                StringBuilder builder = new StringBuilder();
                mPos++;
                while (true)
                {
                    char c = Next();
                    if (c == '"')
                    {
                        return builder.ToString();
                    }
                    if (c != '\\')
                    {
                        builder.Append(c);
                        continue;
                    }
                    c = Next();
                    switch (c)
                    {
                        case 'b': builder.Append('\b'); break;
                        case 'f': builder.Append('\f'); break;
                        case 'n': builder.Append('\n'); break;
                        case 'r': builder.Append('\r'); break;
                        case 't': builder.Append('\t'); break;
                        case 'u':
                            // Four hex digits must remain; they are read as one UTF-16 unit, so a
                            // character outside the BMP arrives as two escapes, each appended
                            // separately.
                            if (mPos + 4 > mText.Length)
                            {
                                throw new FormatException("Bad unicode escape");
                            }
                            builder.Append((char)int.Parse(mText.Substring(mPos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            mPos += 4;
                            break;
                        // Covers \", \\ and \/; any other escaped character is kept as itself
                        // rather than rejected, so \q reads as q.
                        default: builder.Append(c); break;
                    }
                }
            }

            private object ReadNumber()
            {
                int start = mPos;
                // Takes the longest run of number characters without checking their order; the
                // parse calls below validate the run.
                while (!AtEnd && "+-0123456789.eE".IndexOf(mText[mPos]) >= 0)
                {
                    mPos++;
                }
                string number = mText.Substring(start, mPos - start);
                long integer;
                // Integers without '.', 'e' or 'E' become long, so "42" gives 42L. One that
                // overflows long, such as 99999999999999999999, falls through and is read as the
                // double 1E+20.
                if (number.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0 && long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
                {
                    return integer;
                }
                double real;
                // An empty run, when the value starts with a character no case matches (e.g. '}'),
                // cannot parse and ends at the throw below.
                if (number.Length > 0 && double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
                {
                    return real;
                }
                throw new FormatException("Unexpected token at " + start);
            }
        }

        private static void WriteValue(StringBuilder builder, object value)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string || value is char)
            {
                // A char is written as a one-character string.
                WriteString(builder, value.ToString());
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is IDictionary)
            {
                // Tested ahead of IList, so a type that is both is written as an object, with its
                // keys written through ToString.
                IDictionary dict = (IDictionary)value;
                builder.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in dict)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    WriteString(builder, entry.Key.ToString());
                    builder.Append(':');
                    WriteValue(builder, entry.Value);
                    first = false;
                }
                builder.Append('}');
            }
            else if (value is IList)
            {
                builder.Append('[');
                bool first = true;
                foreach (object item in (IList)value)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    WriteValue(builder, item);
                    first = false;
                }
                builder.Append(']');
            }
            else if (value is float || value is double || value is decimal)
            {
                // Floats, doubles and decimals are widened to double and written in round-trip
                // format under the invariant culture, so 1.5 gives 1.5 whatever the system's
                // decimal separator.
                builder.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is IConvertible && value.GetType().IsPrimitive)
            {
                // Remaining primitives such as int, long and byte are written as plain digits.
                // Enums and other objects reach the branch below and are written as their ToString
                // text in quotes.
                builder.Append(((IConvertible)value).ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                WriteString(builder, value.ToString());
            }
        }

        private static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ' || c > '~')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }
    }
}
