/*
 * Base WPF control that embeds a WebView2 browser in a Revit dockable pane and manages the pane's
 * registration and visibility. The constructor only records the GUID, name, URL, dock side and
 * debugging flag. Register hands this object to Revit, which later calls SetupDockablePane to get
 * it as the pane content. The browser is built on the first Loaded event, and derived panes
 * subscribe to WebView2Created to hook it. Show, Hide and IsShown need a successful Register
 * first; they look up Revit's DockablePane when first needed and cache it.
 */
using Autodesk.BIMContent.Revit.Core;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

using MID.AddIn.Common;
using MID.AddIn.Common.Logger;
using MID.RevitAddin.Common.DTO;
using MID.RevitAddin.Common.WebView;
using MIDRevitAddin.UI;
using MIDRevitAddin.WebView;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace MIDRevitAddinCore.Common.WebView
{
    public class DockPane: UserControl, IBrowserHostWindow, IDockablePaneProvider
    {
        #region Private fields
        /// <summary>
        /// This stays null until the control is first loaded. Members that use it go through
        /// null-conditional access and do nothing before then.
        /// </summary>
        EmbeddedWebBrowser? embeddedBrowser;
        private readonly BrowserHostWindowType windowType;

        #endregion
        public BrowserHostWindowType WindowType => this.windowType;
        public event EventHandler WebView2Created;

        /// <summary>
        /// Return Control based browser
        /// </summary>
        public Microsoft.Web.WebView2.WinForms.WebView2 WebView2 => this.embeddedBrowser?.BrowserControl;

        #region Dockable Panel Fields
        private readonly Guid dockPaneGuid;
        private readonly string dockPaneName;
        /// <summary>
        /// This is set only after RegisterDockablePane succeeds, and Show, Hide and IsShown refuse
        /// to work while it is false.
        /// </summary>
        private bool isPaneRegistered;
        private MidApplicationUI applicationUI;
        private readonly Autodesk.Revit.UI.DockPosition dockPosition;
        /// <summary>
        /// Holds the cached result of GetDockablePane, which is filled on the first Show, Hide or
        /// IsShown call.
        /// </summary>
        private Autodesk.Revit.UI.DockablePane dockablePane;
        private string _baseUrl;
        private bool _enableCDP;
        #endregion
        public DockPane(Guid panelGuid, string name, string baseUrl, BrowserHostWindowType type, Autodesk.Revit.UI.DockPosition position, bool enableCDP )
        {
            this.dockPaneGuid = panelGuid;
            this.dockPaneName = name;
            this.windowType = type;
            this.dockPosition = position;
            this._baseUrl = baseUrl;
            this._enableCDP = enableCDP;

            this.Loaded += DockPane_Loaded;
        }
        private async void DockPane_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once, so this check keeps a single browser and makes
            // WebView2Created fire only once.
            if (this.embeddedBrowser == null)
            {
                // Initialize embedded browser.
                this.embeddedBrowser = new EmbeddedWebBrowser(this._baseUrl, this, this._enableCDP);

                // Show embedded browser within the host window.
                WindowsFormsHost host = new WindowsFormsHost
                {
                    Child = this.embeddedBrowser.BrowserControl
                };
                this.Content = host;
                // The event is raised after the browser control is set as the host's child, so
                // subscribers see a non-null WebView2.
                WebView2Created?.Invoke(this, EventArgs.Empty);
            }
        }

        public void NavigateTo(string url)
        {
            embeddedBrowser?.NavigateTo(url);
        }

        public void SetBaseUrl(string newBaseUrl)
        {
            embeddedBrowser?.SetBaseUrl(newBaseUrl);
        }
        public void Reload()
        {
            // This does nothing before the first load, because the browser wrapper and its control
            // may both be null then.
            embeddedBrowser?.BrowserControl?.Reload();
        }
        /// <summary>
        /// This method and the two file-dialog methods below throw NotImplementedException. Callers
        /// of the shared host interface must not use them on a docked pane.
        /// </summary>
        public System.Drawing.Size ResizeWindow(int width, int height)
        {
            throw new NotImplementedException("Dockable panel is not resizable");
        }

        public Result<SaveToFileDto> SaveToFileDialog(string content, string fileName, string fileLocation, string filter, string title)
        {
            throw new NotImplementedException("SaveToFileDialog is not supported in dockable panes");
        }
        public Result<ReadFromFileDto> ReadFromFileDialog(string fileName, string fileLocation, string filter, string title)
        {
            throw new NotImplementedException("ReadFromFileDialog is not supported in dockable panes");
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this; // Use `this` because this class derives from UserControl
            // The pane stays hidden until Show is called. It starts on the dock side given to the
            // constructor, with a minimum size of 400 wide by 450 high.
            data.VisibleByDefault = false;
            data.InitialState = new DockablePaneState
            {
                DockPosition = this.dockPosition,
                MinimumHeight = 450,
                MinimumWidth = 400
            };
        }
        public void ThreadSafeClose()
        {
            var paneId = new DockablePaneId(this.dockPaneGuid);
            this.applicationUI.Application
                .GetDockablePane(paneId);
            // This hides only a pane that has already been looked up and cached. If Show, Hide or
            // IsShown has never run, nothing happens.
            this.dockablePane?.Hide();
        }

        #region Register Dockable Panel
        internal Result Register(MidApplicationUI application)
        {
            // Repeat calls return success without calling Revit again, so the same GUID is not
            // registered a second time.
            if (this.isPaneRegistered)
            {
                return Result.Succeeded;
            }

            try
            {
                // The application is stored before registering because Show, Hide and IsShown need
                // it later to look up the pane.
                this.applicationUI = application;

                var paneId = new DockablePaneId(this.dockPaneGuid);
                this.applicationUI.Application
                    .RegisterDockablePane(paneId, this.dockPaneName, this);

                this.isPaneRegistered = true;
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // On failure the flag stays false, so later Show and Hide calls only log an error
                // and return.
                TaskDialog.Show("Register DockPanel Error", "Failed to register dockpanel: " + ex.Message);
                return Result.Failed;
            }
        }
        public void Show()
        {
            if (!this.isPaneRegistered)
            {
                Logger.Error($"Error: Dockable pane is not registered or add-in UI is not initialized.");
                return;
            }

            try
            {
                // The lookup depends on Revit having created the pane from its registration, and
                // the result is cached for later calls.
                if (this.dockablePane == null)
                {
                    var paneId = new DockablePaneId(this.dockPaneGuid);
                    this.dockablePane = this.applicationUI.Application
                        .GetDockablePane(paneId);
                }

                if (this.dockablePane != null)
                {
                    Logger.Info($"Dockable pane found, showing...");
                    // Show is called only when the pane is hidden; an already visible pane is left
                    // as it is.
                    if (!this.dockablePane.IsShown())
                    {
                        this.dockablePane.Show();
                    }
                }
                else
                {
                    string message = $"Dockable pane not found for GUID: {this.dockPaneGuid}. Check if registration was successful.";
                    TaskDialog.Show("Error", message);
                }
            }
            catch (Exception ex)
            {
                string message = $"Failed to show {this.dockPaneName} dockable pane: " + ex.Message;
                TaskDialog.Show("Error", message);
            }
        }
        public void Hide()
        {
            if (!this.isPaneRegistered)
            {
                Logger.Error($"Error: Dockable pane is not registered or add-in UI is not initialized.");
                return;
            }

            try
            {
                if (this.dockablePane == null)
                {
                    var paneId = new DockablePaneId(this.dockPaneGuid);
                    this.dockablePane = this.applicationUI.Application
                        .GetDockablePane(paneId);
                }

                if (this.dockablePane != null)
                {
                    Logger.Info($"Dockable pane found, hiding...");
                    if (this.dockablePane.IsShown())
                    {
                        this.dockablePane.Hide();
                    }
                }
                else
                {
                    string message = $"Dockable pane not found for GUID: {this.dockPaneGuid}. Check if registration was successful.";
                    TaskDialog.Show("Error", message);
                }
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException ex)
            {
                // Revit's ArgumentException here means the pane was never created or is already
                // unregistered. It is logged as information rather than shown in a dialog.
                Logger.Info($"Dockable pane with GUID {this.dockPaneGuid} does not create or has already been unregistered: {ex.Message}"); 
            }
            catch (Exception ex)
            {
                string message = $"Failed to hide {this.dockPaneName} dockable pane: " + ex.Message;
                TaskDialog.Show("Error", message);
            }
        }
        public bool IsShown()
        {
            if (!this.isPaneRegistered)
            {
                Logger.Error($"Error: Dockable pane is not registered or add-in UI is not initialized.");
                return false;
            }

            if (this.dockablePane == null)
            {
                var paneId = new DockablePaneId(this.dockPaneGuid);
                this.dockablePane = this.applicationUI.Application
                    .GetDockablePane(paneId);
            }

            // This returns false when the pane cannot be found, as well as when it is hidden.
            return this.dockablePane?.IsShown() ?? false;
        }
        #endregion
    }
}
