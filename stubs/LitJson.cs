// Stands in for LitJson (JsonMapper, JsonData): parsing is handed to System.Text.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace LitJson
{
    public static class JsonMapper
    {
        public static JsonData ToObject(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                return new JsonData(doc.RootElement.Clone());
            }
        }
    }

    public class JsonData
    {
        private readonly JsonElement e;

        public JsonData(JsonElement element)
        {
            e = element;
        }

        public bool IsArray { get { return e.ValueKind == JsonValueKind.Array; } }
        public bool IsObject { get { return e.ValueKind == JsonValueKind.Object; } }
        public int Count { get { return IsArray ? e.GetArrayLength() : e.EnumerateObject().Count(); } }
        public ICollection<string> Keys { get { return e.EnumerateObject().Select(p => p.Name).ToList(); } }

        public JsonData this[string key] { get { return Wrap(e.GetProperty(key)); } }

        public JsonData this[int index]
        {
            get { return Wrap(IsArray ? e[index] : e.EnumerateObject().ElementAt(index).Value); }
        }

        private static JsonData Wrap(JsonElement v)
        {
            return v.ValueKind == JsonValueKind.Null ? null : new JsonData(v);
        }

        private T Get<T>(JsonValueKind kind, Func<JsonElement, T> get, string name)
        {
            if (e.ValueKind != kind && !(kind == JsonValueKind.True && e.ValueKind == JsonValueKind.False))
            {
                throw new InvalidCastException("Instance of JsonData doesn't hold " + name);
            }
            try
            {
                return get(e);
            }
            catch (FormatException)
            {
                throw new InvalidCastException("Instance of JsonData doesn't hold " + name);
            }
        }

        public static explicit operator string(JsonData d) { return d.Get(JsonValueKind.String, v => v.GetString(), "a string"); }
        public static explicit operator int(JsonData d) { return d.Get(JsonValueKind.Number, v => v.GetInt32(), "an int"); }
        public static explicit operator long(JsonData d) { return d.Get(JsonValueKind.Number, v => v.GetInt64(), "a long"); }
        /// <summary>
        /// An integer JSON number such as 5 converts to a double here. LitJson holds it as an int
        /// and throws InvalidCastException for this cast.
        /// </summary>
        public static explicit operator double(JsonData d) { return d.Get(JsonValueKind.Number, v => v.GetDouble(), "a double"); }
        public static explicit operator bool(JsonData d) { return d.Get(JsonValueKind.True, v => v.GetBoolean(), "a boolean"); }

        public string ToJson()
        {
            // Returns the parsed text with its original spacing, while LitJson writes compact JSON
            // rebuilt from the values.
            return e.GetRawText();
        }
    }
}
