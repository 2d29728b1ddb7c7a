using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using MID.AddIn.Common;
using MID.RevitAddin.Common.DTO;
using MID.RevitAddin.Common.IdlingEvent;
using MID.RevitAddin.Common.WebView;

namespace MIDRevitAddin.WebView
{
    /// <summary>
    /// The WinForms window hosting the Informed Design web app of one kind (<see cref="WindowType"/>), owned by Revit's
    /// main window. It holds the request the web app makes for Revit's idle time (place or edit a family).
    /// </summary>
    public class BrowserHostWindow : Form, IBrowserHostWindow
    {
        private readonly EmbeddedWebBrowser embeddedBrowser;
        private readonly IWin32Window revitWindow;

        public BrowserHostWindow(UIControlledApplication application, string url, BrowserHostWindowType windowType, bool enableCDP)
        {
            WindowType = windowType;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new System.Drawing.Size(1200, 800);
            MinimumSize = new System.Drawing.Size(400, 450);
            ShowInTaskbar = false;

            var handle = application?.MainWindowHandle ?? IntPtr.Zero;
            // Without a Revit main window handle the window is shown unowned.
            revitWindow = handle == IntPtr.Zero ? null : new WindowHandle(handle);

            embeddedBrowser = new EmbeddedWebBrowser(url, this, enableCDP);
            Controls.Add(embeddedBrowser.BrowserControl);
        }

        public BrowserHostWindowType WindowType { get; }

        public Microsoft.Web.WebView2.WinForms.WebView2 WebView2 => embeddedBrowser.BrowserControl;

        /// <summary>The request handed to Revit's Idling handler.</summary>
        public IRequest Request { get; } = new Request();

        public void MakeRequest(RequestType requestType, Dictionary<string, object> requestData)
        {
            Request.Make(requestType, requestData);
        }

        public new void Show()
        {
            // The owner is passed only when the window is not yet visible. An already visible
            // window gets a plain Show.
            if (revitWindow != null && !Visible)
            {
                base.Show(revitWindow);
            }
            else
            {
                base.Show();
            }
        }

        public new DialogResult ShowDialog()
        {
            // Blocks until the window closes; modal to Revit when its handle is known.
            return revitWindow != null ? base.ShowDialog(revitWindow) : base.ShowDialog();
        }

        public void ThreadSafeClose()
        {
            // Close from a worker thread is posted to the UI thread without waiting for it.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(Close));
            }
            else
            {
                Close();
            }
        }

        public void NavigateTo(string url)
        {
            embeddedBrowser.NavigateTo(url);
        }

        public System.Drawing.Size ResizeWindow(int width, int height)
        {
            // Resizing is marshalled synchronously so the caller gets the size actually applied.
            // MinimumSize clamps it, e.g. 300x300 becomes 400x450.
            if (InvokeRequired)
            {
                return (System.Drawing.Size)Invoke(new Func<System.Drawing.Size>(() => ResizeWindow(width, height)));
            }

            Size = new System.Drawing.Size(width, height);
            return Size;
        }

        public Result<SaveToFileDto> SaveToFileDialog(string content, string fileName, string fileLocation, string filter, string title)
        {
            using var dialog = new SaveFileDialog
            {
                FileName = fileName,
                InitialDirectory = fileLocation,
                Filter = filter,
                Title = title
            };
            // A cancelled dialog is a Cancel status, not an error; nothing is written.
            return dialog.ShowDialog(this) == DialogResult.OK
                ? RevitAddinCore.WriteFile(dialog.FileName, content)
                : new Result<SaveToFileDto>(new SaveToFileDto { Status = DialogStatus.Cancel });
        }

        public Result<ReadFromFileDto> ReadFromFileDialog(string fileName, string fileLocation, string filter, string title)
        {
            using var dialog = new OpenFileDialog
            {
                FileName = fileName,
                InitialDirectory = fileLocation,
                Filter = filter,
                Title = title,
                CheckFileExists = true
            };
            // CheckFileExists makes the dialog refuse names that do not exist, so OK always means
            // an existing file.
            return dialog.ShowDialog(this) == DialogResult.OK
                ? RevitAddinCore.ReadFile(dialog.FileName)
                : new Result<ReadFromFileDto>(new ReadFromFileDto { Status = DialogStatus.Cancel });
        }

        private sealed class WindowHandle : IWin32Window
        {
            public WindowHandle(IntPtr handle) { Handle = handle; }

            public IntPtr Handle { get; }
        }
    }
}
