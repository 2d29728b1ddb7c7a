using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIDRevitAddinCore.Common.WebMessage
{
    /// <summary>
    /// Reads a web message's payload (<see cref="WebMessage.Payload"/>, an object: a JToken when it came from the page)
    /// as the type the handler expects.
    /// </summary>
    public static class WebMessagePayloadExtensions
    {
        public static T ToObject<T>(this object payload)
        {
            if (payload is JToken token)
            {
                return token.ToObject<T>();
            }

            // Non-token payloads are converted by a JSON round trip. A null payload yields
            // default(T), for example 0 for int.
            return payload == null ? default : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(payload));
        }
    }
}
