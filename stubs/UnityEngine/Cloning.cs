// Stand-in for the Unity engine: which fields are serialized, and Instantiate's copy of a hierarchy
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // Unity's rules: public or [SerializeField] fields (inherited too) of serializable types.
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
                        && (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && IsSerializableType(field.FieldType)));
                }
                s_fields[type] = fields;
            }
            return fields;
        }

        // An array or List counts by its element type.
        private static bool IsSerializableType(Type type)
        {
            // A multidimensional array passes this check by its element type, so this stub copies
            // it, though Unity does not serialize multidimensional arrays.
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                type = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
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

        // Deep copies, with references found in map (the cloned hierarchy) replaced.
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
            // A null field of a [Serializable] class stays null in this stub's copy, whereas Unity
            // cannot keep such a field null and gives the clone a new default instance.
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (depth >= 10)
            {
                // Unity's depth limit.
                return null;
            }
            if (value is IList)
            {
                IList copy = value is Array array ? (IList)array.Clone() : (IList)Activator.CreateInstance(value.GetType(), value);
                for (int i = 0; i < copy.Count; i++)
                {
                    copy[i] = CopyValue(copy[i], map, depth + 1);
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
        // New components get the serialized fields, references into the copy remapped; then Awake.
        internal static Object Instantiate(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CopyObject(source, parent, map);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    Serialization.CopyFields(pair.Key, pair.Value, map, 0);
                }
            }
            Lifecycle.ActiveChanged(clone, false);
            return map[original];
        }

        private static GameObject CopyObject(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false, source.transform is RectTransform);
            copy.activeSelf = source.activeSelf;
            copy.transform.SetParentInternal(parent);
            map[source] = copy;
            foreach (Component component in source.m_components)
            {
                map[component] = component is Transform ? copy.transform : copy.Attach((Component)Serialization.CreateInstance(component.GetType()));
            }
            foreach (Transform child in source.transform.m_children)
            {
                CopyObject(child.gameObject, copy.transform, map);
            }
            return copy;
        }
    }
}
