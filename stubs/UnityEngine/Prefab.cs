// Stand-in for the Unity engine: reads the stand-in's JSON prefab format into an inactive template hierarchy
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    // { name, active, components: [ { type, field: value } ], children }; each object has a RectTransform.
    internal static class Prefab
    {
        internal static GameObject Load(string file)
        {
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
            {
                List<(Component, JsonElement)> components = new List<(Component, JsonElement)>();
                GameObject root = Build(document.RootElement, null, components);
                components.ForEach(pair => Apply(pair.Item1, pair.Item2, root));
                return root;
            }
        }

        private static GameObject Build(JsonElement element, Transform parent, List<(Component, JsonElement)> components)
        {
            JsonElement value;
            GameObject go = new GameObject(element.TryGetProperty("name", out value) ? value.GetString() : "GameObject", true, true);
            go.activeSelf = !element.TryGetProperty("active", out value) || value.GetBoolean();
            go.transform.SetParentInternal(parent);
            if (element.TryGetProperty("components", out value))
            {
                foreach (JsonElement entry in value.EnumerateArray())
                {
                    Type type = FindType(entry.GetProperty("type").GetString());
                    components.Add((typeof(Transform).IsAssignableFrom(type) ? go.transform : go.Attach((Component)Serialization.CreateInstance(type)), entry));
                }
            }
            if (element.TryGetProperty("children", out value))
            {
                foreach (JsonElement child in value.EnumerateArray())
                {
                    Build(child, go.transform, components);
                }
            }
            return go;
        }

        // Each key is a serialized field, or a public settable property of an engine class.
        private static void Apply(object target, JsonElement entry, GameObject root)
        {
            Type type = target.GetType();
            foreach (JsonProperty property in entry.EnumerateObject())
            {
                if (property.Name == "type" && target is Component)
                {
                    continue;
                }
                FieldInfo field = Serialization.SerializedFields(type).Find(f => f.Name == property.Name);
                PropertyInfo setter = type.GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Public);
                if (field != null)
                {
                    field.SetValue(target, Convert(property.Value, field.FieldType, root));
                }
                else if (setter != null && setter.CanWrite && setter.DeclaringType.Assembly == typeof(Object).Assembly)
                {
                    setter.SetValue(target, Convert(property.Value, setter.PropertyType, root));
                }
                else
                {
                    // Unity skips serialized keys that match no field and drops their data
                    // quietly; this stub throws instead, so a renamed or misspelled key stops the
                    // whole load.
                    throw new InvalidDataException(type.FullName + " has no serialized field or engine property " + property.Name);
                }
            }
        }

        private static object Convert(JsonElement value, Type type, GameObject root)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                return Reference(value.GetString(), type, root);
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
            {
                return value.Deserialize(type);
            }
            if (typeof(UnityEventBase).IsAssignableFrom(type))
            {
                UnityEventBase unityEvent = (UnityEventBase)Serialization.CreateInstance(type);
                foreach (JsonElement call in value.EnumerateArray())
                {
                    JsonElement target, arg;
                    GameObject targetObject = (GameObject)Reference(call.TryGetProperty("target", out target) ? target.GetString() : string.Empty, typeof(GameObject), root);
                    string argument = !call.TryGetProperty("arg", out arg) ? null : arg.ValueKind == JsonValueKind.String ? arg.GetString() : arg.GetRawText();
                    unityEvent.m_persistentCalls.Add(new PersistentCall(targetObject, call.GetProperty("method").GetString(), argument));
                }
                return unityEvent;
            }
            if (value.ValueKind == JsonValueKind.Array)
            {
                Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (JsonElement item in value.EnumerateArray())
                {
                    list.Add(Convert(item, elementType, root));
                }
                if (!type.IsArray)
                {
                    return list;
                }
                Array array = Array.CreateInstance(elementType, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            // A [Serializable] class or struct.
            object instance = Serialization.CreateInstance(type);
            Apply(instance, value, root);
            return instance;
        }

        // The GameObject at path, or its component of the field's type; a texture is a blank placeholder.
        private static Object Reference(string path, Type type, GameObject root)
        {
            if (typeof(Texture).IsAssignableFrom(type))
            {
                return new Texture2D(1, 1, TextureFormat.RGB24, false) { name = path };
            }
            Transform found = path.Length == 0 ? root.transform : root.transform.Find(path);
            // Unity points at one exact component by its file ID; here a path names only the
            // object, so with two components of the field's type the first is taken, and a path
            // that finds nothing throws where Unity would leave the field null.
            Object reference = ReferenceEquals(found, null) ? null : type.IsAssignableFrom(typeof(GameObject)) ? found.gameObject : found.gameObject.GetComponent(type);
            return reference ?? throw new InvalidDataException("No " + type.Name + " at '" + path + "' in prefab " + root.name);
        }

        // A type of the loaded assemblies (the host has loaded the game's).
        private static Type FindType(string fullName)
        {
            // Unity finds a script by its asset GUID; this stub looks up the full type name
            // instead, so renaming a class or moving it to another namespace breaks its prefabs
            // here.
            return AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(fullName, false)).FirstOrDefault(found => found != null)
                ?? throw new InvalidDataException("No type " + fullName);
        }
    }
}
