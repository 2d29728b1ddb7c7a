using Autodesk.Revit.UI;

namespace ElvoDor.Util
{
    /// <summary>
    /// Runs one IExternalEventWorker at a time on Revit's API thread. Worker is held from
    /// RaiseEvent until Execute ends, and InUse reflects that.
    /// </summary>
    internal class ExternalEventHandler : IExternalEventHandler
    {
        // The external event for making Revit API calls from a thread other than the one Revit API runs on.
        private readonly ExternalEvent m_event;

        /// <summary>
        /// The code to be executed as an external event request issued when calling 'Raise' of the ExternalEvent instance.
        /// </summary>
        public IExternalEventWorker Worker { get; set; }

        /// <summary>Check whether the external event handler is occupied with executing a task.</summary>
        public bool InUse => Worker != null;

        /// <param name="enableJournal">If the external event should be "journalable"</param>
        public ExternalEventHandler(bool enableJournal = false)
        {
            m_event = enableJournal
                ? ExternalEvent.CreateJournalable(this)
                : ExternalEvent.Create(this);
            Worker = null;
        }

        public void Destroy()
        {
            m_event?.Dispose();
        }

        /// <summary>
        /// Raise the external event.
        /// </summary>
        /// <param name="theWorker">The worker to execute</param>
        public bool RaiseEvent(IExternalEventWorker theWorker)
        {
            // A request made while another is pending or running is refused with false, not
            // queued.
            if (InUse)
            {
                return false;
            }

            if (theWorker == null)
            {
                return false; // doesn't allow to pass in null
            }

            Worker = theWorker;

            // Make an event request and check the result
            if (m_event.Raise() != ExternalEventRequest.Accepted)
            {
                // Cleared on a refused Raise, because no Execute will come to clear it and the
                // handler would otherwise stay InUse.
                Worker = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// The event handler execution method.
        /// </summary>
        /// <param name="app"></param>
        public void Execute(UIApplication app)
        {
            try
            {
                Worker?.Execute(app);
            }
            finally
            {
                // The finally block clears Worker even when the worker throws, so later requests
                // can still be accepted.
                Worker = null;
            }
        }

        /// <summary>
        /// Unique name of the external event handler.
        /// </summary>
        public string GetName() => "ElvoDor.ExternalEventHandler";
    }
}
