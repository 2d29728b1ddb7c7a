using System.ComponentModel;
using System.Text.Json;

namespace ElvoDor.Entities
{
    /// <summary>One input of an Informed Design product: its name and the value to give it.</summary>
    public class InputParam
    {
        [Description("The input name, as listed in the instance's Inputs")]
        public string Name { get; set; }

        /// <summary>
        /// JsonElement keeps the value's JSON kind, so numbers and booleans are not turned into
        /// strings.
        /// </summary>
        [Description("The new value of the input")]
        public JsonElement Value { get; set; }
    }
}
