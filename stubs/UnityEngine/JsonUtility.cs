// Stand-in for the Unity engine: JsonUtility on System.Text.Json over Unity's serialized fields (public or [SerializeField]).
#pragma warning disable SYSLIB0050 // IsNotSerialized / TypeAttributes.Serializable: the flags Unity serialization follows
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    /// <summary>Fields as Unity serializes them (public or [SerializeField], not readonly or [NonSerialized]); no
    /// properties; enums as numbers; no nulls written (see NullAsUnity); a UnityEngine.Object reference is written as
    /// {"instanceID":n} and read as null.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions s_Compact = Make(false), s_Pretty = Make(true);

        static JsonSerializerOptions Make(bool pretty)
        {
            var o = new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = pretty,
                IndentSize = 4,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFieldsOnly } },
            };
            o.Converters.Add(new ObjectRefConverter());
            return o;
        }

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type t)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(t, out var r)) return r;
                var levels = new List<FieldInfo[]>();
                // The field's own type is not checked for [Serializable], so a field holding a
                // plain class without that attribute is written here, whereas Unity's serializer
                // skips such fields.
                for (var ty = t; ty != null && ty != typeof(object) && ty != typeof(ValueType) && ty != typeof(MonoBehaviour)
                     && ty != typeof(Behaviour) && ty != typeof(Component) && ty != typeof(Object); ty = ty.BaseType)
                    levels.Insert(0, ty.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Where(f => !f.IsNotSerialized && !f.IsInitOnly && !f.Name.Contains("<")
                            && (f.IsPublic || f.GetCustomAttributes(true).Any(a => a.GetType().Name == "SerializeField"))
                            && !typeof(Delegate).IsAssignableFrom(f.FieldType)).ToArray());
                return s_Fields[t] = levels.SelectMany(l => l).ToArray();
            }
        }

        static void UnityFieldsOnly(JsonTypeInfo ti)
        {
            // Dictionary types have a kind other than Object, so System.Text.Json writes a
            // dictionary field as a JSON object here, whereas Unity's serializer leaves dictionary
            // fields out.
            if (ti.Kind != JsonTypeInfoKind.Object || typeof(Object).IsAssignableFrom(ti.Type)) return;
            ti.Properties.Clear();
            foreach (var f in Fields(ti.Type))
            {
                var p = ti.CreateJsonPropertyInfo(f.FieldType, f.Name);
                p.Get = o => f.GetValue(o) ?? NullAsUnity(f.FieldType);
                p.Set = (o, v) => f.SetValue(o, v);
                ti.Properties.Add(p);
            }
            if (ti.CreateObject == null && !ti.Type.IsValueType && !ti.Type.IsAbstract
                && ti.Type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                ti.CreateObject = () => Activator.CreateInstance(ti.Type, true);
        }

        /// <summary>Unity writes no nulls: "" for a string, [] for an array or list, a default instance for a plain class.</summary>
        static object NullAsUnity(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return null;
            try { return Activator.CreateInstance(t, true); } catch (MissingMethodException) { return null; }
        }

        sealed class ObjectRefConverter : JsonConverter<Object>
        {
            public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
            public override Object Read(ref Utf8JsonReader reader, Type t, JsonSerializerOptions o) { reader.Skip(); return null; }
            public override void Write(Utf8JsonWriter w, Object value, JsonSerializerOptions o)
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", value == null ? 0 : value.GetInstanceID());
                w.WriteEndObject();
            }
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var options = prettyPrint ? s_Pretty : s_Compact;
            if (!(obj is Object)) return JsonSerializer.Serialize(obj, obj.GetType(), options);
            var node = new JsonObject(); // a MonoBehaviour (or other engine object): its own fields
            foreach (var f in Fields(obj.GetType()))
                node[f.Name] = JsonSerializer.SerializeToNode(f.GetValue(obj), f.FieldType, options);
            return node.ToJsonString(options);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        /// <summary>
        /// For a type derived from UnityEngine.Object this stub gives null, through
        /// ObjectRefConverter.Read, unlike Unity, which throws an ArgumentException for such a
        /// type.
        /// </summary>
        public static object FromJson(string json, Type type) =>
            string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize(json, type, s_Compact);
    }
}
