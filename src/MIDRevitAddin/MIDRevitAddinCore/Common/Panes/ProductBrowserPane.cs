/*
 * Hosts the product browser web page in a left-docked Revit pane and relays messages in both
 * directions. The constructor registers the pane with Revit and subscribes to the base class's
 * browser-created event. Page messages are then deserialized into WebMessage and handed to the
 * application under the PRODUCT_BROWSER register name. Unlike the edit-type pane, showing it does
 * not reload the page.
 */
using Autodesk.BIMContent.Revit.Core;
using Autodesk.Revit.UI;
using Microsoft.Web.WebView2.Core;
using MIDRevitAddin;
using MIDRevitAddinCore.Common.Utils;
using MIDRevitAddinCore.Common.WebMessage;
using MIDRevitAddinCore.Common.WebView;
using MIDRevitAddin.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace MIDRevitAddinCore.Common.Panes
{
    internal class ProductBrowserPane : DockPane, IMidWebMessenger
    {
        public MessengerStatus Status { get; set; }

        public ProductBrowserPane(string webUrl, MidApplicationUI applicationUi, bool enableCDP) : base(DockPaneService.ProductBrowserPaneId, DockPaneService.ProductBrowserPaneName, webUrl, MID.RevitAddin.Common.WebView.BrowserHostWindowType.ProductBrowser, DockPosition.Left, enableCDP)
        {
            this.Register(applicationUi);
            this.WebView2Created += ProductBrowserPane_WebView2Created;
        }

        private void ProductBrowserPane_WebView2Created(object sender, EventArgs e)
        {
            // This is attached here because WebView2 is only available after the pane's first
            // Loaded event has built the browser.
            WebView2.WebMessageReceived += WebView2_WebMessageReceived;
        }

        private async void WebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            var webMessage = JsonConvert.DeserializeObject<MIDRevitAddinCore.Common.WebMessage.WebMessage>(e.WebMessageAsJson);
            await MidApplication.Instance.HandleMidWebMessages(this.GetMessageRegisterName(), webMessage);
        }

        public void PostWebMessageAsJson(object message)
        {
            // If the core is null, the browser has not finished initializing and the message is
            // discarded.
            var webView = WebView2.CoreWebView2;
            if (webView != null)
            {
                // Property names are written in camel case, so a property such as ElementIds
                // reaches the page as elementIds.
                webView.PostWebMessageAsJson(JsonConvert.SerializeObject(message, new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                }));
            }
        }

        public string GetMessageRegisterName()
        {
            return WebMessageRegister.PRODUCT_BROWSER;
        }
    }
}
