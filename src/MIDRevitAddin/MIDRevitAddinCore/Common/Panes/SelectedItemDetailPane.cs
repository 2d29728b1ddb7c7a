/*
 * Hosts a web page in a Revit dock pane docked at the top and connects it to the add-in's shared
 * message handling. The constructor registers the pane with the application UI and waits for the
 * WebView2 control to be created before it listens for messages. Incoming JSON is turned into a
 * WebMessage and passed to the shared application handler along with this pane's register name.
 * Outgoing objects are serialized with camel-case property names and posted back to the page.
 */
using Autodesk.Revit.UI;
using MID.RevitAddin.Common.WebView;
using MIDRevitAddin;
using MIDRevitAddinCore.Common.Utils;
using MIDRevitAddinCore.Common.WebMessage;
using MIDRevitAddinCore.Common.WebView;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Windows;
using Formatting = Newtonsoft.Json.Formatting;

namespace MIDRevitAddinCore.Common.Panes
{
    internal class SelectedItemDetailPane : DockPane, IMidWebMessenger
    {
        public MessengerStatus Status { get; set; }
        public SelectedItemDetailPane(string baseUrl, MIDRevitAddin.UI.MidApplicationUI applicationUi, bool enableCDP) : base(DockPaneService.DetailPaneId, DockPaneService.DetailPaneName, baseUrl, MID.RevitAddin.Common.WebView.BrowserHostWindowType.Details, DockPosition.Top, enableCDP)
        {
            Register(applicationUi);

            // The message handler is attached from this event, so no page messages are received
            // until the base pane raises WebView2Created.
            this.WebView2Created += SelectedItemDetailPane_WebView2Created;
        }

        private void SelectedItemDetailPane_WebView2Created(object sender, EventArgs e)
        {
            WebView2.WebMessageReceived += WebView2_WebMessageReceived;
        }

        private async void WebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            var webMessage = JsonConvert.DeserializeObject<MIDRevitAddinCore.Common.WebMessage.WebMessage>(e.WebMessageAsJson);
            // The register name tells the shared handler which pane the message came from.
            await MidApplication.Instance.HandleMidWebMessages(GetMessageRegisterName(), webMessage);
        }

        public void PostWebMessageAsJson(object message)
        {
            var webView = WebView2.CoreWebView2;
            // If the browser core is not initialized yet, the message is dropped without error.
            if(webView != null)
            {
                // Camel-case resolution turns a property such as ReleaseId into releaseId in the
                // posted JSON.
                webView.PostWebMessageAsJson(JsonConvert.SerializeObject(message, new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                }));
            }
        }

        public string GetMessageRegisterName()
        {
            return WebMessageRegister.SELECTED_ITEM_DETAIL;
        }
    }
}
