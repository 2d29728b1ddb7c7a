using System;
using System.Runtime.InteropServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using MID.AddIn.Common.Logger;

namespace MIDRevitAddin.ExternalEventHandlers
{
    /// <summary>
    ///     Shows a message in Revit's status bar (the status bar control of Revit's main window); raised through
    ///     MidApplication.SetStatusBarTextExternalEvent after SetStatusBarText.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class InformedDesignStatusBarExternalEventHandler : IExternalEventHandlerExtended
    {
        private string m_message = string.Empty;

        public void SetStatusBarText(string message)
        {
            // Null becomes empty, so SetWindowText clears the bar instead of receiving null.
            m_message = message ?? string.Empty;
        }

        public void Execute(UIApplication app)
        {
            // Read once, so the log and the window show the same text even if SetStatusBarText
            // runs again meanwhile.
            var message = m_message;
            Logger.Info("Status bar: " + message);

            var mainWindow = app?.MainWindowHandle ?? IntPtr.Zero;
            // The user32 calls exist only on Windows, and a zero handle means there is no main
            // window to search.
            if (!OperatingSystem.IsWindows() || mainWindow == IntPtr.Zero)
            {
                return;
            }

            // FindWindowEx searches only direct children of the main window and returns the first
            // status bar control found.
            var statusBar = FindWindowEx(mainWindow, IntPtr.Zero, "msctls_statusbar32", null);
            // A missing bar or failed update is only logged; the handler never throws for it.
            if (statusBar == IntPtr.Zero || !SetWindowText(statusBar, message))
            {
                Logger.Warn("Could not set the Revit status bar text.");
            }
        }

        public string GetName()
        {
            return "InformedDesignStatusBarExternalEventHandler";
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowTitle);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetWindowText(IntPtr hWnd, string text);
    }
}
