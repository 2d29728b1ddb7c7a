/*
 * Drives the Revit Project Browser from add-in code by reaching its internal event dispatcher and
 * data provider through reflection. When the service is constructed it takes the DataTransmitter
 * observer registered on the dispatcher. FindAndSelect turns a payload's category, family and type
 * names into a path and walks the tree item JSON to find each name under the node found before it.
 * It then rewrites the tree status to select, expand and scroll to the last node, and dispatches
 * dataChanged and focusChanged events. Other methods report whether the add-in browser is enabled
 * and whether the built-in browser pane is shown, and show it on request.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MID.AddIn.Common.Logger;
using MIDRevitAddin;
using MIDRevitAddinCore.Common.WebMessage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MIDRevitAddinCore.Common.Utils
{
    internal class ProjectBrowserService
    {
        /// <summary>
        /// Static readonly, so the reflection in the constructor runs once, when the type is first
        /// used through this field.
        /// </summary>
        internal static readonly ProjectBrowserService Instance = new ProjectBrowserService();

        /// <summary>
        /// Stays null if the constructor's reflection fails or no DataTransmitter observer is
        /// registered. FindAndSelect then throws, and the public overload's catch logs the error.
        /// </summary>
        private readonly ProjectBrowser.DataTransmitter dataTransmitter;
        /// <summary>
        /// Cached reflected lookup. It stays null while the lookup fails, so the lookup is retried
        /// on each call.
        /// </summary>
        private MethodInfo isAddinPBEnableMethod;
        private MethodInfo GetAllExpandedItemsIndexMethod;

        /// <summary>
        /// Constant for Families tab type in Project Browser
        /// </summary>
        private const int FAMILIES_TAB_TYPE = 9;

        public ProjectBrowserService()
        {
            try
            {
                // Reads the dispatcher's non-public eventObservers list by name, so a renamed
                // member or type makes this throw into the catch below.
                Type dispatcherType = Assembly.GetAssembly(typeof(ProjectBrowser.EventDispatcher)).GetType("ProjectBrowser.EventDispatcher");
                var dispatcher = dispatcherType.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null, null);
                var eventObservers = (System.Collections.Generic.List<ProjectBrowser.IEventObserver>)dispatcherType.GetField("eventObservers",
                        BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dispatcher);
                dataTransmitter = eventObservers.OfType<ProjectBrowser.DataTransmitter>().FirstOrDefault();
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the object is still created, with
                // dataTransmitter left null.
                Logger.Error($"Failed to initialize ProjectBrowserService: {ex.Message}");
            }
        }

        public void FindAndSelect(FindInProjectBrowserPayload payload, Document document)
        {
            try
            {
                // Order matters: each name must be a child of the one before it. Empty names are
                // skipped, so a category and a type with no family name searches for the type
                // directly under the category.
                var nodeNames = new List<string>();
                if (!string.IsNullOrEmpty(payload.Category))
                {
                    nodeNames.Add(payload.Category);
                }

                if (!string.IsNullOrEmpty(payload.FamilyName))
                {
                    nodeNames.Add(payload.FamilyName);
                }

                if (!string.IsNullOrEmpty(payload.FamilyTypeName))
                {
                    nodeNames.Add(payload.FamilyTypeName);
                }

                FindAndSelect(nodeNames, document);
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to find and select in Project Browser: {ex.Message}");
            }
        }

        private void FindAndSelect(List<string> nodeNames, Document document)
        {
            // Nothing is dispatched for an empty path.
            if (nodeNames == null || nodeNames.Count == 0)
            {
                return;
            }

            string treeItemsJson = dataTransmitter.getAllTreeItemData();
            string treeStatusJson = dataTransmitter.getTreeStatusData();
            List<dynamic> treeItems = JsonConvert.DeserializeObject<List<dynamic>>(treeItemsJson);

            List<int> foundIndexes = new List<int>();
            // -1 means no parent constraint, so the first name matches the first item with that
            // title anywhere in the tree.
            int parentIndex = -1;

            foreach (var nodeName in nodeNames)
            {
                // Items are dynamic JSON objects whose data holds the parent id, and the first
                // match wins among duplicate titles. Example: for ["Doors", "Single"], if Doors
                // has id 12, then Single must have data == 12.
                int nodeIndex = treeItems.FirstOrDefault(item => (item.title == nodeName) &&
                (parentIndex == -1 || item.data == parentIndex))?.id ?? -1;

                if (nodeIndex == -1)
                {
                    // If any name is not found, the method returns with no selection change and no
                    // event.
                    return;
                }

                foundIndexes.Add(nodeIndex);
                parentIndex = nodeIndex;
            }

            ProjectBrowser.TreeStatus treeStatus = JsonConvert.DeserializeObject<ProjectBrowser.TreeStatus>(treeStatusJson);
            // Only the deepest node found is selected and made active.
            treeStatus.selections = new List<int>() { foundIndexes.Last() };

            treeStatus.ActiveItems = new List<int>() { foundIndexes.Last() };
            treeStatus.ShouldScroll = true;

            // Starts from the provider's current expanded items, so those nodes stay expanded
            // after the dispatch.
            List<int> expandedItems = GetAllExpandedItemsIndex(document);
            treeStatus.ExpandedItems = expandedItems ?? new List<int>();

            // The Families node is found by title anywhere in the tree. The Contains checks keep
            // ExpandedItems free of duplicates.
            int familiesIndex = treeItems.FirstOrDefault(item => item.title == "Families")?.id ?? -1;
            if (familiesIndex != -1 && !treeStatus.ExpandedItems.Contains(familiesIndex))
            {
                treeStatus.ExpandedItems.Add(familiesIndex);
            }
            // Expands every ancestor on the path but not the target. For three names the first two
            // are expanded; for one name none are.
            foreach (int i in foundIndexes.Take(foundIndexes.Count - 1))
            {
                if (!treeStatus.ExpandedItems.Contains(i))
                {
                    treeStatus.ExpandedItems.Add(i);
                }
            }
            treeStatusJson = JsonConvert.SerializeObject(treeStatus);

            // Looked up on every call. When it is absent, the event below is sent without tab
            // information.
            MethodInfo getTabInfoMethod = dataTransmitter.GetType().GetMethod("getTabInfo",
                BindingFlags.Public | BindingFlags.Instance);

            if (getTabInfoMethod != null)
            {
                // Get the base tab info from the data transmitter
                string processInfoStr = (string)getTabInfoMethod.Invoke(dataTransmitter, null);

                // Parse and modify the tab info to set the correct tab type
                var processInfoObj = JsonConvert.DeserializeObject<dynamic>(processInfoStr);
                processInfoObj.activeTabType = FAMILIES_TAB_TYPE;
                processInfoStr = JsonConvert.SerializeObject(processInfoObj);

                // Send both data and tab information to the Project Browser
                ProjectBrowser.EventDispatcher.Instance.DispatchEvent(new object[]
                {
                    ProjectBrowser.EventConstants.dataChanged,
                    treeItemsJson, treeStatusJson,
                    false,
                    processInfoStr
                });
            }
            else
            {
                // Fallback to basic event dispatching without tab information
                ProjectBrowser.EventDispatcher.Instance.DispatchEvent(new object[]
                {
                    ProjectBrowser.EventConstants.dataChanged,
                    treeItemsJson, treeStatusJson,
                    false,
                });
            }

            // Refresh the focus to ensure the Project Browser window is activated
            ProjectBrowser.EventDispatcher.Instance.DispatchEvent(new object[]
            {
            ProjectBrowser.EventConstants.focusChanged,
            true
            });
        }

        /// <summary>
        /// Looks up the internal static IsAddinPBEnable method lazily and calls it with no
        /// arguments. The result is false when the type or method cannot be found.
        /// </summary>
        public bool IsProjectBrowserAddinEnabled()
        {
            if (isAddinPBEnableMethod == null)
            {
                Type type = Assembly.GetAssembly(typeof(UIApplication)).GetType("Autodesk.Revit.UI.ProjectBrowserDataProvider");
                if (type != null)
                {
                    MethodInfo method = type.GetMethod("IsAddinPBEnable", BindingFlags.NonPublic | BindingFlags.Static);
                    if (method != null)
                    {
                        isAddinPBEnableMethod = method;
                    }
                }
            }

            return isAddinPBEnableMethod != null && (bool)isAddinPBEnableMethod.Invoke(null, null);
        }

        /// <summary>
        /// Checks the built-in ViewBrowser dockable pane; if the pane lookup returns null, it logs
        /// an error and reports false.
        /// </summary>
        public bool IsProjectBrowserPaneVisible()
        {
            var id = DockablePanes.BuiltInDockablePanes.ViewBrowser;
            var projectBrowserPane = MidApplication.Instance.AddinUi.Application.GetDockablePane(id);
            if (projectBrowserPane != null)
            {
                return projectBrowserPane.IsShown();
            }

            Logger.Error("Project Browser Pane not found");
            return false;
        }

        public void ShowProjectBrowserPane()
        {
            var id = DockablePanes.BuiltInDockablePanes.ViewBrowser;
            var projectBrowserPane = MidApplication.Instance.AddinUi.Application.GetDockablePane(id);
            if (projectBrowserPane != null)
            {
                // Show is called only when the pane is hidden, so calling this on a visible pane
                // does nothing.
                if (!projectBrowserPane.IsShown())
                {
                    projectBrowserPane.Show();
                }
            }
            else
            {
                Logger.Error("Project Browser Pane not found");
            }
        }

        /// <summary>
        /// Uses the same lazy lookup pattern as IsProjectBrowserAddinEnabled, with the document as
        /// the only argument. It returns an empty list when the internal method is unavailable.
        /// </summary>
        private List<int> GetAllExpandedItemsIndex(Document document)
        {
            if (GetAllExpandedItemsIndexMethod == null)
            {
                Type type = Assembly.GetAssembly(typeof(UIApplication)).GetType("Autodesk.Revit.UI.ProjectBrowserDataProvider");
                if (type != null)
                {
                    MethodInfo method = type.GetMethod("GetAllExpandedItemsIndex", BindingFlags.NonPublic | BindingFlags.Static);
                    if (method != null)
                    {
                        GetAllExpandedItemsIndexMethod = method;
                    }
                }
            }

            if (GetAllExpandedItemsIndexMethod != null)
            {
                // The cast result may be null; the caller in FindAndSelect replaces a null list
                // with an empty one.
                return (List<int>)GetAllExpandedItemsIndexMethod.Invoke(null, new object[] { document });
            }

            return new List<int>();
        }
    }
}
