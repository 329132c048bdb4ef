// Stand-in for the Unity engine: which fields are serialized, and Instantiate's copy of a hierarchy
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Unity's serialization rules, as far as the stand-in needs them: a field is serialized when
    /// it is public or [SerializeField], not static, const, readonly or [NonSerialized], and of a
    /// serializable type (primitive, enum, string, engine object, [Serializable] class or struct,
    /// or a one-level array or List of those). Inherited fields count.
    /// </summary>
    internal static class Serialization
    {
        private const BindingFlags DECLARED = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int MAX_DEPTH = 10;

        private static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

        internal static List<FieldInfo> SerializedFields(Type type)
        {
            List<FieldInfo> fields;
            if (s_fields.TryGetValue(type, out fields))
            {
                return fields;
            }
            fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(DECLARED))
                {
                    if (IsSerialized(field))
                    {
                        fields.Add(field);
                    }
                }
            }
            s_fields[type] = fields;
            return fields;
        }

        /// <summary>
        /// The serialized field of that name, the most derived one first.
        /// </summary>
        internal static FieldInfo FindField(Type type, string name)
        {
            foreach (FieldInfo field in SerializedFields(type))
            {
                if (field.Name == name)
                {
                    return field;
                }
            }
            return null;
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
            {
                return false;
            }
            return IsSerializableType(field.FieldType, true);
        }

        internal static bool IsSerializableType(Type type, bool allowCollection)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return allowCollection && type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), false);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return allowCollection && IsSerializableType(type.GetGenericArguments()[0], false);
            }
            if (type.IsGenericType && !typeof(UnityEventBase).IsAssignableFrom(type))
            {
                return false;
            }
            if (type.IsInterface || type.IsAbstract || typeof(Delegate).IsAssignableFrom(type) || type == typeof(object))
            {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false)
                && (type.Namespace == null || !type.Namespace.StartsWith("System", StringComparison.Ordinal));
        }

        /// <summary>
        /// A new instance by its parameterless constructor (any access), so field initializers run;
        /// without one, an empty instance.
        /// </summary>
        internal static object CreateInstance(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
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
            if (value == null)
            {
                return null;
            }
            if (value is Object reference)
            {
                Object mapped;
                return map.TryGetValue(reference, out mapped) ? mapped : reference;
            }
            Type type = value.GetType();
            if (type.IsValueType || value is string)
            {
                return value;
            }
            if (depth >= MAX_DEPTH)
            {
                return null;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (value is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map, depth + 1));
                }
                return copy;
            }
            object instance = CreateInstance(type);
            CopyFields(value, instance, map, depth + 1);
            return instance;
        }
    }

    /// <summary>
    /// Instantiate: a copy of a whole GameObject hierarchy.
    /// </summary>
    internal static class Cloning
    {
        /// <summary>
        /// Builds the copy (components by their constructor, then their serialized fields, with
        /// references into the copied hierarchy pointing at the copies), puts it under parent, then
        /// sends Awake and OnEnable when it is active. Returns the copy of original.
        /// </summary>
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (ReferenceEquals(source, null) && original is Component)
            {
                source = ((Component)original).gameObject;
            }
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentException("The stand-in instantiates only GameObjects and components, not " + original.GetType().FullName + ".");
            }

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

            Vector3 world = source.transform.position;
            clone.transform.SetParentInternal(parent);
            if (worldPositionStays)
            {
                clone.transform.position = world;
            }
            if (clone.activeInHierarchy)
            {
                Lifecycle.Activate(clone);
            }
            return map[original];
        }

        private static GameObject CopyObject(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false, source.transform is RectTransform);
            copy.SetActiveSilently(source.activeSelf);
            if (!ReferenceEquals(parent, null))
            {
                copy.transform.SetParentInternal(parent);
            }
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component component in source.Components)
            {
                if (component is Transform)
                {
                    continue;
                }
                Component componentCopy = (Component)Serialization.CreateInstance(component.GetType());
                copy.Attach(componentCopy);
                map[component] = componentCopy;
            }
            foreach (Transform child in source.transform.Children)
            {
                CopyObject(child.gameObject, copy.transform, map);
            }
            return copy;
        }
    }
}
