/*
 * JSON shape for a family document: its name, category and parameters; only properties marked
 * JsonProperty are serialized.
 */
using Newtonsoft.Json;

namespace MIDRevitAddin.DTO
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FamilyDocumentDto
    {
        [JsonProperty]
        public string FamilyName { get; set; }

        [JsonProperty]
        public string Category { get; set; }

        [JsonProperty]
        public FamilyParameterDto[] Parameters { get; set; }
    }
}
