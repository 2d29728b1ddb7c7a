using Autodesk.Revit.UI;

namespace MIDRevitAddin
{
    /// <summary>
    /// The three string arguments arrive in a fixed order: variant id, new RFA file path, then
    /// model state. Because they share a type, a swapped order still compiles.
    /// </summary>
    public delegate void RFAFilePathChangeDelegate(string variantId, string newRfaFilePath, string modelState);

    /// <summary>
    /// Extended interface for IExternalEventHandler that supports SetStatusBarText
    /// Classes implementing this interface must provide a SetStatusBarText method
    /// </summary>
    public interface IExternalEventHandlerExtended : IExternalEventHandler
    {
        /// <summary>
        /// Sets status bar text
        /// </summary>
        /// <param name="message">Status bar message text</param>
        void SetStatusBarText(string message);

    }
}
