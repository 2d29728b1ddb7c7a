/*
 * Contract for a window that shows web content: closing, navigating, resizing that reports a Size,
 * and save and open dialogs whose results carry a DialogStatus.
 */
using System.Drawing;
using MID.AddIn.Common;
using MID.RevitAddin.Common.DTO;

namespace MID.RevitAddin.Common.WebView
{
    public interface IBrowserHostWindow
    {
        void ThreadSafeClose();

        void NavigateTo(string url);

        BrowserHostWindowType WindowType { get; }

        Size ResizeWindow(int width, int height);

        Result<SaveToFileDto> SaveToFileDialog(string content, string fileName, string fileLocation, string filter, string title);

        Result<ReadFromFileDto> ReadFromFileDialog(string fileName, string fileLocation, string filter, string title);
    }
}
