/*
 * JSON shape of tab state: the active tab type, the visible tab types, and a list of first-visible
 * indexes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ProjectBrowser
{
    public class TabInfo
    {
        [JsonProperty("activeTabType")]
        public int ActiveTabType { get; set; }
        [JsonProperty("visibleTabTypes")]
        public List<int> VisibleTabTypes { get; set; }

        [JsonProperty("firstVisIndexes")]
        public List<int> FirstVisIndexes { get; set; }
    }
}
