// Stand-in for UserInterfaceUtility.Framework.ADP.DataAnalytics<T> (a component's ADP analytics) and the
// AdskDataAnalytics namespace: no analytics service here; each dataset collected is recorded with its component.
namespace UserInterfaceUtility.Framework.ADP
{
    public abstract class DataAnalytics<T> where T : DataAnalytics<T>, new()
    {
        private static readonly Lazy<T> s_instance = new Lazy<T>(() => new T());

        public static T Instance => s_instance.Value;

        protected abstract string ComponentName { get; }
        protected abstract string ComponentType { get; }

        /// <summary>The application the analytics is for (Revit's UIControlledApplication).</summary>
        public object Application { get; private set; }

        /// <summary>Every dataset collected, oldest first, with the component's name and type.</summary>
        public List<(string ComponentName, string ComponentType, IDictionary<string, string> Dataset)> Collected { get; } = new();

        public void SetApplication(object application) => Application = application;

        protected void collectData(IDictionary<string, string> dataset, long timestamp)
        {
            lock (Collected) Collected.Add((ComponentName, ComponentType, new Dictionary<string, string>(dataset)));
        }
    }
}

namespace AdskDataAnalytics
{
    /// <summary>The analytics library's namespace; the project only imports it.</summary>
    public static class AdskDataAnalyticsInfo
    {
        public const string Name = "AdskDataAnalytics";
    }
}
