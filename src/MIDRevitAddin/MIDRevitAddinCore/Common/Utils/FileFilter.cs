/*
 * Holds a named filter expression that is read from and written to JSON under the keys "name" and
 * "expression".
 */
using Newtonsoft.Json;

namespace MIDRevitAddinCore.Common.Utils
{
    public class FileFilter
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("expression")]
        public string Expression { get; set; }

    }
}
