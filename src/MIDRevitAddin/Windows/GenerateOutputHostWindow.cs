/*
 * Hosts the browser-based output-generation window and relays messages between its page and the
 * add-in. Show creates a single BrowserHostWindow on first call, subscribes to its closed and
 * web-message events, then shows it modelessly and brings it to the front. Messages from the page
 * are deserialised into WebMessage objects and dispatched through the application's shared handler
 * under the GENERATE_OUTPUTS_WINDOW name. Messages to the page are serialised with camel-case
 * property names. Dispose unhooks the closed handler, disposes the inner form if it is still alive
 * and clears the reference, so a later Show would build a new window.
 */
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
    internal class GenerateOutputHostWindow : IHostWindow, IDisposable, IMidWebMessenger
    {
        #region Private Fields

        private readonly MidApplicationUI addinUi;
        private readonly string webAppUrl;
        /// <summary>
        /// Stays null until Show runs and returns to null after Dispose; GetRequest, MakeRequest
        /// and Close tolerate that, but PostWebMessageAsJson does not.
        /// </summary>
        private BrowserHostWindow browserHostWindow;
        /// <summary>
        /// Handed unchanged to the BrowserHostWindow constructor.
        /// </summary>
        private readonly bool enableCDP;

        #endregion

        #region Constructor

        public GenerateOutputHostWindow(MidApplicationUI addinUi, string webAppUrl, bool enableCDP)
        {
            this.addinUi = addinUi;
            this.webAppUrl = webAppUrl;
            this.enableCDP = enableCDP;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Repeated calls reuse the same window and only refresh, show and activate it. Activate
        /// can be called directly here because Show never blocks, so the field cannot have been
        /// cleared in between.
        /// </summary>
        public void Show()
        {
            if (browserHostWindow == null)
            {
                browserHostWindow = new BrowserHostWindow(addinUi.Application, webAppUrl, BrowserHostWindowType.GenerateOutput, enableCDP)
                {
                    Text = Properties.Resources.InformedDesignGenerateOutputDialogTitleText
                };
                browserHostWindow.FormClosed += BrowserHostWindow_FormClosed;
                browserHostWindow.WebView2.WebMessageReceived += WebView2_WebMessageReceived;
            }

            browserHostWindow.Update();
            browserHostWindow.Show();
            browserHostWindow.Activate();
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
        /// Closing a form that is already disposed would throw, so the IsDisposed check skips that
        /// case.
        /// </summary>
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
        /// Converts the inner form's FormClosed event into this object's Closed event.
        /// </summary>
        private void BrowserHostWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Page messages go through the same application-wide dispatcher as the other host windows,
        /// told apart only by the register name passed here.
        /// </summary>
        private async void WebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            var apiMessage = JsonConvert.DeserializeObject<WebMessage>(e.WebMessageAsJson);
            await MidApplication.Instance.HandleMidWebMessages("GENERATE_OUTPUTS_WINDOW", apiMessage);
        }

        #endregion

        public bool IsDisposed { get; private set; }

        public event EventHandler Closed;

        /// <summary>
        /// Removes only the FormClosed subscription before disposing the inner form. A second call
        /// finds the field null and only sets IsDisposed again.
        /// </summary>
        public void Dispose()
        {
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
        /// Camel-case resolution means a property such as OutputType reaches the page as
        /// outputType. Call this only while the inner window exists.
        /// </summary>
        public void PostWebMessageAsJson(dynamic message)
        {
            browserHostWindow.WebView2.CoreWebView2.PostWebMessageAsJson(JsonConvert.SerializeObject(message, new JsonSerializerSettings()
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            }));
        }

        /// <summary>
        /// Matches the tag used when forwarding incoming messages in WebView2_WebMessageReceived.
        /// </summary>
        public string GetMessageRegisterName()
        {
            return "GENERATE_OUTPUTS_WINDOW";
        }
    }
}
