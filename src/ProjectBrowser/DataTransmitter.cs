/*
 * Acts as the COM-visible object that the project browser's web page calls, and as an observer
 * that pushes Revit events to that page. HandleEvent receives positional parameters from
 * EventDispatcher and caches the latest item, tree-status and tab JSON strings. It then posts a
 * small EventData JSON message to the browser, and the page pulls the cached strings through the
 * getter methods. Calls from the page that touch Revit are queued onto the browser control's
 * dispatcher by HandleOnMainThread. SetBrowser must therefore be called first, or those actions
 * and all events are dropped.
 */
using Autodesk.UI.Windows.WebOnDesktop.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Runtime.InteropServices;
using System;
using Autodesk.UI.Windows;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Windows.Threading;
using AdskDataAnalytics;
using UserInterfaceUtility.Framework.ADP;

namespace ProjectBrowser
{
    /// <summary>
    /// This is class defined as js interface which can be accessed with js
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisibleAttribute(true)]
    public class DataTransmitter : IEventObserver
    {
        /// <summary>
        /// Unique per instance; EventDispatcher compares this value to avoid adding the same
        /// observer twice and to remove it.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        private WebBrowserControl m_browser = null;

        /// <summary>
        /// These caches hold the latest JSON strings from HandleEvent and stay empty until the
        /// first matching event arrives.
        /// </summary>
        private string m_BrowseritemDataCache = "";
        private string m_BrowserTreeStatusCache = "";
        private string m_TabInfoCache = "";

        public static int ID_PROJECTBROWSER_CONTEXT_MENU_POP = 56543; // context menu

        private static int ID_COPY = 57634;
        private static int ID_PASTE = 33529;
        private static int ID_DELETE = 33246;

        private static int ID_UNDO = 57643;
        private static int ID_REDO = 57644;

        private static int ID_RENAME = 33247;

        private const string projectBrowserComponentName = "Rvt.WebProjectBrowser";
        private const string projectBrowserComponentType = "waypoint";

        /// <summary>
        /// The message is queued on the dispatcher rather than posted directly. The command id
        /// travels as the message's wParam, with lParam zero.
        /// </summary>
        void PostMessageToMainWindow(int iCmd)
        {
            HandleOnMainThread(
              () =>
              {
                  Win32Api.PostMessage(Application.UIApp.getUIApplication().MainWindowHandle,
                  0x0111, new IntPtr(iCmd), IntPtr.Zero);
              }
              );
        }

        /// <summary>
        /// handle shortcut key, post message to Main window
        /// </summary>
        /// <param name="key">"C", "V", "Z", "Y", "DELETE", "ContextMenu", "F2"</param>
        /// <param name="ctrlPressed">is ctrl pressed</param>
        public void handleShortCut(string key, bool ctrlPressed)
        {
            // if the shortcut is modified, the frontend part also need to be modified, they are in NativeUtils.js
            switch (key.ToLower())
            {
                // Matching ignores case: ("V", true) becomes "v" and posts ID_PASTE, while ("V",
                // false) posts nothing. Context menu, Delete and F2 are posted whether or not Ctrl
                // is held, and unknown keys are ignored.
                case "contextmenu":
                    PostMessageToMainWindow(ID_PROJECTBROWSER_CONTEXT_MENU_POP);
                    break;
                case "c":
                    if (ctrlPressed)
                        PostMessageToMainWindow(ID_COPY);
                    break;
                case "v":
                    if (ctrlPressed)
                        PostMessageToMainWindow(ID_PASTE);
                    break;
                case "z":
                    if (ctrlPressed)
                        PostMessageToMainWindow(ID_UNDO);
                    break;
                case "y":
                    if (ctrlPressed)
                        PostMessageToMainWindow(ID_REDO);
                    break;
                case "delete":
                    PostMessageToMainWindow(ID_DELETE);
                    break;
                case "f2":
                    PostMessageToMainWindow(ID_RENAME);
                    break;
            }
        }

        public void SetBrowser(WebBrowserControl browser)
        {
            m_browser = browser;
        }
        
        public void HandleEvent(params object[] parameters)
        {
            // An event with no parameters carries no type and is ignored.
            if (parameters.GetLength(0) == 0)
            { 
                return;
            }

            // Events that arrive before SetBrowser are dropped entirely, so their data is not
            // cached either.
            if (m_browser == null)
            {
                return;
            }

            //IsViewChange;IsFocus;Theme
            EventData eventData = new EventData();
            eventData.EventType = parameters[0].ToString();

            // cache recent data
            switch (eventData.EventType)
            {
                // Parameter positions follow the order DocumentEventObserver dispatches: [type,
                // items JSON, tree status JSON, isViewDocChange, tab JSON].
                case "ProjectBrowserChanged":
                    m_BrowseritemDataCache = parameters[1].ToString();
                    m_BrowserTreeStatusCache = parameters[2].ToString();
                    m_TabInfoCache = parameters[4].ToString();
                    eventData.IsViewChange = Convert.ToBoolean(parameters[3]);                    
                    break;
                case "FocusChanged":
                    eventData.IsFocus = Convert.ToBoolean(parameters[1]);
                    break;
                case "ThemeChanged":
                    eventData.Theme = Convert.ToInt16(parameters[1]);
                    break;
                // StatusChanged carries [type, tree status JSON, tab JSON] and leaves the item
                // cache unchanged.
                case "StatusChanged":
                    m_BrowserTreeStatusCache = parameters[1].ToString();
                    m_TabInfoCache = parameters[2].ToString();
                    break;
            }

            // Types not listed above, such as DocSavedAs, fall through with only EventType set and
            // every other field at its default, e.g.
            // {"EventType":"DocSavedAs","IsViewChange":false,"IsFocus":false,"Theme":0}.
            string jsonString = JsonConvert.SerializeObject(eventData);
            m_browser.PostWebMessage(jsonString);
        }

        #region Js Api

        /// <summary>
        /// Provide item data for js to display
        /// </summary>
        /// <returns>browserdataJson</returns>
        public string getAllTreeItemData()
        {
            // Returns the string cached by the last ProjectBrowserChanged event, or an empty
            // string before any has arrived.
            return m_BrowseritemDataCache;
        }

        /// <summary>
        /// Provides the info for the browser tree current status.
        /// {Selections:[Int], ActiveItems:[Int], ExpandedItems:[Int], ExpandedInSearch:[Int], FirstVisibleIndex:Int, ShouldScroll:Bool}
        /// </summary>
        /// <returns>treeStatus</returns>
        public string getTreeStatusData()
        {
            return m_BrowserTreeStatusCache;
        }

        /// <summary>
        /// Provides the info for the browser tab.
        /// </summary>
        /// <returns>tabStatus</returns>
        public string getTabInfo()
        {
            return m_TabInfoCache;
        }

        // Tips: JsApi is invoke in a subthread, change to the main thread when revit API needed
        void HandleOnMainThread(Action action)
        {
            // BeginInvoke only queues the action and returns at once; if no browser is set, the
            // action is discarded without notice.
            m_browser?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        public void setJavaScriptCallback(Object o)
        { }

        /// <summary>
        /// Drop dragged item at index
        /// </summary>
        public void handleDropItem(int dropItemIndex)
        {
            HandleOnMainThread(() =>
            {
                ProjectBrowserDataProvider.DropTreeItem(dropItemIndex);
            });
        }

        /// <summary>
        /// Call before start drag
        /// </summary>
        public void handleBeginDragItem()
        {
            HandleOnMainThread(() =>
            {
                ProjectBrowserDataProvider.BeginDragTreeItem();
            });
        }

        /// <summary>
        /// Rejects null documents and ones Revit reports as no longer valid.
        /// </summary>
        public bool isValidDocument(Document document)
        {
            return document != null && document.IsValidObject;
        }

        public Document getDocument()
        {
            // Returns the document set by DocumentEventObserver on view activation, not the active
            // UI document.
            return Application.RvtDoc;
        }

        /// <summary>
        /// Call ProjectBrowserDataProvider.OnDoubleClick()
        /// </summary>
        public void onDoubleClick(int index)
        {
            // The document is captured on the calling thread, but its validity is checked inside
            // the queued action, when that action actually runs.
            Document document = getDocument();
            HandleOnMainThread(() =>
            {
                if (isValidDocument(document))
                {
                    ProjectBrowserDataProvider.OnDoubleClick(document, index);
                }
            });
        }

        /// <summary>
        /// Rename, trigger current item edit box
        /// </summary>
        public void rename()
        {
            DoubleClickOptions doubleClickOptions = DoubleClickOptions.GetDoubleClickOptions();

            // The rename edit box is triggered only when the double-click action for project
            // browser views is Rename; otherwise the call does nothing.
            if (DoubleClickAction.Rename == doubleClickOptions.GetAction(DoubleClickTarget.ProjectBrowserView))
            {
                HandleOnMainThread(() =>
                {
                    ProjectBrowserDataProvider.Rename();
                });
            }
        }

        /// <summary>
        /// Call ProjectBrowserDataProvider.EndLabelEdit()
        /// </summary>
        public void endLabelEdit(int index, string newLabel)
        {
            Document document = getDocument();
            HandleOnMainThread(() =>
            {
                // A null label from the page is ignored rather than applied.
                if (isValidDocument(document) && newLabel != null)
                {
                    ProjectBrowserDataProvider.EndLabelEdit(document, index, newLabel);
                }
            });
        }

        /// <summary>
        /// Call ProjectBrowserDataProvider.SelectBrowserItems()
        /// </summary>
        public void selectBrowserItems(string selectedItems)
        {
            // The payload is parsed on the calling thread before queuing, so "[3,7]" becomes the
            // list {3, 7}; malformed JSON throws here and nothing is queued.
            List<Int32> selectedIndexs = JsonConvert.DeserializeObject<List<Int32>>(selectedItems);
            HandleOnMainThread(() =>
            {
                ProjectBrowserDataProvider.SelectBrowserItems(selectedIndexs);
            });
        }

        /// <summary>
        /// Call ProjectBrowserDataProvider.ExpandInSearch()
        /// </summary>
        public void expandInSearch(string expandIndexs)
        {
            List<Int32> indexs = JsonConvert.DeserializeObject<List<Int32>>(expandIndexs);
            Document document = getDocument();
            HandleOnMainThread(() =>
            {
                if (isValidDocument(document))
                {
                    ProjectBrowserDataProvider.ExpandInSearch(document, indexs);
                }
            });
        }

        /// <summary>
        /// Call ProjectBrowserDataProvider.ExpandOrCollapse()
        /// </summary>
        public void expandOrCollapse(string expandIndexs, bool expand)
        {
            List<Int32> indexs = JsonConvert.DeserializeObject<List<Int32>>(expandIndexs);
            Document document = getDocument();
            HandleOnMainThread(() =>
            {
                if (isValidDocument(document))
                {
                    ProjectBrowserDataProvider.ExpandOrCollapse(document, indexs, expand);
                }
            });
        }

        /// <summary>
        /// Call context menu
        /// </summary>
        public void onContextMenu(bool isInSearchMode)
        {
            Document document = getDocument();
            HandleOnMainThread(() =>
            {
                if (isValidDocument(document))
                {
                    ProjectBrowserDataProvider.CreateContextMenu(document, isInSearchMode);
                }
            });
        }

        public void setFirstVisibleItemIndex(int index, int webTabType = 0)
        {
            Document document = getDocument();
            // True only for a non-null document that is not linked: a null document makes the left
            // side null, which is not equal to false.
            if (false == document?.IsLinked)
            {
                HandleOnMainThread(() =>
                {
                    ProjectBrowserTabType tabType = (ProjectBrowserTabType)webTabType;
                    // Casting any int to the enum succeeds, so IsDefined rejects values that match
                    // no ProjectBrowserTabType member before they reach the tab info.
                    if (Enum.IsDefined(typeof(ProjectBrowserTabType), tabType) && isValidDocument(document))
                    {
                        ProjectBrowserTabInfo tabInfo = ProjectBrowserTabInfo.GetProjectBrowserTabInfo(document);
                        tabInfo.SetFirstVisibleItemIndex(document, index, tabType);
                    }
                });
            }
        }

        public void collectSearchData(string searchString)
        {
            // Runs directly on the calling thread, unlike the Revit-facing calls that go through
            // HandleOnMainThread.
            ProjectBrowserAdpAnalytics.Instance.CollectSearchData(searchString);
        }

        public void setActiveTabType(int webTabType)
        {
            Document document = getDocument();
            HandleOnMainThread(() =>
            {
                // Passes the raw tab number and the captured document to SetActiveTab as they are.
                ProjectBrowserDataProvider.SetActiveTab(document, webTabType);
            });   
        }

        public int getCurrentTheme()
        {
            // Falls back to Light, returned as its integer value, when reading the theme throws a
            // Revit ApplicationException; other exceptions propagate to the caller.
            UITheme theme = UITheme.Light;
            try
            {
                theme = UIThemeManager.CurrentTheme;
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException e)
            {
                UIFrameworkServices.JournalService.outputComment("Failed to GetCurrentTheme: " + e.Message);
            }
            return (int)theme;
        }

        public string getLanguage()
        {
            // The language code is computed once, in Application.OnStartup, by LocaleHelper.
            return Application.Language; 
        }

        public bool isTabEnabled()
        {
            return ProjectBrowserDataProvider.IsTabEnable(); 
        }

        /// <summary>
        /// collect Adp data
        /// </summary>
        public void writeJournalComments(string key, string value)
        {
            // Forwards the key and value unchanged to the analytics collector on the calling
            // thread.
            ProjectBrowserAdpAnalytics.Instance.collectBrowserInformation(key, value);
        }
        #endregion JsApi end
    }
}
