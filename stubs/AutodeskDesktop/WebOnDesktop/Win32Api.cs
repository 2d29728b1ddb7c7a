// Stand-in for Autodesk.UI.Windows.Win32Api (user32 PostMessage): there is no Win32 message loop here,
// so it records each posted message for the host.
namespace Autodesk.UI.Windows
{
    public static class Win32Api
    {
        /// <summary>Every (window, message, wParam, lParam) posted, oldest first.</summary>
        public static List<(IntPtr Window, int Message, IntPtr WParam, IntPtr LParam)> Posted { get; } = new();

        public static bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            lock (Posted) Posted.Add((hWnd, msg, wParam, lParam));
            return true;
        }
    }
}
