// Stand-in for UnityEngine's JsonUtility (the Unity engine cannot be had here): hands on to
// System.Text.Json, with Unity's rules for what is written: the serialized fields (public or
// [SerializeField] private ones, of serializable types; see SerializationRules), no properties;
// references to engine objects are written as {"instanceID":n}. FromJsonOverwrite fills the fields
// present in the JSON and leaves the others as they are. ISerializationCallbackReceiver is called
// before writing and after reading.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine {
    public static class JsonUtility {
        private static readonly JsonSerializerOptions s_Compact = CreateOptions(false);
        private static readonly JsonSerializerOptions s_Pretty = CreateOptions(true);

        public static string ToJson(object obj) {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint) {
            if (obj == null) {
                return string.Empty;
            }
            JsonSerializerOptions options = prettyPrint ? s_Pretty : s_Compact;
            Object engineObject = obj as Object;
            if (!ReferenceEquals(engineObject, null)) {
                // An engine object given itself (a MonoBehaviour, a ScriptableObject) is written
                // field by field.
                ObjectCloner.BeforeSerialize(obj);
                using (MemoryStream stream = new MemoryStream()) {
                    using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) {
                        writer.WriteStartObject();
                        foreach (FieldInfo field in SerializationRules.SerializedFields(obj.GetType())) {
                            writer.WritePropertyName(field.Name);
                            JsonSerializer.Serialize(writer, field.GetValue(obj), field.FieldType, options);
                        }
                        writer.WriteEndObject();
                    }
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            // Anything that is not an engine object goes straight to System.Text.Json, so this
            // stub writes a top-level array, string or number as that JSON value; Unity's
            // JsonUtility supports only objects at the top level.
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        public static T FromJson<T>(string json) {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }
            if (string.IsNullOrEmpty(json)) {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type)) {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            try {
                return JsonSerializer.Deserialize(json, type, s_Compact);
            } catch (JsonException e) {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) {
            if (objectToOverwrite == null) {
                throw new ArgumentNullException("objectToOverwrite");
            }
            if (string.IsNullOrEmpty(json)) {
                return;
            }
            JsonDocumentOptions documentOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            JsonDocument document;
            try {
                document = JsonDocument.Parse(json, documentOptions);
            } catch (JsonException e) {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (document) {
                JsonElement root = document.RootElement;
                if (root.ValueKind != JsonValueKind.Object) {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                foreach (FieldInfo field in SerializationRules.SerializedFields(objectToOverwrite.GetType())) {
                    JsonElement value;
                    if (!TryGetField(root, field, out value)) {
                        continue;
                    }
                    try {
                        field.SetValue(objectToOverwrite, value.Deserialize(field.FieldType, s_Compact));
                    } catch (JsonException e) {
                        throw new ArgumentException("JSON parse error: " + e.Message, e);
                    }
                }
            }
            ObjectCloner.AfterDeserialize(objectToOverwrite);
        }

        private static bool TryGetField(JsonElement root, FieldInfo field, out JsonElement value) {
            if (root.TryGetProperty(field.Name, out value)) {
                return true;
            }
            foreach (Serialization.FormerlySerializedAsAttribute former in field.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false)) {
                if (root.TryGetProperty(former.oldName, out value)) {
                    return true;
                }
            }
            return false;
        }

        private static JsonSerializerOptions CreateOptions(bool indented) {
            DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(UseSerializedFields);
            JsonSerializerOptions options = new JsonSerializerOptions {
                WriteIndented = indented,
                IndentSize = 4,
                IncludeFields = true,
                AllowTrailingCommas = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals | JsonNumberHandling.AllowReadingFromString,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                TypeInfoResolver = resolver
            };
            options.Converters.Add(new ObjectReferenceConverterFactory());
            return options;
        }

        // Unity writes fields, not properties: each object type's members are its serialized fields.
        private static void UseSerializedFields(JsonTypeInfo info) {
            // Only object-kind types get the field rules, so this stub reads and writes
            // dictionaries, which have the dictionary kind, as JSON objects through
            // System.Text.Json; Unity's serializer skips Dictionary fields.
            if (info.Kind != JsonTypeInfoKind.Object || typeof(Object).IsAssignableFrom(info.Type)) {
                return;
            }
            info.Properties.Clear();
            foreach (FieldInfo field in SerializationRules.SerializedFields(info.Type)) {
                FieldInfo f = field;
                JsonPropertyInfo property = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                property.Get = target => f.GetValue(target);
                property.Set = (target, value) => f.SetValue(target, value);
                info.Properties.Add(property);
            }
            if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(info.Type)) {
                info.OnSerializing = target => ObjectCloner.BeforeSerialize(target);
                info.OnDeserialized = target => ObjectCloner.AfterDeserialize(target);
            }
            if (!info.Type.IsValueType && !info.Type.IsAbstract && info.CreateObject == null) {
                Type type = info.Type;
                try {
                    info.CreateObject = () => CoreLoop.Construct(type);
                } catch (InvalidOperationException) {
                }
            }
        }

        private sealed class ObjectReferenceConverterFactory : JsonConverterFactory {
            public override bool CanConvert(Type typeToConvert) {
                return typeof(Object).IsAssignableFrom(typeToConvert);
            }

            public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) {
                return (JsonConverter)Activator.CreateInstance(typeof(ObjectReferenceConverter<>).MakeGenericType(typeToConvert));
            }
        }

        private sealed class ObjectReferenceConverter<T> : JsonConverter<T> where T : Object {
            public override bool HandleNull {
                get { return true; }
            }

            public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
                if (reader.TokenType == JsonTokenType.Null) {
                    return null;
                }
                if (reader.TokenType != JsonTokenType.StartObject) {
                    throw new JsonException("An object reference must be written as {\"instanceID\":n}.");
                }
                int id = 0;
                while (reader.Read() && reader.TokenType != JsonTokenType.EndObject) {
                    if (reader.TokenType == JsonTokenType.PropertyName && reader.ValueTextEquals("instanceID")) {
                        reader.Read();
                        id = reader.GetInt32();
                    } else if (reader.TokenType == JsonTokenType.PropertyName) {
                        reader.Read();
                        reader.Skip();
                    }
                }
                return id == 0 ? null : CoreScenes.FindByInstanceId(id) as T;
            }

            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) {
                writer.WriteStartObject();
                writer.WriteNumber("instanceID", value == null ? 0 : value.GetInstanceID());
                writer.WriteEndObject();
            }
        }
    }
}
