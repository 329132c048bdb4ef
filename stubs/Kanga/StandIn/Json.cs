// Stand-in for the Kanga server's wire format: JSON text to Hashtable/ArrayList values and back.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Kanga.StandIn
{
    /// <summary>
    /// Objects become Hashtables, arrays ArrayLists; whole numbers are boxed as int when they fit,
    /// else long, other numbers as double.
    /// </summary>
    internal static class Json
    {
        private static readonly JsonDocumentOptions s_readOptions = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip
        };

        #region Reading
        public static object Parse(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json, s_readOptions))
            {
                return FromElement(document.RootElement);
            }
        }

        private static object FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Hashtable table = new Hashtable();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        table[property.Name] = FromElement(property.Value);
                    }
                    return table;
                case JsonValueKind.Array:
                    ArrayList list = new ArrayList();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(FromElement(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    int intValue;
                    if (element.TryGetInt32(out intValue))
                    {
                        return intValue;
                    }
                    long longValue;
                    if (element.TryGetInt64(out longValue))
                    {
                        return longValue;
                    }
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
        #endregion

        #region Writing
        /// <summary>
        /// Hashtable keys are written in ordinal order so the text is stable; other dictionaries
        /// keep their own order.
        /// </summary>
        public static string Write(object value, bool indented = false)
        {
            JsonWriterOptions options = new JsonWriterOptions
            {
                Indented = indented,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
                {
                    WriteValue(writer, value);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static void WriteValue(Utf8JsonWriter writer, object value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else if (value is string)
            {
                writer.WriteStringValue((string)value);
            }
            else if (value is bool)
            {
                writer.WriteBooleanValue((bool)value);
            }
            else if (value is Enum)
            {
                writer.WriteStringValue(value.ToString());
            }
            else if (value is float)
            {
                writer.WriteNumberValue((float)value);
            }
            else if (value is double)
            {
                writer.WriteNumberValue((double)value);
            }
            else if (value is decimal)
            {
                writer.WriteNumberValue((decimal)value);
            }
            else if (value is ulong)
            {
                writer.WriteNumberValue((ulong)value);
            }
            else if (value is int || value is long || value is short || value is byte || value is uint || value is sbyte || value is ushort)
            {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (value is IDictionary)
            {
                IDictionary dictionary = (IDictionary)value;
                ICollection keys = dictionary.Keys;
                if (value is Hashtable)
                {
                    ArrayList sorted = new ArrayList(keys);
                    sorted.Sort(StringComparer.Ordinal);
                    keys = sorted;
                }
                writer.WriteStartObject();
                foreach (object key in keys)
                {
                    writer.WritePropertyName(key.ToString());
                    WriteValue(writer, dictionary[key]);
                }
                writer.WriteEndObject();
            }
            else if (value is IEnumerable)
            {
                writer.WriteStartArray();
                foreach (object item in (IEnumerable)value)
                {
                    WriteValue(writer, item);
                }
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
        #endregion

        /// <summary>
        /// A deep copy of a parsed value, so an answer keeps what the store held when it was made.
        /// </summary>
        public static object Copy(object value)
        {
            if (value is Hashtable)
            {
                Hashtable copy = new Hashtable();
                foreach (DictionaryEntry entry in (Hashtable)value)
                {
                    copy[entry.Key] = Copy(entry.Value);
                }
                return copy;
            }
            if (value is ArrayList)
            {
                ArrayList copy = new ArrayList();
                foreach (object item in (ArrayList)value)
                {
                    copy.Add(Copy(item));
                }
                return copy;
            }
            return value;
        }
    }
}
