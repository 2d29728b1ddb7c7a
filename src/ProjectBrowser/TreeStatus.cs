/*
 * JSON shape of tree view state: selected, active and expanded item lists, expansions kept
 * separately for search, the first visible index, and a scroll flag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ProjectBrowser
{
    public class TreeStatus
    {
        /// <summary>
        /// Keys here are PascalCase, unlike the camel-case keys in TreeItemData and TabInfo.
        /// </summary>
        [JsonProperty("Selections")]
        public List<int> selections { get; set; }

        [JsonProperty("ActiveItems")]
        public List<int> ActiveItems { get; set; }

        [JsonProperty("ExpandedItems")]
        public List<int> ExpandedItems { get; set; }

        [JsonProperty("ExpandedItemsInSearch")]
        public List<int> ExpandedItemsInSearch { get; set; }

        [JsonProperty("FirstVisibleIndex")]
        public int FirstVisibleIndex { get; set; }

        [JsonProperty("ShouldScroll")]
        public bool ShouldScroll { get; set; }
    }
}
