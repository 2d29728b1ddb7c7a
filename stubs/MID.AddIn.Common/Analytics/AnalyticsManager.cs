// Stand-in for MID.AddIn.Common.Analytics (MID.AddIn.Common library), which sends usage events to Segment/ADP.
// Plain stand-in: nothing is sent; the manager records what it was initialised with and every event built or flushed,
// with its properties, in Events.
namespace MID.AddIn.Common.Analytics
{
    public class AnalyticsConfiguration
    {
        /// <summary>The properties each event name is declared with.</summary>
        public Dictionary<string, string[]> EventSignatures { get; } = new Dictionary<string, string[]>();

        public AnalyticsConfiguration AddEventSignature(string eventName, params string[] propertyNames)
        {
            EventSignatures[eventName] = propertyNames ?? Array.Empty<string>();
            return this;
        }
    }

    public class AnalyticsEvent
    {
        public AnalyticsEvent(string name) { Name = name; }

        public string Name { get; }

        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }

    /// <summary>An event being built; it is recorded as soon as it is built, properties included as they are added.</summary>
    public class AnalyticsEventBuilder
    {
        private readonly AnalyticsEvent analyticsEvent;

        internal AnalyticsEventBuilder(AnalyticsEvent analyticsEvent) { this.analyticsEvent = analyticsEvent; }

        public AnalyticsEventBuilder WithProperty(string name, object value)
        {
            lock (analyticsEvent) analyticsEvent.Properties[name] = value;
            return this;
        }
    }

    /// <summary>Events assembled property by property and recorded when flushed.</summary>
    public class EventAggregator
    {
        private readonly AnalyticsManager manager;
        private readonly Dictionary<string, AnalyticsEvent> pending = new Dictionary<string, AnalyticsEvent>();

        internal EventAggregator(AnalyticsManager manager) { this.manager = manager; }

        public void StartNewEvent(string eventName)
        {
            lock (pending) pending[eventName] = new AnalyticsEvent(eventName);
        }

        public void AddProperty(string eventName, string name, object value)
        {
            lock (pending)
            {
                if (pending.TryGetValue(eventName, out var analyticsEvent))
                {
                    analyticsEvent.Properties[name] = value;
                }
            }
        }

        /// <summary>Records the pending event of that name; false when none was started.</summary>
        public bool TryFlush(string eventName)
        {
            AnalyticsEvent analyticsEvent;
            lock (pending)
            {
                if (!pending.Remove(eventName, out analyticsEvent))
                {
                    return false;
                }
            }

            manager.Record(analyticsEvent);
            return true;
        }
    }

    public class AnalyticsManager
    {
        private static readonly object sync = new object();
        private static AnalyticsManager instance;

        private AnalyticsManager(string userId, string segmentKey, string releaseId, string masterId, string buildId,
            bool enableAdp, AnalyticsConfiguration configuration)
        {
            UserId = userId;
            SegmentKey = segmentKey;
            ReleaseId = releaseId;
            MasterId = masterId;
            BuildId = buildId;
            EnableAdp = enableAdp;
            Configuration = configuration;
            EventAgregator = new EventAggregator(this);
        }

        public string UserId { get; }
        public string SegmentKey { get; }
        public string ReleaseId { get; }
        public string MasterId { get; }
        public string BuildId { get; }
        public bool EnableAdp { get; }
        public AnalyticsConfiguration Configuration { get; }

        /// <summary>The event aggregator (the library's spelling).</summary>
        public EventAggregator EventAgregator { get; }

        /// <summary>Every event built or flushed, oldest first.</summary>
        public List<AnalyticsEvent> Events { get; } = new List<AnalyticsEvent>();

        public static void Initialize(string userId, string segmentKey, string releaseId, string masterId, string buildId,
            bool enableAdp, AnalyticsConfiguration configuration)
        {
            lock (sync)
            {
                instance = new AnalyticsManager(userId, segmentKey, releaseId, masterId, buildId, enableAdp, configuration);
            }
        }

        /// <summary>The manager of the session; null before Initialize and after Shutdown.</summary>
        public static AnalyticsManager Instance()
        {
            lock (sync) return instance;
        }

        public static void Shutdown()
        {
            lock (sync) instance = null;
        }

        public AnalyticsEventBuilder BuildEvent(string eventName)
        {
            var analyticsEvent = new AnalyticsEvent(eventName);
            Record(analyticsEvent);
            return new AnalyticsEventBuilder(analyticsEvent);
        }

        internal void Record(AnalyticsEvent analyticsEvent)
        {
            lock (Events) Events.Add(analyticsEvent);
        }
    }
}
