/*
 * Converts JSON text to plain collections and back. JsonDecode parses into a JsonDocument, and
 * ToValue walks its elements recursively, copying each into a Hashtable, ArrayList or scalar
 * before the document is disposed. JsonEncode runs the reverse walk: Write emits dictionaries and
 * lists itself through a Utf8JsonWriter over a memory stream and hands other values to
 * JsonSerializer, and the stream's bytes are returned as UTF-8 text.
 */
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Core.Utils
{
    /// <summary>
    /// JSON text to and from Hashtable (objects), ArrayList (arrays), string, bool and null.
    /// Whole numbers decode as int (long when too large for int), other numbers as double.
    /// </summary>
    public static class JSON
    {
        private static readonly JsonWriterOptions s_writerOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// The value of the JSON text, or null when the text is not valid JSON.
        /// </summary>
        public static object JsonDecode(string json)
        {
            if (json == null)
            {
                return null;
            }

            // Only JsonException is caught. An empty string or "{" decodes to null, and so does
            // the literal text "null", so a null result does not tell bad input from a JSON null.
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    // ToValue must finish inside the using block, because the elements can no
                    // longer be read once the document is disposed.
                    return ToValue(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// JSON text for an IDictionary, an IList, a string, a number, a bool or null.
        /// </summary>
        public static string JsonEncode(object json)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Disposing the writer flushes it before the stream is read, so ToArray sees every
                // byte written.
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, s_writerOptions))
                {
                    Write(writer, json);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static object ToValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Hashtable table = new Hashtable();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        // A repeated property name keeps its last value, because the indexer
                        // overwrites.
                        table[property.Name] = ToValue(property.Value);
                    }
                    return table;
                case JsonValueKind.Array:
                    ArrayList list = new ArrayList();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(ToValue(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    int intValue;
                    long longValue;
                    // "7" gives int 7, "3000000000" gives a long, and "2.5" or "1e20" gives a
                    // double.
                    if (element.TryGetInt32(out intValue))
                    {
                        return intValue;
                    }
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

        private static void Write(Utf8JsonWriter writer, object value)
        {
            // IDictionary is tested first. An int[] or a List is an IList and becomes an array,
            // while a string is neither and falls through to the serializer.
            if (value is IDictionary)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    // Keys are written with ToString, so an int key 1 comes back as the string "1"
                    // after decoding.
                    writer.WritePropertyName(entry.Key.ToString());
                    Write(writer, entry.Value);
                }
                writer.WriteEndObject();
            }
            else if (value is IList)
            {
                writer.WriteStartArray();
                foreach (object item in (IList)value)
                {
                    Write(writer, item);
                }
                writer.WriteEndArray();
            }
            else
            {
                JsonSerializer.Serialize(writer, value);
            }
        }
    }
}
