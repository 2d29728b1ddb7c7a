/*
 * Hosts the browser-based edit dialog and keeps the Revit document and element ids being edited,
 * relaying messages between the web page and the add-in in both directions. Show builds one
 * BrowserHostWindow on first use, hooks its web-message and closed events, and turns the ribbon
 * edit button off; Dispose turns the button back on, unhooks the closed handler and drops the
 * window. Incoming page messages are deserialised and passed to the application's shared handler
 * tagged REPLACE_WINDOW, the same name GetMessageRegisterName reports. Outgoing objects are
 * serialised with camel-case property names. Requests are forwarded to, and read back from, the
 * inner browser window.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MIDRevitAddin.UI;
using MIDRevitAddinCore.Common.WebMessage;
using MID.RevitAddin.Common.IdlingEvent;
using MID.RevitAddin.Common.WebView;
using MIDRevitAddin.WebView;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MIDRevitAddin.Windows
{
    internal partial class EditInPlaceHostWindow : IHostWindow, IDisposable, IMidWebMessenger
    {
        #region Private Fields

        private readonly MidApplicationUI addinUi;
        private readonly string webAppUrl;
        /// <summary>
        /// Null until the first Show and set back to null by Dispose, so the null-conditional calls
        /// below return null or do nothing in between.
        /// </summary>
        private BrowserHostWindow browserHostWindow;
        /// <summary>
        /// Passed unchanged to the BrowserHostWindow that Show creates.
        /// </summary>
        private readonly bool enableCDP;

        #endregion

        #region Public Properties

        /// <summary>
        /// ResetEditDetails replaces the whole list, so a caller still holding the earlier list
        /// keeps the old ids.
        /// </summary>
        public List<ElementId> ElementIdsForEdit { get; private set; }
        public Document DocumentForEdit { get; private set; }

        #endregion

        #region Constructor

        public EditInPlaceHostWindow(MidApplicationUI addinUi, string webAppUrl, List<ElementId> elementIdsForEdit, Document documentForEdit, bool enableCDP)
        {
            this.addinUi = addinUi;
            this.webAppUrl = webAppUrl;
            ElementIdsForEdit = elementIdsForEdit;
            DocumentForEdit = documentForEdit;
            this.enableCDP = enableCDP;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// An existing window is reused, so its handlers are attached only once. When modeless,
        /// Show returns at once; otherwise ShowDialog blocks until the dialog closes.
        /// </summary>
        public void Show(bool isDialogModeless)
        {
            if (browserHostWindow == null)
            {
                browserHostWindow = new BrowserHostWindow(addinUi.Application, webAppUrl, BrowserHostWindowType.Edit, enableCDP)
                {
                    Text = Properties.Resources.InformedDesignEditDialogTitleText
                };
                browserHostWindow.WebView2.WebMessageReceived += WebView2_WebMessageReceived;
                browserHostWindow.FormClosed += BrowserHostWindow_FormClosed;
            }

            browserHostWindow.Update();

            if (isDialogModeless)
            {
                browserHostWindow.Show();
            }
            else
            {
                browserHostWindow.ShowDialog();
            }

            // After a modal dialog returns, the window may already have been disposed and cleared
            // through the Closed event, so the null-conditional call skips activation in that
            // case.
            browserHostWindow?.Activate();
            // This runs after either branch, so for a modal dialog the button is switched off only
            // after the dialog has closed.
            addinUi.SetInformedDesignEditButtonState(false);
        }

        public IRequest GetRequest()
        {
            return browserHostWindow?.Request;
        }

        public void MakeRequest(RequestType requestType, Dictionary<string, object> requestData)
        {
            browserHostWindow?.MakeRequest(requestType, requestData);
        }

        /// <summary>
        /// Retargets an already open window to another document or selection without rebuilding the
        /// browser.
        /// </summary>
        public void ResetEditDetails(Document documentForEdit, List<ElementId> elementIds)
        {
            ElementIdsForEdit = elementIds;
            DocumentForEdit = documentForEdit;
        }

        public void Close()
        {
            if (browserHostWindow != null && !browserHostWindow.IsDisposed)
            {
                browserHostWindow.Close();
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Re-raises the inner form's closing as this wrapper's Closed event, with this wrapper as
        /// the sender.
        /// </summary>
        private void BrowserHostWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each page message is parsed into a WebMessage and handed to the application's shared
        /// dispatcher, tagged with this window's register name.
        /// </summary>
        private async void WebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            var apiMessage = JsonConvert.DeserializeObject<WebMessage>(e.WebMessageAsJson);
            await MidApplication.Instance.HandleMidWebMessages("REPLACE_WINDOW", apiMessage);
        }

        #endregion

        public bool IsDisposed { get; private set; }

        public event EventHandler Closed;

        /// <summary>
        /// Turns the edit button back on before anything else, then detaches FormClosed and
        /// disposes the inner form only if it is not already disposed. A second call finds the
        /// field null and only repeats the button and flag updates.
        /// </summary>
        public void Dispose()
        {
            addinUi.SetInformedDesignEditButtonState(true);
            if (browserHostWindow != null)
            {
                browserHostWindow.FormClosed -= BrowserHostWindow_FormClosed;
                if (!browserHostWindow.IsDisposed)
                {
                    browserHostWindow.Dispose();
                }
                browserHostWindow = null;
            }
            IsDisposed = true;
        }

        public MessengerStatus Status { get; set; }

        /// <summary>
        /// Camel-case resolution turns a property named ElementId into elementId in the JSON. Show
        /// must have run and Dispose must not have run yet, because browserHostWindow is
        /// dereferenced without a null check.
        /// </summary>
        public void PostWebMessageAsJson(dynamic message)
        {
            browserHostWindow.WebView2.CoreWebView2.PostWebMessageAsJson(JsonConvert.SerializeObject(message, new JsonSerializerSettings()
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            }));
        }

        /// <summary>
        /// Returns the same tag that WebView2_WebMessageReceived attaches to incoming messages.
        /// </summary>
        public string GetMessageRegisterName()
        {
            return "REPLACE_WINDOW";
        }
    }
}
