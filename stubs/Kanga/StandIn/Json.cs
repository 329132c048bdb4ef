// Stand-in for the Kanga server's wire format: System.Text.Json nodes, and Hashtable/ArrayList copies for the host.
using System;
using System.Collections;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Kanga.StandIn
{
    internal static class Json
    {
        private static readonly JsonDocumentOptions s_readOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        /// <summary>
        /// Reads numbers also from strings; writes non-ASCII text as it is.
        /// </summary>
        internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        internal static JsonObject Parse(string json)
        {
            return JsonNode.Parse(json, null, s_readOptions) as JsonObject ?? throw new FormatException("Kanga: the JSON is not an object");
        }

        /// <summary>
        /// Objects become Hashtables, arrays ArrayLists; whole numbers int when they fit, else long, others double.
        /// </summary>
        internal static object ToPlain(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Hashtable table = new Hashtable();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        table[property.Name] = ToPlain(property.Value);
                    }
                    return table;
                case JsonValueKind.Array:
                    return new ArrayList(element.EnumerateArray().Select(ToPlain).ToArray());
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.TryGetInt32(out int intValue) ? (object)intValue : element.TryGetInt64(out long longValue) ? (object)longValue : element.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                default:
                    return null;
            }
        }
    }
}
