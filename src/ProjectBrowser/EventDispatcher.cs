/*
 * Keeps one process-wide list of observers, reached through Instance, and forwards every
 * dispatched parameter array to each observer in the order they were added. Observers are
 * identified by Id, so adding one twice keeps a single entry and removal drops every entry with
 * that Id.
 */
using System.Collections.Generic;

namespace ProjectBrowser
{
    public sealed class EventDispatcher: IEventDispatcher
    {
        private readonly List<IEventObserver> eventObservers = new List<IEventObserver>();

        private EventDispatcher(){}

        public void AddObserver(IEventObserver observer)
        {
            bool contains = eventObservers.Exists(item => item.Id == observer.Id);
            if (!contains)
            {
                eventObservers.Add(observer);
            }
        }

        public void RemoveObserver(IEventObserver observer)
        {
            eventObservers.RemoveAll(item => item.Id == observer.Id);
        }

        public void DispatchEvent(params object[] parameters)
        {
            foreach (var observer in eventObservers)
            {
                if(observer!=null)
                    observer.HandleEvent(parameters);
            }
        }

        static readonly EventDispatcher _instance = new EventDispatcher();
        public static EventDispatcher Instance { get { return _instance; } }
    }
}
