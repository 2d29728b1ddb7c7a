/*
 * JSON shape of one tree node, mapping the C# property names to the short camel-case keys used in
 * JSON.
 */
using Newtonsoft.Json;

namespace ProjectBrowser
{
    public class TreeItemData
    {
        [JsonProperty("title")]
        public string TreeItemTitle { get; set; }
        [JsonProperty("id")]
        public int TreeItemId { get; set; }
        [JsonProperty("type")]
        public int TreeItemType { get; set; }
        /// <summary>
        /// Serialized under the generic key data rather than under a name matching the property.
        /// </summary>
        [JsonProperty("data")]
        public int ParentOrOtherData { get; set; }
        [JsonProperty("stateIdx")]
        public int StateImageIdx { get; set; }
        [JsonProperty("typeForImage")]
        public int TypeForImage { get; set; }
        [JsonProperty("canExpandByDoubleClick")]
        public bool CanExpandByDoubleClick { get; set; }
        [JsonProperty("isEdited")]
        public bool isEdited { get; set; }
    }
}
