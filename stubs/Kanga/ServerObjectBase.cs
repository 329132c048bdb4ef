// Stand-in for the Kanga SDK's server object: maps the keys of a JSON object onto fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Kanga.StandIn;

namespace Kanga
{
    /// <summary>
    /// A subclass names its server keys in AddMappings (key -> field); FromJson and every server
    /// answer fill those fields from the keys, creating nested server objects, arrays and lists.
    /// Keys without a mapping are ignored, and a field whose key is absent keeps its value.
    /// </summary>
    [Serializable]
    public class ServerObjectBase
    {
        /// <summary>
        /// One key and the field or property it fills on its target (normally this object).
        /// </summary>
        private class Mapping
        {
            public string key;
            public MemberInfo member;
            public object target;
        }

        [NonSerialized]
        private List<Mapping> m_mappings;
        /// <summary>
        /// The instance the mappings were built for: a member-wise copy builds its own.
        /// </summary>
        [NonSerialized]
        private ServerObjectBase m_mappingsOwner;

        #region Mappings
        protected virtual void AddMappings()
        {
        }

        /// <summary>
        /// field is a lambda reading the member to fill, e.g. <c>() => this.gameID</c>. A key added
        /// twice keeps the last member. unknownFlag is accepted as the SDK takes it; the stand-in
        /// maps every key the same way.
        /// </summary>
        protected void AddMapping<T>(string key, Expression<Func<T>> field, bool unknownFlag = false)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("AddMapping needs a key", "key");
            }
            Expression body = field.Body;
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked)
            {
                body = ((UnaryExpression)body).Operand;
            }
            MemberExpression memberExpression = body as MemberExpression;
            if (memberExpression == null || !(memberExpression.Member is FieldInfo || memberExpression.Member is PropertyInfo))
            {
                throw new ArgumentException("AddMapping(\"" + key + "\") needs a lambda that reads a field or property", "field");
            }

            Mapping mapping = new Mapping();
            mapping.key = key;
            mapping.member = memberExpression.Member;
            mapping.target = Evaluate(memberExpression.Expression);
            m_mappings.RemoveAll(m => m.key == key);
            m_mappings.Add(mapping);
        }

        private void EnsureMappings()
        {
            if (m_mappings != null && ReferenceEquals(m_mappingsOwner, this))
            {
                return;
            }
            m_mappings = new List<Mapping>();
            m_mappingsOwner = this;
            AddMappings();
        }

        private static object Evaluate(Expression expression)
        {
            if (expression == null)
            {
                return null;
            }
            ConstantExpression constant = expression as ConstantExpression;
            if (constant != null)
            {
                return constant.Value;
            }
            MemberExpression member = expression as MemberExpression;
            if (member != null)
            {
                object owner = Evaluate(member.Expression);
                FieldInfo fieldInfo = member.Member as FieldInfo;
                if (fieldInfo != null)
                {
                    return fieldInfo.GetValue(owner);
                }
                PropertyInfo propertyInfo = member.Member as PropertyInfo;
                if (propertyInfo != null)
                {
                    return propertyInfo.GetValue(owner);
                }
            }
            return Expression.Lambda(expression).Compile().DynamicInvoke();
        }
        #endregion

        /// <summary>
        /// Without other information, any object is newer than none.
        /// </summary>
        public virtual bool IsNewer(ServerObjectBase other)
        {
            return other == null;
        }

        /// <summary>
        /// Fills the mapped fields from a JSON object (the same mapping the server answers use).
        /// </summary>
        public void FromJson(string json)
        {
            Hashtable data = Json.Parse(json) as Hashtable;
            if (data == null)
            {
                throw new FormatException("FromJson needs a JSON object");
            }
            Fill(data);
        }

        #region Stand-in mapping
        internal void Fill(Hashtable data)
        {
            EnsureMappings();
            foreach (Mapping mapping in m_mappings)
            {
                if (!data.ContainsKey(mapping.key))
                {
                    continue;
                }
                FieldInfo fieldInfo = mapping.member as FieldInfo;
                PropertyInfo propertyInfo = mapping.member as PropertyInfo;
                Type memberType = fieldInfo != null ? fieldInfo.FieldType : propertyInfo.PropertyType;

                object value;
                if (!TryConvert(data[mapping.key], memberType, out value))
                {
                    continue;
                }
                if (fieldInfo != null)
                {
                    fieldInfo.SetValue(mapping.target, value);
                }
                else if (propertyInfo.CanWrite)
                {
                    propertyInfo.SetValue(mapping.target, value);
                }
            }
        }

        /// <summary>
        /// The mapped fields as a JSON object (key -> value), the reverse of Fill.
        /// </summary>
        internal Hashtable ToTable()
        {
            EnsureMappings();
            Hashtable table = new Hashtable();
            foreach (Mapping mapping in m_mappings)
            {
                FieldInfo fieldInfo = mapping.member as FieldInfo;
                object value = fieldInfo != null ? fieldInfo.GetValue(mapping.target) : ((PropertyInfo)mapping.member).GetValue(mapping.target);
                table[mapping.key] = ToJsonValue(value);
            }
            return table;
        }

        /// <summary>
        /// Creates a T (server objects are filled through their mappings).
        /// </summary>
        internal static T Create<T>(object data)
        {
            object value;
            if (TryConvert(data, typeof(T), out value) && value is T)
            {
                return (T)value;
            }
            return default(T);
        }

        internal static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            Type nullableOf = Nullable.GetUnderlyingType(type);
            if (value == null)
            {
                // A null clears a reference field; a plain value field keeps what it holds.
                return !type.IsValueType || nullableOf != null;
            }
            if (nullableOf != null)
            {
                type = nullableOf;
            }

            if (type == typeof(string))
            {
                if (value is string)
                {
                    result = value;
                }
                else if (value is bool)
                {
                    result = (bool)value ? "true" : "false";
                }
                else if (value is IConvertible)
                {
                    result = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                else
                {
                    result = Json.Write(value);
                }
                return true;
            }
            if (type == typeof(bool))
            {
                if (value is bool)
                {
                    result = value;
                    return true;
                }
                string text = value as string;
                if (text != null)
                {
                    bool parsed;
                    if (bool.TryParse(text, out parsed))
                    {
                        result = parsed;
                        return true;
                    }
                    return false;
                }
                if (IsNumber(value))
                {
                    result = Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0.0;
                    return true;
                }
                return false;
            }
            if (type.IsEnum)
            {
                string name = value as string;
                if (name != null)
                {
                    object parsed;
                    if (Enum.TryParse(type, name, true, out parsed))
                    {
                        result = parsed;
                        return true;
                    }
                    return false;
                }
                if (IsNumber(value))
                {
                    result = Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    return true;
                }
                return false;
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (!(value is IConvertible) || value is bool)
                {
                    return false;
                }
                try
                {
                    result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    return true;
                }
                catch (FormatException)
                {
                    return false;
                }
                catch (OverflowException)
                {
                    return false;
                }
            }
            if (typeof(ServerObjectBase).IsAssignableFrom(type) && !type.IsAbstract)
            {
                Hashtable data = value as Hashtable;
                if (data == null)
                {
                    return false;
                }
                ServerObjectBase created = (ServerObjectBase)Activator.CreateInstance(type, true);
                created.Fill(data);
                result = created;
                return true;
            }
            if (type.IsArray)
            {
                IList items = value as IList;
                if (items == null || value is IDictionary)
                {
                    return false;
                }
                Type elementType = type.GetElementType();
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; ++i)
                {
                    object element;
                    if (TryConvert(items[i], elementType, out element))
                    {
                        array.SetValue(element, i);
                    }
                }
                result = array;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList items = value as IList;
                if (items == null || value is IDictionary)
                {
                    return false;
                }
                Type elementType = type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; ++i)
                {
                    object element;
                    list.Add(TryConvert(items[i], elementType, out element) ? element : (elementType.IsValueType ? Activator.CreateInstance(elementType) : null));
                }
                result = list;
                return true;
            }
            if (type.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }
            if (value is Hashtable && type.IsClass && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null
                && !typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                // A plain class is filled by its public field names, as Unity's JsonUtility does.
                object created = Activator.CreateInstance(type);
                foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object fieldValue;
                    Hashtable data = (Hashtable)value;
                    if (data.ContainsKey(fieldInfo.Name) && TryConvert(data[fieldInfo.Name], fieldInfo.FieldType, out fieldValue))
                    {
                        fieldInfo.SetValue(created, fieldValue);
                    }
                }
                result = created;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A field value as JSON data: server objects through their mappings, other objects by
        /// their public fields.
        /// </summary>
        internal static object ToJsonValue(object value)
        {
            if (value == null || value is string || value is bool || value is Enum || IsNumber(value))
            {
                return value is Enum ? value.ToString() : value;
            }
            ServerObjectBase serverObject = value as ServerObjectBase;
            if (serverObject != null)
            {
                return serverObject.ToTable();
            }
            IDictionary dictionary = value as IDictionary;
            if (dictionary != null)
            {
                Hashtable table = new Hashtable();
                foreach (DictionaryEntry entry in dictionary)
                {
                    table[entry.Key.ToString()] = ToJsonValue(entry.Value);
                }
                return table;
            }
            IEnumerable items = value as IEnumerable;
            if (items != null)
            {
                ArrayList list = new ArrayList();
                foreach (object item in items)
                {
                    list.Add(ToJsonValue(item));
                }
                return list;
            }
            Hashtable fields = new Hashtable();
            foreach (FieldInfo fieldInfo in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                fields[fieldInfo.Name] = ToJsonValue(fieldInfo.GetValue(value));
            }
            return fields;
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is double || value is float || value is decimal
                || value is short || value is byte || value is uint || value is ulong || value is sbyte || value is ushort;
        }
        #endregion
    }
}
