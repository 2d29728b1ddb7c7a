/*
 * Wraps a BrowserHostWindow that shows the verify-family page and handles no messages from the
 * page. The form is built on the first Show and reused. Its FormClosed is forwarded as Closed, and
 * Dispose detaches that handler and disposes the form.
 */
using MID.RevitAddin.Common.WebView;
using MIDRevitAddin.Properties;
using MIDRevitAddin.UI;
using MIDRevitAddin.WebView;
using MIDRevitAddinCore.Common.WebMessage;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Windows.Forms;

namespace MIDRevitAddin.Windows
{
    internal class VerifyFamilyHostWindow : IHostWindow
    {
        private readonly MidApplicationUI addinUi;
        private readonly string webAppUrl;

        private BrowserHostWindow browserHostWindow;
        private readonly bool enableCDP;
        public bool IsDisposed { get; private set; }

        public event EventHandler Closed;

        public VerifyFamilyHostWindow(MidApplicationUI addinUi, string webAppUrl, bool enableCDP)
        {
            this.addinUi = addinUi;
            this.webAppUrl = webAppUrl;
            this.enableCDP = enableCDP;
        }

        public void Show()
        {
            // Only the first call builds the form and sets its title from resources.
            if (browserHostWindow == null)
            {
                browserHostWindow = new BrowserHostWindow
                (
                    addinUi.Application,
                    webAppUrl,
                    BrowserHostWindowType.VerifyFamily,
                    enableCDP
                ){Text = Resources.InformedDesignVerifyFamilyDialogTitleText};
                browserHostWindow.FormClosed += BrowserHostWindow_FormClosed;
            }

            // Repaint, show without blocking, then bring to front; on a visible window this only
            // refocuses it.
            browserHostWindow.Update();
            browserHostWindow.Show();
            browserHostWindow.Activate();
        }

        public void Close()
        {
            if (browserHostWindow != null && !browserHostWindow.IsDisposed)
            {
                browserHostWindow.Close();
            }
        }

        /// <summary>
        /// This fires for any close, whether by the user or by Close above.
        /// </summary>
        private void BrowserHostWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (browserHostWindow != null)
            {
                // The handler is detached before disposal, so Closed is not raised through this
                // wrapper afterwards.
                browserHostWindow.FormClosed -= BrowserHostWindow_FormClosed;

                if (!browserHostWindow.IsDisposed)
                {
                    browserHostWindow.Dispose();
                }

                browserHostWindow = null;
            }

            // The flag is set even if Show never ran; repeat calls only set it again.
            IsDisposed = true;
        }
    }
}
