/*
 * A plain property bag for tree view state: integer lists for selected, active, expanded and
 * search-expanded items, plus scroll fields.
 */
using System.Collections.Generic;

namespace MIDRevitAddinCore.Common.Utils
{
    internal class ProjectBrowserTreeStatus
    {
        public List<int> Selections { get; set; }
        public List<int> ActiveItems { get; set; }
        public List<int> ExpandedItems { get; set; }
        public bool ShouldScroll { get; set; }
        public int FirstVisibleIndex { get; set; }
        public List<int> ExpandedItemsInSearch { get; set; }
    }
}
