/*
 * JSON shape for one family parameter. Opt-in serialization writes only the marked properties, and
 * Value is carried as a string whatever the parameter Type is.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MIDRevitAddin.DTO
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FamilyParameterDto
    {
        [JsonProperty]
        public string Name { get; set; }

        [JsonProperty]
        public string Type { get; set; }

        [JsonProperty]
        public string Unit { get; set; }

        [JsonProperty]
        public string Value { get; set; }

        [JsonProperty]
        public List<string> AllowedValues { get; set; }
    }
}
