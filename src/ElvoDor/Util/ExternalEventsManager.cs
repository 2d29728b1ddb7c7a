using System.Collections.Generic;

namespace ElvoDor.Util
{
    /// <summary>
    /// Keeps a fixed pool of three handlers, so at most three requests can be pending at once. Any
    /// further request fails rather than queueing.
    /// </summary>
    public class ExternalEventsManager
    {
        private static readonly object m_lock = new object();
        private static ExternalEventsManager m_instance = null;

        const int m_handlerPoolCount = 3;
        private int m_currentIndex = 0;
        private List<ExternalEventHandler> m_handlerPool = null;

        public static ExternalEventsManager Instance
        {
            get
            {
                if (m_instance == null)
                {
                    lock (m_lock)
                    {
                        if (m_instance == null)
                        {
                            m_instance = new ExternalEventsManager();
                        }
                    }
                }

                return m_instance;
            }
        }

        private ExternalEventsManager()
        {
            m_handlerPool = new List<ExternalEventHandler>(m_handlerPoolCount);
        }

        /// <summary>
        /// Create a pool of external event handlers.
        /// </summary>
        /// <param name="enableJournal">Indicates if we need to record the changes during the execution of the external event.</param>
        public void RegisterHandlers(bool enableJournal = false)
        {
            // Must run before Execute. With an empty pool, the indexing in FindUsableHandler
            // throws.
            for (int i = 0; i < m_handlerPoolCount; i++)
            {
                m_handlerPool.Add(new ExternalEventHandler(enableJournal));
            }
        }

        /// <summary>
        /// Destroy the pool of external event handlers.
        /// </summary>
        public void Destroy()
        {
            foreach (var handler in m_handlerPool)
            {
                handler.Destroy();
            }
            // The list is emptied after the handlers are destroyed, so a later RegisterHandlers
            // starts again from an empty pool.
            m_handlerPool.Clear();
        }

        /// <summary>
        /// Find an available external event handler from the pool and use it to run the worker (the code to execute).
        /// If we can't find any available external event handler to run the worker, the task will not be executed.
        /// </summary>
        /// <param name="theWorker">The worker to be executed.</param>
        public bool Execute(IExternalEventWorker theWorker)
        {
            if (theWorker == null) return false;

            ExternalEventHandler theExternalEventHandler = FindUsableHandler();
            if (theExternalEventHandler == null)
            {
                return false;
            }
            // Advances by one from the previous start, not to the handler that was picked. For
            // example, with index 0 and handler 1 busy, handler 2 is used, the index becomes 1,
            // and the next search starts at 2.
            m_currentIndex = (m_currentIndex + 1) % m_handlerPoolCount;
            return theExternalEventHandler.RaiseEvent(theWorker);
        }

        /// <summary>
        /// Searches all three slots once, starting just after m_currentIndex. With index 2 the
        /// order is 0, 1, 2. Returns null when every handler is in use.
        /// </summary>
        private ExternalEventHandler FindUsableHandler()
        {
            // Round robin distribution
            int i = 1;
            while (i <= m_handlerPoolCount)
            {
                int index = (m_currentIndex + i) % m_handlerPoolCount;
                if (!m_handlerPool[index].InUse)
                {
                    return m_handlerPool[index];
                }

                i++;
            }
            return null;
        }
    }
}
