/*
 * Stand-in for the Windows Runtime: the Windows.Data.Json types that CyroNix calls, handing on to
 * System.Text.Json.Nodes. Not the Windows Runtime itself.
 */
using Nodes = System.Text.Json.Nodes;

namespace Windows.Data.Json
{
    public sealed class JsonValue
    {
        private JsonValue(Nodes.JsonNode node)
        {
            Node = node;
        }

        internal Nodes.JsonNode Node { get; }

        public static JsonValue CreateStringValue(string input)
        {
            return new JsonValue(Nodes.JsonValue.Create(input));
        }
    }

    public sealed class JsonArray
    {
        private readonly Nodes.JsonArray m_Node;

        internal JsonArray(Nodes.JsonArray node)
        {
            m_Node = node;
        }

        public JsonObject GetObjectAt(uint index)
        {
            return new JsonObject(m_Node[(int)index].AsObject());
        }
    }

    public sealed class JsonObject
    {
        private readonly Nodes.JsonObject m_Node;

        public JsonObject() : this(new Nodes.JsonObject())
        {
        }

        internal JsonObject(Nodes.JsonObject node)
        {
            m_Node = node;
        }

        /// <summary>
        /// Throws on text that is not a JSON object.
        /// </summary>
        public static JsonObject Parse(string input)
        {
            return new JsonObject(Nodes.JsonNode.Parse(input).AsObject());
        }

        public void Add(string key, JsonValue value)
        {
            m_Node.Add(key, value.Node);
        }

        public string Stringify()
        {
            return m_Node.ToJsonString();
        }

        /// <summary>
        /// A missing name gives the default; a value that is not a string throws.
        /// </summary>
        public string GetNamedString(string name, string defaultValue)
        {
            return m_Node.TryGetPropertyValue(name, out var value) ? value.GetValue<string>() : defaultValue;
        }

        public JsonArray GetNamedArray(string name, JsonArray defaultValue)
        {
            return m_Node.TryGetPropertyValue(name, out var value) ? new JsonArray(value.AsArray()) : defaultValue;
        }
    }
}
