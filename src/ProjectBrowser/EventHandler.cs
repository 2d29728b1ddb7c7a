/*
 * Turns Revit application events into messages for the project browser page. DocumentEventObserver
 * subscribes to view activation, dockable-frame focus, save-as and project-browser-data events. It
 * asks ProjectBrowserDataProvider for item, tree-status and tab data, serializes each to JSON and
 * passes them, with an EventConstants type name, to the IEventDispatcher. Every handler first
 * checks that the add-in browser is enabled. The positional order of the dispatched parameters is
 * what DataTransmitter.HandleEvent reads back.
 */
using Autodesk.Revit.DB;
using AdskDataAnalytics;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB.Events;
using System.Collections.Generic;
using System;
using System.Windows.Controls;
using System.Linq;
using Newtonsoft.Json;
using UserInterfaceUtility.Framework.ADP;

namespace ProjectBrowser
{
    public static class EventConstants
    {
        /// <summary>
        /// These strings must equal the case labels in DataTransmitter.HandleEvent and the
        /// EventType the page receives.
        /// </summary>
        public static string themeChanged = "ThemeChanged";
        public static string dataChanged = "ProjectBrowserChanged";
        public static string focusChanged = "FocusChanged";
        public static string docSavedAs = "DocSavedAs";
        public static string statusChanged = "StatusChanged";
    }

    public sealed class DocumentEventObserver
    {
        /// <summary>
        /// Every dispatch uses ?., so a null dispatcher means nothing is sent.
        /// </summary>
        private readonly IEventDispatcher eventDispatcher;

        public DocumentEventObserver(IEventDispatcher eventDispatcher)
        {
            this.eventDispatcher = eventDispatcher;
            
        }

        /// <summary>
        /// Register event handlers to event dispather
        /// </summary>
        public void RegisterEventHandlers(UIControlledApplication uiApplication)
        {
            if (uiApplication != null)
            {
                uiApplication.ViewActivated += ViewActivated;
                uiApplication.DockableFrameFocusChanged += DockableFrameFocusChanged;
            }

            if (uiApplication.ControlledApplication != null)
            {
                uiApplication.ControlledApplication.DocumentSavedAs += DocumentSavedAs;
                uiApplication.ControlledApplication.ProjectBrowserDataChanged += ProjectBrowserDataChanged;
            }
        }

        /// <summary>
        /// UnRegister event handlers from event dispather
        /// </summary>
        public void UnRegisterEventHandlers(UIControlledApplication uiApplication)
        {
            if (uiApplication != null)
            {
                uiApplication.ViewActivated -= ViewActivated;
                uiApplication.DockableFrameFocusChanged -= DockableFrameFocusChanged;
            }

            if (uiApplication.ControlledApplication != null)
            {
                uiApplication.ControlledApplication.DocumentSavedAs -= DocumentSavedAs;
                uiApplication.ControlledApplication.ProjectBrowserDataChanged -= ProjectBrowserDataChanged;
            }
        }

        private string GetAllBrowserItemData(Document document)
        {
            IList<ProjectBrowserItemInfo> allItems = ProjectBrowserDataProvider.GetAllBrowserItems(document);

            List<TreeItemData> treeItemsData = new List<TreeItemData>();
            int lstCount = allItems.Count;

            // The loop starts at 1, so the item at index 0 is never sent; with 5 items, the JSON
            // array has 4 entries.
            for (int i = 1; i < lstCount; i++)
            {
                TreeItemData treeItemData = new TreeItemData();

                treeItemData.TreeItemTitle = allItems[i].GetName();
                treeItemData.TreeItemId = allItems[i].GetIndex();
                treeItemData.TreeItemType = allItems[i].GetItemType();
                treeItemData.ParentOrOtherData = allItems[i].GetParentIndex();
                treeItemData.StateImageIdx = allItems[i].GetStateImgIndex(document);
                treeItemData.TypeForImage = allItems[i].GetTypeForImage(document);

                treeItemData.CanExpandByDoubleClick = allItems[i].CanExpandByDoubleClick();
                treeItemData.isEdited = allItems[i].IsEdited(document);

                treeItemsData.Add(treeItemData);
            }

            return JsonConvert.SerializeObject(treeItemsData);
        }

        private string GetBrowserItemTreeStatus(Document document, bool shouldScroll)
        {
            TreeStatus treeStatus = new TreeStatus();

            var selectedIndices = ProjectBrowserDataProvider.GetAllSelectedItemsIndex(document);
            // Each index collection is copied into a new list before being stored on TreeStatus.
            treeStatus.selections = new List<int>(selectedIndices);

            var activeItemIndices = ProjectBrowserDataProvider.GetAllActiveItemsIndex(document);
            treeStatus.ActiveItems = new List<int>(activeItemIndices);

            var expandedItemIndices = ProjectBrowserDataProvider.GetAllExpandedItemsIndex(document);
            treeStatus.ExpandedItems = new List<int>(expandedItemIndices);

            var expandedItemIndicesInSearch = ProjectBrowserDataProvider.GetAllExpandedItemsIndexInSearch(document);
            treeStatus.ExpandedItemsInSearch = new List<int>(expandedItemIndicesInSearch);

            treeStatus.ShouldScroll = shouldScroll;

            ProjectBrowserTabInfo tabInfo = ProjectBrowserTabInfo.GetProjectBrowserTabInfo(document);
            ProjectBrowserTabType tabType = tabInfo.ActiveTabType;
            // The value is -1 when shouldScroll is false; otherwise it is the first visible index
            // stored for the active tab.
            treeStatus.FirstVisibleIndex = shouldScroll ? tabInfo.GetFirstVisibleItemIndex(document, tabType) : -1;

            return JsonConvert.SerializeObject(treeStatus);
        }

        private string GetTabInfo(Document doc)
        {
            // With tabs disabled, the tab payload is an empty string, which DataTransmitter caches
            // as is.
            if (!ProjectBrowserDataProvider.IsTabEnable())
            {
                return string.Empty;
            }

            TabInfo tabStatus = new TabInfo();

            ProjectBrowserTabInfo tabInfo = ProjectBrowserTabInfo.GetProjectBrowserTabInfo(doc);
            tabStatus.ActiveTabType = (int)tabInfo.ActiveTabType;

            var tabTypesVis = tabInfo.GetVisibleTabTypes(doc);
            // VisibleTabTypes and FirstVisIndexes are parallel lists built from the same sequence,
            // so position i in both refers to the same tab. For visible tabs [0, 2], the second
            // list holds the first visible index of tab 0, then of tab 2.
            tabStatus.VisibleTabTypes = tabTypesVis.Select(visType => (int)visType).ToList();
            tabStatus.FirstVisIndexes = tabTypesVis.Select(tabType => tabInfo.GetFirstVisibleItemIndex(doc, tabType)).ToList();

            return JsonConvert.SerializeObject(tabStatus);
        }

        private void getBrowserDataToDispatch(Document doc, bool shouldScroll, bool isViewDocChange)
        {
            if (!ProjectBrowserDataProvider.IsAddinPBEnable())
            {
                return;
            }

            // A view or document change forces a refresh even when the provider reports that none
            // is needed.
            if (!ProjectBrowserDataProvider.ShouldRefreshProjectBrowser() && !isViewDocChange)
            {
                return;
            }

            // Nothing is dispatched when UpdateBrowserData returns false. The arguments follow the
            // order DataTransmitter reads: items, tree status, view-change flag, tab info.
            if (ProjectBrowserDataProvider.UpdateBrowserData(doc))
            {
                eventDispatcher?.DispatchEvent(EventConstants.dataChanged, GetAllBrowserItemData(doc), GetBrowserItemTreeStatus(doc, shouldScroll), isViewDocChange, GetTabInfo(doc));
            }
        }

        private void ViewActivated(object sender, ViewActivatedEventArgs e)
        {
            if (!ProjectBrowserDataProvider.IsAddinPBEnable())
            {
                return;
            }

            View currentViewActived = e.CurrentActiveView;

            // With no current view, RvtDoc keeps its previous value and nothing is sent.
            if (currentViewActived == null)
            {
                return;
            }
            // update doc
            Application.RvtDoc = e.CurrentActiveView.Document;

            View previousViewActived = e.PreviousActiveView;
            Document previousDoc = previousViewActived == null ? null: e.PreviousActiveView.Document;

            // Equals returns false when there was no previous view, so the first activation
            // dispatches. Switching between two views of the same document only updates RvtDoc and
            // sends nothing. Both shouldScroll and isViewDocChange are true here.
            if (!e.CurrentActiveView.Document.Equals(previousDoc))
            {
                getBrowserDataToDispatch(e.CurrentActiveView.Document, true, true);
            }
        }

        private void DockableFrameFocusChanged(object sender, DockableFrameFocusChangedEventArgs e)
        {
            if (!ProjectBrowserDataProvider.IsAddinPBEnable())
            {
                return;
            }

            // Only the FocusGained flag is forwarded; no browser data is recomputed.
            eventDispatcher?.DispatchEvent(EventConstants.focusChanged, e.FocusGained);
        }

        public bool isValidDocument(Document document)
        {
            return document != null && document.IsValidObject;
        }

        public Document getDocument()
        {
            // Uses the active UI document, not Application.RvtDoc, and returns null when Revit has
            // no active UI document.
            UIDocument uidoc = Application.UIApp.getUIApplication().ActiveUIDocument;

            if (uidoc == null)
            {
                return null;
            }

            return uidoc.Document;
        }

        private void DocumentSavedAs(object sender, DocumentSavedAsEventArgs e)
        {
            if (!ProjectBrowserDataProvider.IsAddinPBEnable())
            {
                return;
            }

            // Sends only the type name; DataTransmitter posts it with every other EventData field
            // at its default.
            eventDispatcher?.DispatchEvent(EventConstants.docSavedAs);
        }

        private void ProjectBrowserDataChanged(object sender, ProjectBrowserDataChangedEventArgs e)
        {
            if (!ProjectBrowserDataProvider.IsAddinPBEnable())
            {
                return;
            }

            if (!ProjectBrowserDataProvider.ShouldRefreshProjectBrowser())
            {
                return;
            }

            Document document = getDocument();
            if (!isValidDocument(document))
            {
                return;
            }

            // Data that is not clean is updated first. UpdateBrowserData's result is not checked
            // here, unlike in getBrowserDataToDispatch, so the event is dispatched either way.
            if (!ProjectBrowserDataProvider.IsBrowserDataClean(document))
            {
                ProjectBrowserDataProvider.UpdateBrowserData(document);
            }

            // A status-only change sends [type, tree status, tab info] without the item list, so
            // the page keeps its cached items. Otherwise the full payload goes out with the
            // view-change flag set to false.
            if (!e.IsStatusChanged)
            {
                eventDispatcher?.DispatchEvent(EventConstants.dataChanged, GetAllBrowserItemData(document), GetBrowserItemTreeStatus(document, e.ShouldScroll), false, GetTabInfo(document));
            }
            else
            {
                eventDispatcher?.DispatchEvent(EventConstants.statusChanged, GetBrowserItemTreeStatus(document, e.ShouldScroll), GetTabInfo(document));
            }
        }
    }
}
