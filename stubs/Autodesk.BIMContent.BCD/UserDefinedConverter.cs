// Replacement for the BCD model's polymorphic JSON reading: the "userDefined" flag picks the class.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.BIMContent.BCD.Common
{
    /// <summary>Reads a JSON object as <typeparamref name="TUser"/> when its "userDefined" is true, else as <typeparamref name="TBuiltIn"/>.</summary>
    public class UserDefinedConverter<TBuiltIn, TUser> : JsonConverter where TBuiltIn : new() where TUser : new()
    {
        public override bool CanConvert(Type objectType) => true;
        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var json = JObject.Load(reader);
            var flag = json.Properties().FirstOrDefault(p => string.Equals(p.Name, "userDefined", StringComparison.OrdinalIgnoreCase));
            object target = flag?.Value.Type == JTokenType.Boolean && (bool)flag.Value ? new TUser() : new TBuiltIn();
            serializer.Populate(json.CreateReader(), target);
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}
