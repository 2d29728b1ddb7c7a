using Autodesk.Revit.UI;

namespace ElvoDor.Util
{
    /// <summary>
    /// A unit of work that an external event runs on Revit's API thread (see ExternalEventHandler).
    /// </summary>
    public interface IExternalEventWorker
    {
        /// <summary>
        /// Runs inside ExternalEventHandler.Execute; the handler frees up once this returns or
        /// throws.
        /// </summary>
        void Execute(UIApplication app);
    }
}
