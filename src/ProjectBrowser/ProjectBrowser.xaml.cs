/*
 * Hosts the project browser's HTML page in a dockable Revit pane, using an embedded web browser
 * control that loads resource\index.html from the folder of the executing assembly. The
 * constructor adds a DataTransmitter as an observer of the shared EventDispatcher and exposes it
 * to the page's JavaScript. It also reports browser initialization outcomes to ADP analytics and
 * adds the control to the main panel. Refresh and the FrameLoaded handler share the isRefreshing
 * flag, so reload requests are ignored until the main frame finishes loading.
 * UpdateBrowserFrameBackground copies the theme's frame colour onto the control and is public, so
 * it can be called again later.
 */
using Autodesk.Revit.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UIFrameworkServices;
using Autodesk.UI.Windows.WebOnDesktop.Controls;
using System.Reflection;
using System.IO;
using Autodesk.UI.Windows.WebOnDesktop;
using UserInterfaceUtility.Framework.ADP;
using Color = Autodesk.Revit.DB.Color;

namespace ProjectBrowser
{
    public partial class ProjectBrowserFrame : Page, IDockablePaneProvider
    {
        /// <summary>
        /// Created at field initialization and added to m_mainPanel near the end of the
        /// constructor; DOM element events are off, and it stretches to fill the panel.
        /// </summary>
        WebBrowserControl browser = new WebBrowserControl
        {
            Name = "browser",
            Uid = "BrowserView",
            AllowDrop = true,
            EnableDomElementEvents = false,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };

        /// <summary>
        /// Set by Refresh and cleared by the main frame's FrameLoaded event, whether or not that
        /// load succeeded, so overlapping reload requests collapse into one.
        /// </summary>
        bool isRefreshing = false;

        public ProjectBrowserFrame(UIControlledApplication app)
        {
            InitializeComponent();

            // Create a DataTransmitter instance
            var dt = new DataTransmitter();
            // The browser itself is handed to this DataTransmitter only at the end of the
            // constructor, after the control is built and placed.
            EventDispatcher.Instance.AddObserver(dt);

            // Register the DataTransmitter instance as host object, so that JavaScript code could access it
            this.browser.RegisterHostObjects += (s, e) => e.RegisterHostObject("DataTransmitter", dt);

            // Points the control at the local index.html; Refresh later reloads by assigning the
            // same URL again.
            this.browser.Address = GetProjectBrowserUrl();

            // To observe browser initialization failures or successes.
            browser.IsBrowserInitializedChanged += (_, e) =>
            {
                // Only successful initialization is reported here; failures arrive through
                // BrowserInitializationFailed below.
                if (!e.IsBrowserInitialized)
                {
                    return;
                }

                // Analytics collection is queued on the control's dispatcher rather than run
                // directly inside the event handler.
                browser.Dispatcher.BeginInvoke(new Action(() => {
                    ProjectBrowserAdpAnalytics.Instance.collectBrowserInitializationResult(e);
                }));
            };
            browser.BrowserInitializationFailed += (_, e) =>
            {
                browser.Dispatcher.BeginInvoke(new Action(() => {
                    ProjectBrowserAdpAnalytics.Instance.collectBrowserInitializationResult(e);
                }));
            };


            this.browser.FrameLoaded += (s, e) =>
            {
                // Sub-frame loads are ignored, so only the main document clears the refresh flag.
                if (!e.IsMainFrame)
                {
                    return;
                }

                this.isRefreshing = false;

                if (!e.Success)
                {
                    // A failed load is only journaled, but the flag has already been cleared, so a
                    // later Refresh can reload again.
                    Application.UIApp.ControlledApplication.WriteJournalComment("ProjectBrowser FrameLoaded failed!", false);
                }
            };

            // With the Chromium implementation, size changes are forwarded explicitly through
            // UpdateWindowPos and marked handled.
            if (WebBrowserControl.Implementation == BrowserImplementation.ChromiumBrowser)
            {
                this.browser.SizeChanged += new SizeChangedEventHandler((s, e) =>
                {
                    this.browser.UpdateWindowPos();
                    e.Handled = true;
                });
            }

            // The theme background is applied before the control is added to the panel.
            UpdateBrowserFrameBackground();

            this.m_mainPanel.Children.Add(this.browser);

            // Pass the host browser to DataTransmitter instance.
            dt.SetBrowser(this.browser);

        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            // The pane starts hidden and docked on the right.
            data.VisibleByDefault = false;
            data.InitialState = new DockablePaneState
            {
                DockPosition = DockPosition.Right
            };
            // The minimum width of 270 applies only when ProjectBrowserDataProvider reports tabs
            // as enabled.
            if (ProjectBrowserDataProvider.IsTabEnable())
            {
                data.InitialState.MinimumWidth = 270;
            }
        }

        private static string GetProjectBrowserUrl()
        {
            var codebase = Assembly.GetExecutingAssembly().Location;
            // UriBuilder turns the assembly path into a URI path, and UnescapeDataString undoes
            // its escaping, for example turning %20 back into a space, before the directory is
            // taken.
            var curDir = Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(codebase).Path));
            return Path.Combine(curDir, @"resource\index.html");
        }

        /// <summary>
        /// Reload the HTML page. 
        /// </summary>
        public void Refresh()
        {
            // A second call while a reload is pending returns without touching Address.
            if (this.isRefreshing)
            {
                return;
            }
            this.isRefreshing = true;

            this.browser.Address = GetProjectBrowserUrl();
        }

        ///<summary>
        /// Update the background color of the Browser based on the current frame background color of the theme.
        ///</summary>
        public void UpdateBrowserFrameBackground()
        {
            try
            {
                Color color = UIThemeManager.GetCurrentFrameBackgroundColor();
                // Only the red, green and blue channels are copied, so the WPF brush is opaque.
                this.browser.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(color.Red, color.Green, color.Blue));
            }
            catch (Exception e)
            {
                // Failures while reading or applying the theme colour are journaled and swallowed,
                // leaving the background unchanged.
                JournalService.outputComment("Failed to Update Browser Frame Background: " + e.Message);
            }
        }
    }
}
