// Stand-in for Revit's external events and idle time: Raise() queues, the host runs the queue in an idle turn.
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
    }

    public enum ExternalEventRequest { Accepted, Pending, Denied }

    public partial class ExternalEvent : IDisposable
    {
        private readonly IExternalEventHandler m_handler;
        private bool m_disposed;

        private ExternalEvent(IExternalEventHandler handler) { m_handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            if (m_disposed) return ExternalEventRequest.Denied;
            return StandInHost.Queue(m_handler) ? ExternalEventRequest.Accepted : ExternalEventRequest.Pending;
        }

        public void Dispose() => m_disposed = true;
    }

    /// <summary>
    /// The stand-in's side of Revit's idle time: the host (examples/RevitHost, tests) sets the session's
    /// UIApplication and calls <see cref="RunIdleTurn"/>, which runs the raised external events and then
    /// raises Idling, as Revit does when it is idle.
    /// </summary>
    public static class StandInHost
    {
        private static readonly object s_lock = new object();
        private static readonly List<IExternalEventHandler> s_queue = new List<IExternalEventHandler>();
        internal static readonly List<EventHandler<IdlingEventArgs>> IdlingHandlers = new List<EventHandler<IdlingEventArgs>>();

        public static UIApplication UIApplication { get; set; }

        internal static bool Queue(IExternalEventHandler handler)
        {
            lock (s_lock)
            {
                if (s_queue.Contains(handler)) return false;
                s_queue.Add(handler);
                return true;
            }
        }

        public static int QueuedCount { get { lock (s_lock) return s_queue.Count; } }

        /// <summary>Runs the queued external events, then raises Idling; returns how many events ran.</summary>
        public static int RunIdleTurn()
        {
            List<IExternalEventHandler> handlers;
            lock (s_lock)
            {
                handlers = s_queue.ToList();
                s_queue.Clear();
            }
            foreach (var handler in handlers)
                handler.Execute(UIApplication);
            foreach (var idling in IdlingHandlers.ToList())
                idling(UIApplication, new IdlingEventArgs());
            return handlers.Count;
        }

        /// <summary>Forgets the queue and the Idling subscribers (a new session).</summary>
        public static void Reset()
        {
            lock (s_lock) s_queue.Clear();
            IdlingHandlers.Clear();
        }
    }
}
