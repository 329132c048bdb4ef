// Stand-in for the Unity engine: which fields are serialized, and Instantiate's copy of a hierarchy
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Unity's rules: a field is serialized when public or [SerializeField], not static, readonly,
    /// const or [NonSerialized], and of a serializable type (primitive, enum, string, engine object,
    /// [Serializable] class or struct, or an array or List of those). Inherited fields count.
    /// </summary>
    internal static class Serialization
    {
        private const BindingFlags DECLARED = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

        // The most derived first.
        internal static List<FieldInfo> SerializedFields(Type type)
        {
            List<FieldInfo> fields;
            if (!s_fields.TryGetValue(type, out fields))
            {
                fields = new List<FieldInfo>();
                for (Type t = type; t != null; t = t.BaseType)
                {
                    fields.AddRange(Array.FindAll(t.GetFields(DECLARED), field => !field.IsStatic && !field.IsInitOnly && !field.IsLiteral
                        && !field.IsDefined(typeof(NonSerializedAttribute), false)
                        && (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && IsSerializableType(field.FieldType, true)));
                }
                s_fields[type] = fields;
            }
            return fields;
        }

        internal static bool IsSerializableType(Type type, bool allowCollection)
        {
            if (allowCollection && (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                return IsSerializableType(type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0], false);
            }
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type)
                && !(type.Namespace ?? string.Empty).StartsWith("System", StringComparison.Ordinal);
        }

        // By the parameterless constructor (any access) so field initializers run, else empty.
        internal static object CreateInstance(Type type)
        {
            bool constructor = type.IsValueType || type.GetConstructor(DECLARED & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null;
            return constructor ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
        }

        /// <summary>
        /// Copies the serialized fields of source into target, deep-copying serializable classes,
        /// arrays and lists, and replacing references found in map (the cloned hierarchy).
        /// </summary>
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo field in SerializedFields(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), map, depth));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            Object mapped;
            if (value is Object reference)
            {
                return map.TryGetValue(reference, out mapped) ? mapped : reference;
            }
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (depth >= 10)
            {
                // Unity's depth limit.
                return null;
            }
            if (value is IList list)
            {
                IList copy = value is Array array ? Array.CreateInstance(array.GetType().GetElementType(), array.Length) : (IList)Activator.CreateInstance(value.GetType());
                for (int i = 0; i < list.Count; i++)
                {
                    object item = CopyValue(list[i], map, depth + 1);
                    if (copy.IsFixedSize)
                    {
                        copy[i] = item;
                    }
                    else
                    {
                        copy.Add(item);
                    }
                }
                return copy;
            }
            object instance = CreateInstance(value.GetType());
            CopyFields(value, instance, map, depth + 1);
            return instance;
        }
    }

    internal static class Cloning
    {
        /// <summary>
        /// Builds the copy (components by their constructor, then their serialized fields, with
        /// references into the hierarchy pointing at the copies), puts it under parent, then sends
        /// Awake and OnEnable when it is active. Returns the copy of original.
        /// </summary>
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CopyObject(source, null, map);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    Serialization.CopyFields(pair.Key, pair.Value, map, 0);
                }
            }
            clone.transform.SetParentInternal(parent);
            if (worldPositionStays)
            {
                clone.transform.position = source.transform.position;
            }
            Lifecycle.ActiveChanged(clone, false);
            return map[original];
        }

        private static GameObject CopyObject(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false, source.transform is RectTransform);
            copy.m_activeSelf = source.activeSelf;
            copy.transform.SetParentInternal(parent);
            map[source] = copy;
            foreach (Component component in source.m_components)
            {
                Component componentCopy = component is Transform ? copy.transform : (Component)Serialization.CreateInstance(component.GetType());
                if (!(component is Transform))
                {
                    copy.Attach(componentCopy);
                }
                map[component] = componentCopy;
            }
            foreach (Transform child in source.transform.m_children)
            {
                CopyObject(child.gameObject, copy.transform, map);
            }
            return copy;
        }
    }
}
