using Autodesk.Revit.UI;

namespace MIDRevitAddinCore.Common.WebMessage
{
    /// <summary>
    /// Used to store highlevel detail about an external event and its handler. 
    /// Useful to isolate external events by application.
    /// </summary>
    internal class ExternalEventDetail
    {
        /// <summary>
        /// External event handler.
        /// </summary>
        public IExternalEventHandler Handler { get; set; }

        /// <summary>
        /// External event.
        /// </summary>
        public ExternalEvent Event { get; set; }


    }
}
