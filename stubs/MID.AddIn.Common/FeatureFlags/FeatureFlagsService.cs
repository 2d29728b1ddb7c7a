// Stand-in for MID.AddIn.Common.FeatureFlags (MID.AddIn.Common library), whose service asks LaunchDarkly for the flags of
// the signed-in user. Plain stand-in: every flag has its caller's default unless the local JSON file named by the
// environment variable MID_FEATURE_FLAGS_FILE ({"flagKey": value, ...}) sets it; when that file changes, the flags whose
// values changed are reported through OnFeatureFlagValueChanged.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MID.AddIn.Common.FeatureFlags
{
    public interface IFeatureFlagsService : IDisposable
    {
        event EventHandler<FeatureFlagEventArgs> OnFeatureFlagValueChanged;

        void Init(string ldMobileKey, string analyticsId);

        T GetFeatureFlagValue<T>(string key, T defaultValue);
    }

    public class FeatureFlagData
    {
        public FeatureFlagData(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public object Value { get; }
    }

    public class FeatureFlagEventArgs : EventArgs
    {
        public FeatureFlagEventArgs(FeatureFlagData featureFlagData)
        {
            FeatureFlagData = featureFlagData;
        }

        public FeatureFlagData FeatureFlagData { get; }
    }

    public class FeatureFlagsService : IFeatureFlagsService
    {
        /// <summary>The environment variable naming the local flags file.</summary>
        public const string FlagsFileVariable = "MID_FEATURE_FLAGS_FILE";

        private static readonly object sync = new object();
        private static FeatureFlagsService instance;

        private readonly object flagsSync = new object();
        private JObject flags = new JObject();
        private FileSystemWatcher watcher;
        private bool disposed;

        public event EventHandler<FeatureFlagEventArgs> OnFeatureFlagValueChanged;

        /// <summary>The key and user (analytics id) given to Init.</summary>
        public string MobileKey { get; private set; }

        public string AnalyticsId { get; private set; }

        /// <summary>The service of the session; a new one once the previous one was disposed.</summary>
        public static IFeatureFlagsService GetInstance()
        {
            lock (sync)
            {
                if (instance == null || instance.disposed)
                {
                    instance = new FeatureFlagsService();
                }

                return instance;
            }
        }

        public void Init(string ldMobileKey, string analyticsId)
        {
            MobileKey = ldMobileKey;
            AnalyticsId = analyticsId;
            var path = Environment.GetEnvironmentVariable(FlagsFileVariable);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            path = Path.GetFullPath(path);
            lock (flagsSync)
            {
                flags = Read(path);
            }

            var folder = Path.GetDirectoryName(path);
            if (watcher == null && Directory.Exists(folder))
            {
                watcher = new FileSystemWatcher(folder, Path.GetFileName(path));
                watcher.Changed += (s, e) => Reload(path);
                watcher.Created += (s, e) => Reload(path);
                watcher.EnableRaisingEvents = true;
            }
        }

        public T GetFeatureFlagValue<T>(string key, T defaultValue)
        {
            JToken token;
            lock (flagsSync)
            {
                token = flags[key];
            }

            if (token == null || token.Type == JTokenType.Null)
            {
                return defaultValue;
            }

            // Asked for object, a flag keeps the type of its default (a bool flag stays bool).
            var type = typeof(T) == typeof(object) && defaultValue != null ? defaultValue.GetType() : typeof(T);
            return (T)token.ToObject(type);
        }

        public void Dispose()
        {
            disposed = true;
            watcher?.Dispose();
            watcher = null;
        }

        private void Reload(string path)
        {
            JObject newFlags;
            try
            {
                newFlags = Read(path);
            }
            catch (Exception e) when (e is IOException || e is JsonReaderException)
            {
                return; // still being written; the next change event reads it
            }

            List<JProperty> changed;
            lock (flagsSync)
            {
                var old = flags;
                changed = newFlags.Properties().Where(p => !JToken.DeepEquals(old[p.Name], p.Value)).ToList();
                flags = newFlags;
            }

            foreach (var property in changed)
            {
                var value = property.Value is JValue jValue ? jValue.Value : property.Value;
                OnFeatureFlagValueChanged?.Invoke(this, new FeatureFlagEventArgs(new FeatureFlagData(property.Name, value)));
            }
        }

        private static JObject Read(string path)
        {
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }
    }
}
