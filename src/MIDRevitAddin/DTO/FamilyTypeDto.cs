/*
 * JSON shape for one family type: its name, whether it is the active type, and its parameter
 * values.
 */
using Newtonsoft.Json;

namespace MIDRevitAddin.DTO
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FamilyTypeDto
    {
        [JsonProperty]
        public string TypeName { get; set; }

        [JsonProperty]
        public bool IsActive { get; set; }
        
        [JsonProperty]
        public FamilyParameterDto[] Parameters { get; set; }
    }
}
