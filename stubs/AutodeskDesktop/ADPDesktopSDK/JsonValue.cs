// Stand-in for the ADP desktop SDK's JsonValue (Autodesk.ADPDesktopSDK): a JSON object held as a dictionary whose
// values are JsonValue (objects), List<object> (arrays), string, long, double, bool or null.
using System.Text.Json;

namespace Autodesk.ADPDesktopSDK
{
    public class JsonValue : Dictionary<string, object>
    {
        /// <summary>The member's value, or null when the object has no such member.</summary>
        public new object this[string key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }

        /// <summary>Parses a JSON object.</summary>
        public static JsonValue FromJsonString(string json)
        {
            using JsonDocument document = JsonDocument.Parse(json);
            return FromElement(document.RootElement) as JsonValue
                ?? throw new FormatException("The JSON text is not an object.");
        }

        private static object FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JsonValue();
                    foreach (JsonProperty property in element.EnumerateObject())
                        obj[property.Name] = FromElement(property.Value);
                    return obj;
                case JsonValueKind.Array:
                    return element.EnumerateArray().Select(FromElement).ToList();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.TryGetInt64(out long l) ? l : element.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                default:
                    return null;
            }
        }
    }
}
