// Stand-in for Revit's non-public Project Browser data (ProjectBrowserDataProvider, ProjectBrowserItemInfo,
// ProjectBrowserTabInfo, ProjectBrowserTabType) that Revit's own web Project Browser add-in reads.
// The tree is built from the document's elements: the document, "Views (all)" with its views, and
// "Families" -> category -> family -> types. Selection, expansion, the label edit and the tab are kept per document
// by the nodes' paths, so they survive a rebuild; changing them raises ProjectBrowserDataChanged.
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>The tabs of the browser (9 is Families, as the add-in names it).</summary>
    internal enum ProjectBrowserTabType { All = 0, Views = 1, Families = 9 }

    internal enum ProjectBrowserItemType { Root = 0, Folder = 1, View = 2, Category = 3, Family = 4, FamilyType = 5 }

    internal sealed class ProjectBrowserItemInfo
    {
        internal ProjectBrowserItemInfo(int index, int parentIndex, string name, ProjectBrowserItemType type, string path, Element element)
        {
            Index = index; ParentIndex = parentIndex; Name = name; Type = type; Path = path; Element = element;
        }

        internal int Index { get; }
        internal int ParentIndex { get; }
        internal string Name { get; }
        internal ProjectBrowserItemType Type { get; }
        /// <summary>The titles from the root down, which names the node across rebuilds.</summary>
        internal string Path { get; }
        internal Element Element { get; }
        internal bool HasChildren { get; set; }

        internal string GetName() => Name;
        internal int GetIndex() => Index;
        internal int GetItemType() => (int)Type;
        internal int GetParentIndex() => ParentIndex;
        /// <summary>1 for the document's active view, else 0.</summary>
        internal int GetStateImgIndex(Document document) =>
            Element != null && Element == document.Application?.SessionActiveUIDocument?.ActiveView ? 1 : 0;
        internal int GetTypeForImage(Document document) => (int)Type;
        /// <summary>A node with children opens by double-click; a view opens instead.</summary>
        internal bool CanExpandByDoubleClick() => HasChildren && Type != ProjectBrowserItemType.View;
        internal bool IsEdited(Document document) => ProjectBrowserDataProvider.StateOf(document).EditedPath == Path;
    }

    internal sealed class ProjectBrowserTabInfo
    {
        private readonly Dictionary<ProjectBrowserTabType, int> m_firstVisible = new Dictionary<ProjectBrowserTabType, int>();

        internal static ProjectBrowserTabInfo GetProjectBrowserTabInfo(Document document) => ProjectBrowserDataProvider.StateOf(document).TabInfo;

        internal ProjectBrowserTabType ActiveTabType { get; set; } = ProjectBrowserTabType.All;

        internal IEnumerable<ProjectBrowserTabType> GetVisibleTabTypes(Document document) =>
            new[] { ProjectBrowserTabType.All, ProjectBrowserTabType.Views, ProjectBrowserTabType.Families };

        internal int GetFirstVisibleItemIndex(Document document, ProjectBrowserTabType tabType) =>
            m_firstVisible.TryGetValue(tabType, out var index) ? index : 0;

        internal void SetFirstVisibleItemIndex(Document document, int index, ProjectBrowserTabType tabType) => m_firstVisible[tabType] = index;
    }

    internal static class ProjectBrowserDataProvider
    {
        internal sealed class BrowserState
        {
            public List<ProjectBrowserItemInfo> Items;
            public readonly HashSet<string> Selected = new HashSet<string>();
            public readonly HashSet<string> Expanded = new HashSet<string>();
            public readonly HashSet<string> ExpandedInSearch = new HashSet<string>();
            public readonly ProjectBrowserTabInfo TabInfo = new ProjectBrowserTabInfo();
            public string EditedPath;
        }

        private static readonly ConditionalWeakTable<Document, BrowserState> s_states = new ConditionalWeakTable<Document, BrowserState>();
        private static Document s_current;

        internal static BrowserState StateOf(Document document) => s_states.GetValue(document, _ => new BrowserState());

        // The stand-in Revit runs with the web Project Browser and its tabs on, and refreshes it on every change.
        internal static bool IsAddinPBEnable() => true;
        internal static bool IsTabEnable() => true;
        internal static bool ShouldRefreshProjectBrowser() => true;

        internal static bool UpdateBrowserData(Document document)
        {
            if (document == null || !document.IsValidObject) return false;
            StateOf(document).Items = Build(document);
            s_current = document;
            return true;
        }

        internal static bool IsBrowserDataClean(Document document)
        {
            var items = StateOf(document).Items;
            return items != null && items.Select(i => i.Path).SequenceEqual(Build(document).Select(i => i.Path));
        }

        internal static IList<ProjectBrowserItemInfo> GetAllBrowserItems(Document document)
        {
            var state = StateOf(document);
            if (state.Items == null) UpdateBrowserData(document);
            return state.Items.ToList();
        }

        internal static IEnumerable<int> GetAllSelectedItemsIndex(Document document) => IndexesOf(document, StateOf(document).Selected);

        internal static IEnumerable<int> GetAllActiveItemsIndex(Document document)
        {
            var activeView = document.Application?.SessionActiveUIDocument?.ActiveView;
            return GetAllBrowserItems(document).Where(i => i.Element != null && i.Element == activeView).Select(i => i.Index).ToList();
        }

        internal static IEnumerable<int> GetAllExpandedItemsIndex(Document document) => IndexesOf(document, StateOf(document).Expanded);

        internal static IEnumerable<int> GetAllExpandedItemsIndexInSearch(Document document) => IndexesOf(document, StateOf(document).ExpandedInSearch);

        internal static void SelectBrowserItems(IList<int> indexes)
        {
            if (s_current == null) return;
            var state = StateOf(s_current);
            state.Selected.Clear();
            state.Selected.UnionWith(PathsOf(s_current, indexes));
            StatusChanged(s_current);
        }

        internal static void ExpandOrCollapse(Document document, IList<int> indexes, bool expand)
        {
            var expanded = StateOf(document).Expanded;
            foreach (var path in PathsOf(document, indexes))
            {
                if (expand) expanded.Add(path); else expanded.Remove(path);
            }
            StatusChanged(document);
        }

        internal static void ExpandInSearch(Document document, IList<int> indexes)
        {
            var state = StateOf(document);
            state.ExpandedInSearch.Clear();
            state.ExpandedInSearch.UnionWith(PathsOf(document, indexes));
            StatusChanged(document);
        }

        internal static void SetActiveTab(Document document, int tabType)
        {
            if (document == null || !Enum.IsDefined(typeof(ProjectBrowserTabType), tabType)) return;
            StateOf(document).TabInfo.ActiveTabType = (ProjectBrowserTabType)tabType;
            StatusChanged(document);
        }

        /// <summary>A view opens (becomes the active view); another node with children expands or collapses.</summary>
        internal static void OnDoubleClick(Document document, int index)
        {
            var item = GetAllBrowserItems(document).FirstOrDefault(i => i.Index == index);
            if (item?.Element is View view)
                new UIApplication(document.Application).ActivateView(view);
            else if (item != null && item.CanExpandByDoubleClick())
                ExpandOrCollapse(document, new[] { index }, !StateOf(document).Expanded.Contains(item.Path));
        }

        /// <summary>Starts the label edit of the selected element's node.</summary>
        internal static void Rename()
        {
            if (s_current == null) return;
            var state = StateOf(s_current);
            var item = GetAllBrowserItems(s_current).FirstOrDefault(i => i.Element != null && state.Selected.Contains(i.Path));
            if (item == null) return;
            state.EditedPath = item.Path;
            s_current.Application?.RaiseProjectBrowserDataChanged(false, false);
        }

        /// <summary>Ends the label edit: a non-empty label renames the node's element.</summary>
        internal static void EndLabelEdit(Document document, int index, string newLabel)
        {
            var item = GetAllBrowserItems(document).FirstOrDefault(i => i.Index == index);
            StateOf(document).EditedPath = null;
            if (item?.Element != null && !string.IsNullOrWhiteSpace(newLabel))
                item.Element.Name = newLabel;
            document.Application?.RaiseProjectBrowserDataChanged(false, false);
        }

        // The stand-in has no drag and drop and no context menu.
        internal static void BeginDragTreeItem() { }
        internal static void DropTreeItem(int index) { }
        internal static void CreateContextMenu(Document document, bool isInSearchMode) { }

        private static void StatusChanged(Document document) => document.Application?.RaiseProjectBrowserDataChanged(true, false);

        private static List<int> IndexesOf(Document document, HashSet<string> paths) =>
            GetAllBrowserItems(document).Where(i => paths.Contains(i.Path)).Select(i => i.Index).ToList();

        private static IEnumerable<string> PathsOf(Document document, IEnumerable<int> indexes)
        {
            var items = GetAllBrowserItems(document);
            return indexes.Where(i => i >= 0 && i < items.Count).Select(i => items[i].Path).ToList();
        }

        private static List<ProjectBrowserItemInfo> Build(Document document)
        {
            var items = new List<ProjectBrowserItemInfo>();
            ProjectBrowserItemInfo Add(ProjectBrowserItemInfo parent, string name, ProjectBrowserItemType type, Element element = null)
            {
                var item = new ProjectBrowserItemInfo(items.Count, parent?.Index ?? -1, name, type, parent == null ? name : parent.Path + "/" + name, element);
                if (parent != null) parent.HasChildren = true;
                items.Add(item);
                return item;
            }

            var elements = document.AllElements.ToList();
            var root = Add(null, document.Title, ProjectBrowserItemType.Root);

            var views = Add(root, "Views (all)", ProjectBrowserItemType.Folder);
            foreach (var view in elements.OfType<View>().OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase))
                Add(views, view.Name, ProjectBrowserItemType.View, view);

            var families = Add(root, "Families", ProjectBrowserItemType.Folder);
            var symbols = elements.OfType<FamilySymbol>().ToList();
            foreach (var byCategory in elements.OfType<Family>().GroupBy(f => f.FamilyCategory?.Name ?? string.Empty)
                         .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase))
            {
                var category = Add(families, byCategory.Key, ProjectBrowserItemType.Category);
                foreach (var family in byCategory.OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
                {
                    var familyItem = Add(category, family.Name, ProjectBrowserItemType.Family, family);
                    foreach (var symbol in symbols.Where(s => s.Family == family).OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase))
                        Add(familyItem, symbol.Name, ProjectBrowserItemType.FamilyType, symbol);
                }
            }
            return items;
        }
    }
}
