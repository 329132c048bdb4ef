using System.Collections;
using System.Globalization;
using System.Text;

namespace Core.Utils
{
    /// <summary>
    /// JSON text to and from Hashtable (objects), ArrayList (arrays), string, bool and null.
    /// Whole numbers decode as int (long when too large for int), other numbers as double.
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// The value of the JSON text, or null when the text is not valid JSON.
        /// </summary>
        public static object JsonDecode(string json)
        {
            if (json == null)
            {
                return null;
            }

            Parser parser = new Parser(json);
            object value;
            if (!parser.TryParseValue(out value))
            {
                return null;
            }
            parser.SkipWhitespace();
            // Anything after the value makes the whole text invalid.
            return parser.AtEnd ? value : null;
        }

        /// <summary>
        /// JSON text for a Hashtable or other IDictionary, an IList, a string, a number, a bool or
        /// null. Any other value is written as the string of its ToString().
        /// </summary>
        public static string JsonEncode(object json)
        {
            StringBuilder builder = new StringBuilder();
            EncodeValue(json, builder);
            return builder.ToString();
        }

        #region Encode

        private static void EncodeValue(object value, StringBuilder builder)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string)
            {
                EncodeString((string)value, builder);
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is IDictionary)
            {
                EncodeObject((IDictionary)value, builder);
            }
            else if (value is IList)
            {
                EncodeArray((IList)value, builder);
            }
            else if (value is char)
            {
                EncodeString(value.ToString(), builder);
            }
            else if (value is double || value is float || value is decimal)
            {
                double number = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                // JSON has no NaN or infinity.
                if (double.IsNaN(number) || double.IsInfinity(number))
                {
                    builder.Append("null");
                }
                else if (value is decimal)
                {
                    builder.Append(((decimal)value).ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    builder.Append(number.ToString("R", CultureInfo.InvariantCulture));
                }
            }
            else if (value is int || value is long || value is short || value is byte ||
                     value is sbyte || value is uint || value is ulong || value is ushort)
            {
                builder.Append(System.Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                EncodeString(value.ToString(), builder);
            }
        }

        private static void EncodeObject(IDictionary table, StringBuilder builder)
        {
            builder.Append('{');
            bool first = true;
            foreach (DictionaryEntry entry in table)
            {
                if (!first)
                {
                    builder.Append(',');
                }
                first = false;
                EncodeString(entry.Key.ToString(), builder);
                builder.Append(':');
                EncodeValue(entry.Value, builder);
            }
            builder.Append('}');
        }

        private static void EncodeArray(IList list, StringBuilder builder)
        {
            builder.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }
                EncodeValue(list[i], builder);
            }
            builder.Append(']');
        }

        private static void EncodeString(string text, StringBuilder builder)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"':
                        builder.Append("\\\"");
                        break;
                    case '\\':
                        builder.Append("\\\\");
                        break;
                    case '\b':
                        builder.Append("\\b");
                        break;
                    case '\f':
                        builder.Append("\\f");
                        break;
                    case '\n':
                        builder.Append("\\n");
                        break;
                    case '\r':
                        builder.Append("\\r");
                        break;
                    case '\t':
                        builder.Append("\\t");
                        break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u");
                            builder.Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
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

        #endregion

        #region Decode

        private class Parser
        {
            private readonly string m_json;
            private int m_position;

            public Parser(string json)
            {
                m_json = json;
                m_position = 0;
            }

            public bool AtEnd
            {
                get { return m_position >= m_json.Length; }
            }

            public void SkipWhitespace()
            {
                while (m_position < m_json.Length && char.IsWhiteSpace(m_json[m_position]))
                {
                    m_position++;
                }
            }

            public bool TryParseValue(out object value)
            {
                value = null;
                SkipWhitespace();
                if (AtEnd)
                {
                    return false;
                }

                char c = m_json[m_position];
                switch (c)
                {
                    case '{':
                        return TryParseObject(out value);
                    case '[':
                        return TryParseArray(out value);
                    case '"':
                        string text;
                        bool parsed = TryParseString(out text);
                        value = text;
                        return parsed;
                    case 't':
                        value = true;
                        return TryReadWord("true");
                    case 'f':
                        value = false;
                        return TryReadWord("false");
                    case 'n':
                        value = null;
                        return TryReadWord("null");
                    default:
                        if (c == '-' || (c >= '0' && c <= '9'))
                        {
                            return TryParseNumber(out value);
                        }
                        return false;
                }
            }

            private bool TryReadWord(string word)
            {
                if (string.CompareOrdinal(m_json, m_position, word, 0, word.Length) != 0)
                {
                    return false;
                }
                m_position += word.Length;
                return true;
            }

            private bool TryParseObject(out object value)
            {
                value = null;
                Hashtable table = new Hashtable();
                // Skips the opening brace.
                m_position++;

                SkipWhitespace();
                if (!AtEnd && m_json[m_position] == '}')
                {
                    m_position++;
                    value = table;
                    return true;
                }

                while (true)
                {
                    SkipWhitespace();
                    if (AtEnd || m_json[m_position] != '"')
                    {
                        return false;
                    }
                    string key;
                    if (!TryParseString(out key))
                    {
                        return false;
                    }

                    SkipWhitespace();
                    if (AtEnd || m_json[m_position] != ':')
                    {
                        return false;
                    }
                    m_position++;

                    object entry;
                    if (!TryParseValue(out entry))
                    {
                        return false;
                    }
                    // A repeated key keeps its last value.
                    table[key] = entry;

                    SkipWhitespace();
                    if (AtEnd)
                    {
                        return false;
                    }
                    char c = m_json[m_position++];
                    if (c == '}')
                    {
                        value = table;
                        return true;
                    }
                    if (c != ',')
                    {
                        return false;
                    }
                }
            }

            private bool TryParseArray(out object value)
            {
                value = null;
                ArrayList list = new ArrayList();
                // Skips the opening bracket.
                m_position++;

                SkipWhitespace();
                if (!AtEnd && m_json[m_position] == ']')
                {
                    m_position++;
                    value = list;
                    return true;
                }

                while (true)
                {
                    object entry;
                    if (!TryParseValue(out entry))
                    {
                        return false;
                    }
                    list.Add(entry);

                    SkipWhitespace();
                    if (AtEnd)
                    {
                        return false;
                    }
                    char c = m_json[m_position++];
                    if (c == ']')
                    {
                        value = list;
                        return true;
                    }
                    if (c != ',')
                    {
                        return false;
                    }
                }
            }

            private bool TryParseString(out string value)
            {
                value = null;
                StringBuilder builder = new StringBuilder();
                // Skips the opening quote.
                m_position++;

                while (!AtEnd)
                {
                    char c = m_json[m_position++];
                    if (c == '"')
                    {
                        value = builder.ToString();
                        return true;
                    }
                    if (c != '\\')
                    {
                        builder.Append(c);
                        continue;
                    }

                    if (AtEnd)
                    {
                        return false;
                    }
                    char escaped = m_json[m_position++];
                    switch (escaped)
                    {
                        case '"':
                        case '\\':
                        case '/':
                            builder.Append(escaped);
                            break;
                        case 'b':
                            builder.Append('\b');
                            break;
                        case 'f':
                            builder.Append('\f');
                            break;
                        case 'n':
                            builder.Append('\n');
                            break;
                        case 'r':
                            builder.Append('\r');
                            break;
                        case 't':
                            builder.Append('\t');
                            break;
                        case 'u':
                            int code;
                            if (m_position + 4 > m_json.Length ||
                                !int.TryParse(m_json.Substring(m_position, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                            {
                                return false;
                            }
                            builder.Append((char)code);
                            m_position += 4;
                            break;
                        default:
                            return false;
                    }
                }
                return false;
            }

            private bool TryParseNumber(out object value)
            {
                value = null;
                int start = m_position;
                bool whole = true;

                while (!AtEnd)
                {
                    char c = m_json[m_position];
                    if ((c >= '0' && c <= '9') || c == '-' || c == '+')
                    {
                        m_position++;
                    }
                    else if (c == '.' || c == 'e' || c == 'E')
                    {
                        whole = false;
                        m_position++;
                    }
                    else
                    {
                        break;
                    }
                }

                string number = m_json.Substring(start, m_position - start);
                if (whole)
                {
                    int intValue;
                    if (int.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out intValue))
                    {
                        value = intValue;
                        return true;
                    }
                    long longValue;
                    if (long.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out longValue))
                    {
                        value = longValue;
                        return true;
                    }
                }

                double doubleValue;
                if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
                {
                    value = doubleValue;
                    return true;
                }
                return false;
            }
        }

        #endregion
    }
}
