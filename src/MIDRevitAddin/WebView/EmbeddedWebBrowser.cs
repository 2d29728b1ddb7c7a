using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using MID.AddIn.Common.Logger;
using MID.RevitAddin.Common.WebView;
using Microsoft.Web.WebView2.Core;

namespace MIDRevitAddin.WebView
{
    /// <summary>
    /// The WebView2 control showing the Informed Design web app in a host window or dock pane: it navigates to the base
    /// URL, exposes the V2 JavaScript API (bound to the host) to the page, and opens DevTools only when enableCDP is set.
    /// </summary>
    public class EmbeddedWebBrowser
    {
        /// <summary>Name under which the page finds the API: window.chrome.webview.hostObjects.revitAddin.</summary>
        public const string HostObjectName = "revitAddin";

        private readonly bool enableCDP;
        private string baseUrl;

        public EmbeddedWebBrowser(string baseUrl, IBrowserHostWindow host, bool enableCDP)
        {
            this.baseUrl = baseUrl;
            this.enableCDP = enableCDP;
            RevitAddinCore = new RevitAddinCore(host);
            BrowserControl = new Microsoft.Web.WebView2.WinForms.WebView2 { Dock = DockStyle.Fill };
            BrowserControl.CoreWebView2InitializationCompleted += BrowserControl_CoreWebView2InitializationCompleted;
            // Initialization runs without being awaited; InitializeAsync catches its own
            // exceptions. Page setup waits for InitializationCompleted.
            _ = InitializeAsync();
        }

        public Microsoft.Web.WebView2.WinForms.WebView2 BrowserControl { get; }

        /// <summary>The add-in core the page's JavaScript API calls into.</summary>
        public RevitAddinCore RevitAddinCore { get; }

        public void NavigateTo(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                Logger.Warn("EmbeddedWebBrowser: no URL to navigate to");
                return;
            }

            // Before the core exists the URL is set as Source instead.
            if (BrowserControl.CoreWebView2 != null)
            {
                BrowserControl.CoreWebView2.Navigate(url);
            }
            else
            {
                BrowserControl.Source = new Uri(url);
            }
        }

        public void SetBaseUrl(string newBaseUrl)
        {
            baseUrl = newBaseUrl;
            NavigateTo(newBaseUrl);
        }

        private async Task InitializeAsync()
        {
            try
            {
                // One user data folder under LocalAppData serves every window of the add-in, so
                // they share cookies and storage.
                var userDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", "MID", "Revit", "WebView2");
                var environment = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
                await BrowserControl.EnsureCoreWebView2Async(environment);
            }
            catch (Exception ex)
            {
                Logger.Error("EmbeddedWebBrowser: WebView2 could not be initialized", ex);
            }
        }

        private void BrowserControl_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // On failure no API is exposed and nothing is navigated; the control stays blank.
            if (!e.IsSuccess)
            {
                Logger.Error("EmbeddedWebBrowser: WebView2 initialization failed", e.InitializationException);
                return;
            }

            var core = BrowserControl.CoreWebView2;
            // DevTools and the default context menu exist only when enableCDP is set.
            core.Settings.AreDevToolsEnabled = enableCDP;
            core.Settings.AreDefaultContextMenusEnabled = enableCDP;
            // The host object is added before the first navigation so the page finds it on its
            // first load.
            core.AddHostObjectToScript(HostObjectName, JavaScriptApiFactory.CreateJavaScriptApiV2(RevitAddinCore));
            NavigateTo(baseUrl);
        }
    }
}
