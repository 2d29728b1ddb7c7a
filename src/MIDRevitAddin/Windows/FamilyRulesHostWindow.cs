/*
 * Hosts the family-rules web page in a BrowserHostWindow and relays messages between that page and
 * the add-in. The form is built on the first Show and reused afterwards. Closing it raises Closed,
 * and Dispose detaches it and disposes it. Page messages are deserialized into WebMessage objects
 * and passed to MidApplication under the FAMILY_RULES_WINDOW register name. PostWebMessageAsJson
 * sends objects back to the page as camel-cased JSON.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Microsoft.Web.WebView2.Core;
using MID.RevitAddin.Common.IdlingEvent;
using MID.RevitAddin.Common.WebView;
using MIDRevitAddin.Properties;
using MIDRevitAddin.UI;
using MIDRevitAddin.WebView;
using MIDRevitAddinCore.Common.WebMessage;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MIDRevitAddin.Windows
{
    internal class FamilyRulesHostWindow : IHostWindow, IMidWebMessenger
    {
        private readonly MidApplicationUI addinUi;
        private readonly string webAppUrl;

        private BrowserHostWindow browserHostWindow;
        private readonly bool enableCDP;
        public bool IsDisposed { get; private set; }

        public event EventHandler Closed;

        public FamilyRulesHostWindow(MidApplicationUI addinUi, string webAppUrl, bool enableCDP)
        {
            this.addinUi = addinUi;
            this.webAppUrl = webAppUrl;
            this.enableCDP = enableCDP;
        }

        public void Show()
        {
            // The form and its handlers are created only while the field is null, so repeated Show
            // calls reuse one window instead of stacking copies.
            if (browserHostWindow == null)
            {
                browserHostWindow = new BrowserHostWindow
                (
                    addinUi.Application,
                    webAppUrl,
                    BrowserHostWindowType.FamilyRules,
                    enableCDP
                ){Text = Resources.FamilyRulesDialogTitleText};
                browserHostWindow.FormClosed += BrowserHostWindow_FormClosed;
                browserHostWindow.WebView2.WebMessageReceived += WebView2_WebMessageReceived;
            }

            // Update repaints pending regions, Show displays the form without blocking, and
            // Activate brings it to the front, so calling Show on an open window just refocuses
            // it.
            browserHostWindow.Update();
            browserHostWindow.Show();
            browserHostWindow.Activate();
        }

        /// <summary>
        /// Both delegate to the form and are null-safe: until Show has run, GetRequest returns null
        /// and MakeRequest does nothing.
        /// </summary>
        public IRequest GetRequest() { return browserHostWindow?.Request; }
        public void MakeRequest(RequestType requestType, Dictionary<string, object> requestData) { browserHostWindow?.MakeRequest(requestType, requestData); }

        public void Close()
        {
            if (browserHostWindow != null && !browserHostWindow.IsDisposed)
            {
                browserHostWindow.Close();
            }
        }

        public bool IsOpen()
        {
            // A window that was created but has since been disposed or hidden counts as not open.
            return browserHostWindow != null && !browserHostWindow.IsDisposed && browserHostWindow.Visible;
        }

        public void Reload()
        {
            if (browserHostWindow != null && !browserHostWindow.IsDisposed)
            {
                browserHostWindow.WebView2?.Reload();
            }
        }

        private void BrowserHostWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        private async void WebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            var webMessage = JsonConvert.DeserializeObject<WebMessage>(e.WebMessageAsJson);

            // The register name tells the shared handler which window the message came from.
            await MidApplication.Instance.HandleMidWebMessages(WebMessageRegister.FAMILY_RULES_WINDOW, webMessage);
        }

        public void Dispose()
        {
            if (browserHostWindow != null)
            {
                // Only FormClosed is detached here, so from this point the wrapper stops raising
                // Closed.
                browserHostWindow.FormClosed -= BrowserHostWindow_FormClosed;

                if (!browserHostWindow.IsDisposed)
                {
                    browserHostWindow.Dispose();
                }

                browserHostWindow = null;
            }

            // The flag is set even when no form was ever created; a second Dispose call finds the
            // field null and only sets it again.
            IsDisposed = true;
        }

        #region IMidWebMessenger
        public MessengerStatus Status { get; set; }

        public void PostWebMessageAsJson(dynamic message)
        {
            // This needs Show to have created the form and its CoreWebView2 to be initialized,
            // since nothing here is null-checked. Property names are camel-cased, so FamilyName
            // would be sent as familyName.
            browserHostWindow.WebView2.CoreWebView2.PostWebMessageAsJson(JsonConvert.SerializeObject(message, new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            }));
        }

        public string GetMessageRegisterName()
        {
            return WebMessageRegister.FAMILY_RULES_WINDOW;
        }
        #endregion
    }
}
