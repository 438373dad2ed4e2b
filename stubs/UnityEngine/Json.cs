// Plain stand-in for the Unity engine (not Unity's code): JsonUtility, handed on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    // Fields only: public ones and [SerializeField] non-public ones (not static, readonly or [NonSerialized]).
    // An engine object is written as {"instanceID": n} and read back as null.
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions compact = MakeOptions(false);
        static readonly JsonSerializerOptions pretty = MakeOptions(true);

        public static string ToJson(object _obj) => ToJson(_obj, false);

        public static string ToJson(object _obj, bool _prettyPrint)
            => _obj == null ? "" : JsonSerializer.Serialize(_obj, _obj.GetType(), _prettyPrint ? pretty : compact);

        public static T FromJson<T>(string _json) => (T)FromJson(_json, typeof(T));

        public static object FromJson(string _json, Type _type)
        {
            if (string.IsNullOrEmpty(_json)) return _type.IsValueType ? Activator.CreateInstance(_type) : null;
            return JsonSerializer.Deserialize(_json, _type, compact);
        }

        static JsonSerializerOptions MakeOptions(bool _indented)
        {
            var options = new JsonSerializerOptions
            {
                WriteIndented = _indented,
                IndentSize = 4,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { KeepSerializedFields } },
            };
            options.Converters.Add(new EngineObjectConverterFactory());
            return options;
        }

        // Replaces the properties of each class or struct by its serialized fields, base class first.
        static void KeepSerializedFields(JsonTypeInfo _info)
        {
            if (_info.Kind != JsonTypeInfoKind.Object) return;
            _info.Properties.Clear();
            var chain = new List<Type>();
            for (Type k = _info.Type; k != null && k != typeof(object) && k != typeof(ValueType); k = k.BaseType) chain.Insert(0, k);
            var names = new HashSet<string>();
            foreach (Type k in chain)
                foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    if (!Serializable(f.FieldType) || !names.Add(f.Name)) continue;
                    JsonPropertyInfo p = _info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    // A null class-typed field is written as null here. Unity's serializer has no
                    // null for such fields and writes an instance with default values instead.
                    p.Get = f.GetValue;
                    p.Set = f.SetValue;
                    _info.Properties.Add(p);
                }
            if (!_info.Type.IsValueType && _info.Type.GetConstructor(Type.EmptyTypes) == null)
            {
                // A private parameterless constructor is used; with none at all, no constructor runs.
                Type type = _info.Type;
                ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, Type.EmptyTypes);
                _info.CreateObject = ctor != null ? () => ctor.Invoke(null) : () => RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        // What Unity can write: primitives, strings, enums, engine objects, plain classes and structs,
        // and one-level arrays or Lists of those.
        static bool Serializable(Type _type)
        {
            if (_type.IsPrimitive) return _type != typeof(IntPtr) && _type != typeof(UIntPtr);
            if (_type.IsEnum || _type == typeof(string) || typeof(Object).IsAssignableFrom(_type)) return true;
            if (_type.IsArray) return _type.GetArrayRank() == 1 && Element(_type.GetElementType());
            if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(List<>)) return Element(_type.GetGenericArguments()[0]);
            if (_type.IsInterface || _type.IsAbstract || _type.IsPointer || _type.ContainsGenericParameters || _type == typeof(object)) return false;
            if (typeof(Delegate).IsAssignableFrom(_type) || typeof(IEnumerable).IsAssignableFrom(_type)) return false;
            if (_type.Namespace != null && _type.Namespace.StartsWith("System")) return false;
            // Plain classes and structs pass here without [Serializable], while Unity only
            // serializes fields of custom types that carry that attribute.
            return _type.IsValueType || _type.IsClass;
        }

        static bool Element(Type _type) => !_type.IsArray && !(_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(List<>)) && Serializable(_type);

        sealed class EngineObjectConverterFactory : JsonConverterFactory
        {
            public override bool CanConvert(Type _type) => typeof(Object).IsAssignableFrom(_type);
            public override JsonConverter CreateConverter(Type _type, JsonSerializerOptions _options)
                => (JsonConverter)Activator.CreateInstance(typeof(EngineObjectConverter<>).MakeGenericType(_type));
        }

        sealed class EngineObjectConverter<T> : JsonConverter<T> where T : Object
        {
            public override bool HandleNull => true;

            public override T Read(ref Utf8JsonReader _reader, Type _type, JsonSerializerOptions _options)
            {
                _reader.Skip();
                return null;
            }

            public override void Write(Utf8JsonWriter _writer, T _value, JsonSerializerOptions _options)
            {
                _writer.WriteStartObject();
                _writer.WriteNumber("instanceID", Object.IsAlive(_value) ? _value.GetInstanceID() : 0);
                _writer.WriteEndObject();
            }
        }
    }
}
