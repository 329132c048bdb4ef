// Stand-in for the Kanga SDK's server object: maps the keys of a JSON object onto fields.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Kanga
{
    // AddMappings names the keys that fill fields (nested objects and arrays too); a missing key is skipped.
    [Serializable]
    public class ServerObjectBase
    {
        [NonSerialized]
        private List<KeyValuePair<string, FieldInfo>> m_mappings;

        #region Mappings
        protected virtual void AddMappings()
        {
        }

        // field reads the field to fill, e.g. () => this.gameID; unknownFlag is not used.
        protected void AddMapping<T>(string key, Expression<Func<T>> field, bool unknownFlag = false)
        {
            m_mappings.Add(new KeyValuePair<string, FieldInfo>(key, (FieldInfo)((MemberExpression)field.Body).Member));
        }
        #endregion

        // Without other information, any object is newer than none.
        public virtual bool IsNewer(ServerObjectBase other)
        {
            return other == null;
        }

        public void FromJson(string json)
        {
            Fill(JsonNode.Parse(json).AsObject());
        }

        #region Stand-in mapping
        private void Fill(JsonObject data)
        {
            m_mappings = new List<KeyValuePair<string, FieldInfo>>();
            AddMappings();
            foreach (KeyValuePair<string, FieldInfo> mapping in m_mappings)
            {
                if (data.TryGetPropertyValue(mapping.Key, out JsonNode node))
                {
                    mapping.Value.SetValue(this, Convert(node, mapping.Value.FieldType));
                }
            }
        }

        internal static object Convert(JsonNode node, Type type)
        {
            if (node == null)
            {
                return null;
            }
            if (typeof(ServerObjectBase).IsAssignableFrom(type))
            {
                ServerObjectBase created = (ServerObjectBase)Activator.CreateInstance(type, true);
                created.Fill(node.AsObject());
                return created;
            }
            if (type.IsArray && node is JsonArray items)
            {
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; ++i)
                {
                    array.SetValue(Convert(items[i], type.GetElementType()), i);
                }
                return array;
            }
            return node.Deserialize(type);
        }
        #endregion
    }
}
