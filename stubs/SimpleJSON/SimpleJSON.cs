// Stand-in for the SimpleJSON library, written from its callers in src/ (DataParser.cs,
// ProjectDataParser.cs, ServerController.cs). Only the members those callers use are here.
// Parsing is handed to System.Text.Json; output is written with Utf8JsonWriter.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>
        /// Objects become JSONClass, arrays JSONArray, anything else a value node.
        /// Invalid JSON throws (JsonException, or ArgumentNullException for null).
        /// </summary>
        public static JSONNode Parse(string text)
        {
            using (JsonDocument document = JsonDocument.Parse(text))
                return FromElement(document.RootElement);
        }

        private static JSONNode FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONClass obj = new JSONClass();
                    foreach (JsonProperty property in element.EnumerateObject())
                        obj[property.Name] = FromElement(property.Value);
                    return obj;
                case JsonValueKind.Array:
                    JSONArray array = new JSONArray();
                    foreach (JsonElement item in element.EnumerateArray())
                        array.Add(FromElement(item));
                    return array;
                case JsonValueKind.String:
                    return new JSONValue(element.GetString(), false);
                default:
                    // Numbers, true, false and null keep their JSON text.
                    return new JSONValue(element.GetRawText(), true);
            }
        }
    }

    /// <summary>
    /// Base of all nodes. Reading a key or index that is not there gives a placeholder that
    /// compares equal to null and reads as empty; writing through it attaches it to its parent.
    /// </summary>
    public abstract class JSONNode
    {
        public virtual JSONNode this[string key]
        {
            get => new JSONMissing(null);
            set => throw new InvalidOperationException("This JSON node has no keys.");
        }

        public virtual JSONNode this[int index]
        {
            get => new JSONMissing(null);
            set => throw new InvalidOperationException("This JSON node has no indices.");
        }

        public virtual int Count => 0;

        /// <summary>Text of a value node; "" for containers, JSON null and missing nodes.</summary>
        public virtual string Value => string.Empty;

        public virtual JSONArray AsArray => null;

        public virtual JSONClass AsObject => null;

        /// <summary>0 when Value is not an integer.</summary>
        public int AsInt
        {
            get => int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : 0;
            set => SetValue(value.ToString(CultureInfo.InvariantCulture), true);
        }

        /// <summary>0 when Value is not a number. NaN and infinities are stored as strings.</summary>
        public float AsFloat
        {
            get => float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result) ? result : 0f;
            set => SetValue(value.ToString(CultureInfo.InvariantCulture), float.IsFinite(value));
        }

        // True for JSON null and for missing nodes.
        internal virtual bool IsNull => false;

        // Replaces this node's value; raw text (a number) is written unquoted.
        internal virtual void SetValue(string text, bool raw)
            => throw new InvalidOperationException("Only value nodes can take a number.");

        internal abstract void Write(Utf8JsonWriter writer);

        /// <summary>Compact JSON.</summary>
        public override string ToString() => Write(false);

        /// <summary>Indented JSON with every line starting with prefix.</summary>
        public string ToString(string prefix) => prefix + Write(true).Replace("\n", "\n" + prefix);

        private string Write(bool indented)
        {
            JsonWriterOptions options = new JsonWriterOptions
            {
                Indented = indented,
                NewLine = "\n",
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
                    Write(writer);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Null-like nodes (JSON null, missing) equal null and each other; value nodes also equal
        /// strings and value nodes with the same text; containers equal only themselves.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null || (obj is JSONNode other && other.IsNull))
                return IsNull;
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode() => IsNull ? 0 : RuntimeHelpers.GetHashCode(this);

        public static bool operator ==(JSONNode a, object b)
            => a is null ? b is null || (b is JSONNode other && other.IsNull) : a.Equals(b);

        public static bool operator !=(JSONNode a, object b) => !(a == b);

        /// <summary>A null string becomes a JSON null.</summary>
        public static implicit operator JSONNode(string text)
            => text == null ? JSONValue.Null() : new JSONValue(text, false);

        /// <summary>Null for null, JSON null and missing nodes; otherwise Value.</summary>
        public static implicit operator string(JSONNode node) => node == null ? null : node.Value;
    }

    public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        private readonly OrderedDictionary<string, JSONNode> items = new OrderedDictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get => items.TryGetValue(key, out JSONNode node) ? node : new JSONMissing(value => this[key] = value);
            set => items[key] = value ?? JSONValue.Null();
        }

        public override int Count => items.Count;

        public override JSONClass AsObject => this;

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (KeyValuePair<string, JSONNode> item in items)
            {
                writer.WritePropertyName(item.Key);
                item.Value.Write(writer);
            }
            writer.WriteEndObject();
        }
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> items = new List<JSONNode>();

        /// <summary>Setting an index past the end appends.</summary>
        public override JSONNode this[int index]
        {
            get => index >= 0 && index < items.Count ? items[index] : new JSONMissing(value => this[index] = value);
            set
            {
                if (index >= 0 && index < items.Count)
                    items[index] = value ?? JSONValue.Null();
                else
                    Add(value);
            }
        }

        public override int Count => items.Count;

        public override JSONArray AsArray => this;

        public void Add(JSONNode item) => items.Add(item ?? JSONValue.Null());

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (JSONNode item in items)
                item.Write(writer);
            writer.WriteEndArray();
        }
    }

    // A string (quoted) or a number, true, false or null (raw JSON text).
    internal sealed class JSONValue : JSONNode
    {
        private string text;
        private bool raw;

        internal JSONValue(string text, bool raw) => SetValue(text, raw);

        internal static JSONValue Null() => new JSONValue("null", true);

        public override string Value => IsNull ? string.Empty : text;

        internal override bool IsNull => raw && text == "null";

        internal override void SetValue(string text, bool raw)
        {
            this.text = text;
            this.raw = raw;
        }

        public override bool Equals(object obj)
        {
            if (IsNull || obj is null)
                return base.Equals(obj);
            if (obj is string s)
                return text == s;
            return obj is JSONValue other && !other.IsNull && text == other.text;
        }

        public override int GetHashCode() => IsNull ? 0 : text.GetHashCode();

        internal override void Write(Utf8JsonWriter writer)
        {
            if (raw)
                writer.WriteRawValue(text);
            else
                writer.WriteStringValue(text);
        }
    }

    // Placeholder for an absent key or index; attach is null when there is no parent to write to.
    internal sealed class JSONMissing : JSONNode
    {
        private readonly Action<JSONNode> attach;
        private JSONNode created;

        internal JSONMissing(Action<JSONNode> attach) => this.attach = attach;

        internal override bool IsNull => true;

        public override JSONNode this[string key]
        {
            get => new JSONMissing(value => Create<JSONClass>()[key] = value);
            set => Create<JSONClass>()[key] = value;
        }

        /// <summary>Creates an empty array under the parent, since callers add to it.</summary>
        public override JSONArray AsArray => Create<JSONArray>();

        internal override void SetValue(string text, bool raw) => Attach(new JSONValue(text, raw));

        // The container made by the first write is kept, so later writes go to the same one.
        private T Create<T>() where T : JSONNode, new()
        {
            if (created == null)
            {
                created = new T();
                Attach(created);
            }
            return (T)created;
        }

        private void Attach(JSONNode node)
        {
            if (attach == null)
                throw new InvalidOperationException("This JSON node has no parent to write to.");
            attach(node);
        }

        internal override void Write(Utf8JsonWriter writer) => writer.WriteNullValue();
    }
}
