// Stand-in of UnityEngine.JsonUtility, for building and running the project outside Unity. Real JSON through
// Newtonsoft.Json, with Unity's rules: only serialized fields (public, or [SerializeField]) are written and read,
// properties never; unknown keys are ignored and missing keys keep their defaults; null strings, lists and
// [Serializable] class fields are written and read back as empty values, as Unity's serializer knows no null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, settings);

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            try
            {
                var value = JsonConvert.DeserializeObject<T>(json, settings);
                Serialization.FillDefaults(value);
                return value;
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        /// <summary>Maps the serialized fields, and writes a null one as the empty value Unity would write.</summary>
        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
                => Serialization.SerializedFields(objectType).GroupBy(f => f.DeclaringType).Reverse()
                    .SelectMany(g => g).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                property.ValueProvider = new EmptyForNull(property.ValueProvider, property.PropertyType);
                return property;
            }
        }

        sealed class EmptyForNull : IValueProvider
        {
            readonly IValueProvider inner;
            readonly Type type;
            public EmptyForNull(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);
            public object GetValue(object target)
            {
                var value = inner.GetValue(target);
                if (value != null) return value;
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
                return Serialization.IsSerializableClass(type) ? Activator.CreateInstance(type, true) : null;
            }
        }
    }
}
