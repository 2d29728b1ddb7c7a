/*
 * Hooks the project browser add-in into Revit's startup and shutdown. OnStartup only records the
 * UI application and its language, then waits for ApplicationInitialized. AppInitializedHandler
 * builds the ProjectBrowserFrame, registers it as a dockable pane and subscribes to theme,
 * pane-visibility and document events. Theme changes reach the web page through EventDispatcher,
 * and OnShutdown removes the subscriptions made here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

using System.IO.Compression;

using AdskDataAnalytics;
using UserInterfaceUtility.Framework.ADP;


using Newtonsoft.Json;

using UserInterfaceUtility.Framework.Locale;

namespace ProjectBrowser
{
    /// <summary>
    /// Application entry for revit plugin
    /// </summary>
    public class Application : IExternalApplication
    {
        /// <summary>
        /// Read statically by DataTransmitter and DocumentEventObserver; it is null before
        /// OnStartup and after OnShutdown.
        /// </summary>
        static public UIControlledApplication UIApp { get; protected set; }
        static public String Language { get; protected set; }
        /// <summary>
        /// Set by DocumentEventObserver whenever a view is activated; DataTransmitter uses it as
        /// the document for calls from JavaScript.
        /// </summary>
        static public Document RvtDoc { get; set; }
        DocumentEventObserver docEventObserver;
        ProjectBrowserFrame browserFrame;//browser frame

        public Result OnShutdown(UIControlledApplication uiApplication)
        {
            // UnRegisterDocumentEventObserver does nothing when the observer was never created, as
            // happens when ApplicationInitialized never fired.
            UnRegisterDocumentEventObserver(uiApplication);
            uiApplication.ThemeChanged -= ThemeChanged;
            uiApplication.DockableFrameVisibilityChanged -= DockableFrameVisibleChanged;
            UIApp = null;
            return Result.Succeeded;
        }

        public Result OnStartup(UIControlledApplication uiApplication)
        {
            UIApp = uiApplication;
            Language = LocaleHelper.convertLanguage(UIApp.ControlledApplication.Language.ToString());
            uiApplication.ControlledApplication.ApplicationInitialized += AppInitializedHandler; 
            return Result.Succeeded;
        }

        private void RegisterDocumentEventObserver(UIControlledApplication application)
        {
            // The guard keeps a second call from subscribing the same handlers twice.
            if (docEventObserver == null)
            {
                docEventObserver = new DocumentEventObserver(EventDispatcher.Instance);
                docEventObserver.RegisterEventHandlers(application);
            }
        }

        private void UnRegisterDocumentEventObserver(UIControlledApplication application)
        {
            docEventObserver?.UnRegisterEventHandlers(application);
        }

        public void ThemeChanged(object sender, ThemeChangedEventArgs args)
        {
            // The theme stays Light if reading the current one throws; any exception in the block
            // is written to the journal instead of escaping the event.
            UITheme theme = UITheme.Light;
            try
            {
                theme = UIThemeManager.CurrentTheme;
                browserFrame.UpdateBrowserFrameBackground();
                EventDispatcher.Instance?.DispatchEvent(EventConstants.themeChanged, theme);
            }
            catch (Exception e)
            {
                UIFrameworkServices.JournalService.outputComment("Failed to GetCurrentTheme: " + e.Message);
            }
        }

        private void DockableFrameVisibleChanged(object sender, DockableFrameVisibilityChangedEventArgs e)
        {
            if (!ProjectBrowserDataProvider.IsAddinPBEnable())
            {
                return;
            }

            Guid shownFrameGUID = e.PaneId.Guid;
            // The frame refreshes only when the pane just made visible is the one registered under
            // the ViewBrowser GUID; hiding it or showing other panes does nothing.
            if (!e.DockableFrameShown || shownFrameGUID != DockablePanes.BuiltInDockablePanes.ViewBrowser.Guid)
            {
                return;
            }

            browserFrame.Refresh();
        }

        private void AppInitializedHandler(Object sender, Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs evtArgs)
        {
            // UIApp is cleared only by OnShutdown, so this skips setup once shutdown has run.
            if (UIApp == null)
            {
                return;
            }

            browserFrame = new ProjectBrowserFrame(UIApp);//browser frame
            UIApp.RegisterDockablePane(new DockablePaneId(DockablePanes.BuiltInDockablePanes.ViewBrowser.Guid), "Project Browser", browserFrame);
            // These handlers use browserFrame, so they are subscribed only after it is created
            // above.
            UIApp.ThemeChanged += ThemeChanged;
            UIApp.DockableFrameVisibilityChanged += DockableFrameVisibleChanged;
            RegisterDocumentEventObserver(UIApp);
            ProjectBrowserAdpAnalytics.Instance.SetApplication(UIApp);
        }

    }// end of class Application

}// end of ProjectBrowser namespace
