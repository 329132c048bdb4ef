// Stand-in for the Unity engine: reads the stand-in's JSON prefab format into an inactive template hierarchy
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// A prefab file: { "name", "active" (default true), "components": [ { "type": full type name,
    /// field or engine property: value, ... } ], "children": [ objects ] }. A string for an engine
    /// object field is a path inside the prefab ("" the root, "A/B" child B of child A); a Button's
    /// onClick (any UnityEvent) is a list of { "target": path, "method": name, "arg": value }.
    /// Objects get a RectTransform unless they list a "UnityEngine.Transform" component.
    /// </summary>
    internal static class Prefab
    {
        private sealed class Context
        {
            public string file;
            public GameObject root;
            public readonly List<KeyValuePair<Component, JsonElement>> components = new List<KeyValuePair<Component, JsonElement>>();
        }

        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        private static bool s_probedAppFolder;

        /// <summary>
        /// The template hierarchy of the prefab in file: never awakened, not in the scene.
        /// </summary>
        internal static GameObject Load(string file)
        {
            JsonDocumentOptions options = new JsonDocumentOptions();
            options.AllowTrailingCommas = true;
            options.CommentHandling = JsonCommentHandling.Skip;
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), options))
            {
                Context context = new Context();
                context.file = file;
                context.root = BuildObject(document.RootElement, null, context);
                foreach (KeyValuePair<Component, JsonElement> pair in context.components)
                {
                    ApplyValues(pair.Key, pair.Value, context);
                }
                return context.root;
            }
        }

        private static GameObject BuildObject(JsonElement element, Transform parent, Context context)
        {
            if (element.ValueKind != JsonValueKind.Object)
            {
                throw Error(context, "an object must be a JSON object");
            }
            string name = "GameObject";
            bool active = true;
            JsonElement components = default(JsonElement);
            JsonElement children = default(JsonElement);
            foreach (JsonProperty property in element.EnumerateObject())
            {
                switch (property.Name)
                {
                    case "name":
                        name = property.Value.GetString();
                        break;
                    case "active":
                        active = property.Value.GetBoolean();
                        break;
                    case "components":
                        components = property.Value;
                        break;
                    case "children":
                        children = property.Value;
                        break;
                    default:
                        throw Error(context, "object " + name + " has an unknown key '" + property.Name + "'");
                }
            }

            bool plainTransform = false;
            if (components.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement component in components.EnumerateArray())
                {
                    plainTransform |= TypeName(component, context) == typeof(Transform).FullName;
                }
            }
            GameObject go = new GameObject(name, true, !plainTransform);
            go.SetActiveSilently(active);
            if (!ReferenceEquals(parent, null))
            {
                go.transform.SetParentInternal(parent);
            }

            if (components.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement entry in components.EnumerateArray())
                {
                    Type type = FindType(TypeName(entry, context));
                    if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                    {
                        throw Error(context, "object " + name + ": '" + TypeName(entry, context) + "' is not a component type of any loaded assembly");
                    }
                    Component component;
                    if (typeof(Transform).IsAssignableFrom(type))
                    {
                        component = go.transform;
                    }
                    else
                    {
                        component = (Component)Serialization.CreateInstance(type);
                        go.Attach(component);
                    }
                    context.components.Add(new KeyValuePair<Component, JsonElement>(component, entry));
                }
            }
            if (children.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement child in children.EnumerateArray())
                {
                    BuildObject(child, go.transform, context);
                }
            }
            return go;
        }

        private static string TypeName(JsonElement component, Context context)
        {
            JsonElement type;
            if (component.ValueKind != JsonValueKind.Object || !component.TryGetProperty("type", out type) || type.ValueKind != JsonValueKind.String)
            {
                throw Error(context, "every component needs a \"type\"");
            }
            return type.GetString();
        }

        /// <summary>
        /// Sets each key of a component entry: a serialized field, or a public settable property of
        /// an engine class (text, color, interactable, ...).
        /// </summary>
        private static void ApplyValues(object target, JsonElement entry, Context context)
        {
            Type type = target.GetType();
            foreach (JsonProperty property in entry.EnumerateObject())
            {
                if (property.Name == "type" && target is Component)
                {
                    continue;
                }
                string where = type.FullName + "." + property.Name;
                FieldInfo field = Serialization.FindField(type, property.Name);
                if (field != null)
                {
                    field.SetValue(target, Convert(property.Value, field.FieldType, context, where));
                    continue;
                }
                PropertyInfo setter = type.GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Public);
                if (setter != null && setter.CanWrite && setter.DeclaringType.Assembly == typeof(Object).Assembly)
                {
                    setter.SetValue(target, Convert(property.Value, setter.PropertyType, context, where));
                    continue;
                }
                throw Error(context, type.FullName + " has no serialized field or engine property '" + property.Name + "'");
            }
        }

        private static object Convert(JsonElement value, Type type, Context context, string where)
        {
            if (value.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (value.ValueKind != JsonValueKind.String)
                {
                    throw Error(context, where + ": an object reference is a path string");
                }
                return Reference(value.GetString(), type, context, where);
            }
            if (type == typeof(string))
            {
                if (value.ValueKind != JsonValueKind.String)
                {
                    throw Error(context, where + ": expected a string");
                }
                return value.GetString();
            }
            if (type == typeof(bool))
            {
                return value.GetBoolean();
            }
            if (type.IsEnum)
            {
                return value.ValueKind == JsonValueKind.String
                    ? Enum.Parse(type, value.GetString(), true)
                    : Enum.ToObject(type, value.GetInt64());
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (value.ValueKind != JsonValueKind.Number)
                {
                    throw Error(context, where + ": expected a number");
                }
                bool fractional = type == typeof(float) || type == typeof(double) || type == typeof(decimal);
                return fractional
                    ? System.Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture)
                    : System.Convert.ChangeType(value.GetInt64(), type, CultureInfo.InvariantCulture);
            }
            if (typeof(UnityEventBase).IsAssignableFrom(type) && value.ValueKind == JsonValueKind.Array)
            {
                return Event(value, type, context, where);
            }
            if (type.IsArray && value.ValueKind == JsonValueKind.Array)
            {
                Type elementType = type.GetElementType();
                Array array = Array.CreateInstance(elementType, value.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in value.EnumerateArray())
                {
                    array.SetValue(Convert(item, elementType, context, where + "[" + i + "]"), i);
                    i++;
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && value.ValueKind == JsonValueKind.Array)
            {
                Type elementType = type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(type);
                int i = 0;
                foreach (JsonElement item in value.EnumerateArray())
                {
                    list.Add(Convert(item, elementType, context, where + "[" + i + "]"));
                    i++;
                }
                return list;
            }
            if (value.ValueKind == JsonValueKind.Object)
            {
                if (!Serialization.IsSerializableType(type, false))
                {
                    throw Error(context, where + ": " + type.FullName + " is not [Serializable], so Unity would not keep its value");
                }
                object instance = Serialization.CreateInstance(type);
                if (type == typeof(Color))
                {
                    // An omitted alpha is opaque.
                    instance = new Color(0, 0, 0, 1);
                }
                ApplyValues(instance, value, context);
                return instance;
            }
            throw Error(context, where + ": cannot read " + value.ValueKind + " as " + type.FullName);
        }

        /// <summary>
        /// The object at path in the prefab (the GameObject, or its component of the field's type);
        /// for an art field (Sprite, Texture), a blank placeholder named by the string.
        /// </summary>
        private static Object Reference(string path, Type type, Context context, string where)
        {
            if (!typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(Object))
            {
                Object placeholder;
                if (type.IsAssignableFrom(typeof(Texture2D)))
                {
                    placeholder = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                }
                else if (type == typeof(Sprite))
                {
                    placeholder = new Sprite();
                }
                else
                {
                    throw Error(context, where + ": the stand-in has no placeholder for a " + type.FullName);
                }
                placeholder.name = path;
                return placeholder;
            }
            Transform found = path.Length == 0 ? context.root.transform : context.root.transform.Find(path);
            if (ReferenceEquals(found, null))
            {
                throw Error(context, where + ": no object at path '" + path + "'");
            }
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                return found.gameObject;
            }
            Component component = found.gameObject.GetComponent(type);
            if (ReferenceEquals(component, null))
            {
                throw Error(context, where + ": the object at '" + path + "' has no " + type.FullName);
            }
            return component;
        }

        private static UnityEventBase Event(JsonElement calls, Type type, Context context, string where)
        {
            UnityEventBase unityEvent = (UnityEventBase)Serialization.CreateInstance(type);
            foreach (JsonElement call in calls.EnumerateArray())
            {
                string target = string.Empty;
                string method = null;
                PersistentCall.ArgumentKind kind = PersistentCall.ArgumentKind.None;
                object argument = null;
                foreach (JsonProperty property in call.EnumerateObject())
                {
                    switch (property.Name)
                    {
                        case "target":
                            target = property.Value.GetString();
                            break;
                        case "method":
                            method = property.Value.GetString();
                            break;
                        case "arg":
                            argument = Argument(property.Value, out kind, context, where);
                            break;
                        default:
                            throw Error(context, where + ": a call has an unknown key '" + property.Name + "'");
                    }
                }
                if (string.IsNullOrEmpty(method))
                {
                    throw Error(context, where + ": a call needs a \"method\"");
                }
                PersistentCall persistentCall = new PersistentCall(Reference(target, typeof(GameObject), context, where), method, kind, argument);
                Component component;
                MethodInfo info;
                if (!persistentCall.Resolve(unityEvent.DynamicArgumentType, out component, out info))
                {
                    throw Error(context, where + ": no component of '" + target + "' has a method " + method + " for this argument");
                }
                unityEvent.AddPersistentCall(persistentCall);
            }
            return unityEvent;
        }

        private static object Argument(JsonElement value, out PersistentCall.ArgumentKind kind, Context context, string where)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String:
                    kind = PersistentCall.ArgumentKind.String;
                    return value.GetString();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    kind = PersistentCall.ArgumentKind.Bool;
                    return value.GetBoolean();
                case JsonValueKind.Number:
                    int whole;
                    if (value.TryGetInt32(out whole))
                    {
                        kind = PersistentCall.ArgumentKind.Int;
                        return whole;
                    }
                    kind = PersistentCall.ArgumentKind.Float;
                    return value.GetSingle();
            }
            throw Error(context, where + ": \"arg\" is an int, float, bool or string");
        }

        /// <summary>
        /// A type by full name (nested types with '+') in the loaded assemblies; once, when missing,
        /// the assemblies of the app folder are loaded too.
        /// </summary>
        internal static Type FindType(string fullName)
        {
            Type type;
            if (s_types.TryGetValue(fullName, out type))
            {
                return type;
            }
            type = SearchLoaded(fullName);
            if (type == null && !s_probedAppFolder)
            {
                s_probedAppFolder = true;
                LoadAppAssemblies();
                type = SearchLoaded(fullName);
            }
            if (type != null)
            {
                s_types[fullName] = type;
            }
            return type;
        }

        private static Type SearchLoaded(string fullName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName, false);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        private static void LoadAppAssemblies()
        {
            HashSet<string> loaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                loaded.Add(assembly.GetName().Name);
            }
            foreach (string folder in new[] { AppContext.BaseDirectory, Engine.AppFolder })
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    continue;
                }
                foreach (string file in Directory.GetFiles(folder, "*.dll"))
                {
                    if (loaded.Contains(Path.GetFileNameWithoutExtension(file)))
                    {
                        continue;
                    }
                    try
                    {
                        AssemblyLoadContext.Default.LoadFromAssemblyPath(file);
                        loaded.Add(Path.GetFileNameWithoutExtension(file));
                    }
                    catch (Exception)
                    {
                        // Not a managed assembly, or one that cannot load here: its types are not
                        // prefab components.
                    }
                }
            }
        }

        private static InvalidDataException Error(Context context, string message)
        {
            return new InvalidDataException("Prefab " + context.file + ": " + message);
        }
    }
}
