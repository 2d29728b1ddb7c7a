// Stand-in for the cache database of MIDAddins.CacheDBUtils (MIDAddins.CacheDBUtils library): files downloaded into a
// per-Revit-version cache folder, and the entries' metadata kept in "cache.json" in that folder.
using Newtonsoft.Json;

namespace MIDAddins.CacheDBUtils
{
    public static class CacheFactory
    {
        public static CacheDB CreateRevitCacheDB(string applicationVersion)
        {
            return new CacheDB(Constants.GetRevitCacheDir(applicationVersion));
        }
    }

    public class CacheDB
    {
        private static readonly object sync = new object();
        private readonly string cacheDir;
        private readonly string dbPath;

        public CacheDB(string cacheDir)
        {
            this.cacheDir = cacheDir;
            dbPath = Path.Combine(cacheDir, "cache.json");
        }

        public IEnumerable<MetaDataEntry> Get(string key)
        {
            lock (sync)
            {
                return Load().Where(e => e.Key == key).ToList();
            }
        }

        /// <summary>Downloads the URL into the cache and records (or replaces) the entry of key, type and model state.</summary>
        public string AddFromUrl(string key, string signedUrl, string fileName, string type, string modelState,
            Dictionary<string, string> metaData = null)
        {
            var filePath = Path.Combine(cacheDir, SafeName(key), SafeName(modelState ?? string.Empty), SafeName(fileName));
            new WebFileUtils().DownloadFileFromSignedUrl(signedUrl, filePath).ConfigureAwait(false).GetAwaiter().GetResult();
            Save(new MetaDataEntry
            {
                Key = key,
                Type = type,
                Modelstate = modelState,
                FilePath = filePath,
                MetaData = metaData ?? new Dictionary<string, string>()
            }, replaceMetaData: true);
            return filePath;
        }

        /// <summary>Adds metadata to the entry of key and type (without model state), creating it when missing.</summary>
        public void AddMetaInfo(string key, string type, Dictionary<string, string> metaData)
        {
            Save(new MetaDataEntry { Key = key, Type = type, MetaData = metaData ?? new Dictionary<string, string>() },
                replaceMetaData: false);
        }

        /// <summary>Stores the entry as given under key and type, replacing the one with the same model state.</summary>
        public void AddMetaInfo(string key, string type, MetaDataEntry entry)
        {
            Save(new MetaDataEntry
            {
                Key = key,
                Type = type,
                Modelstate = entry.Modelstate,
                FilePath = entry.FilePath,
                MetaData = entry.MetaData ?? new Dictionary<string, string>()
            }, replaceMetaData: true);
        }

        private void Save(MetaDataEntry entry, bool replaceMetaData)
        {
            lock (sync)
            {
                var entries = Load();
                var existing = entries.FirstOrDefault(e => e.Key == entry.Key && e.Type == entry.Type && e.Modelstate == entry.Modelstate);
                if (existing == null)
                {
                    entries.Add(entry);
                }
                else if (replaceMetaData)
                {
                    entries[entries.IndexOf(existing)] = entry;
                }
                else
                {
                    foreach (var pair in entry.MetaData)
                    {
                        existing.MetaData[pair.Key] = pair.Value;
                    }
                }

                Directory.CreateDirectory(cacheDir);
                File.WriteAllText(dbPath, JsonConvert.SerializeObject(entries, Formatting.Indented));
            }
        }

        private List<MetaDataEntry> Load()
        {
            return File.Exists(dbPath)
                ? JsonConvert.DeserializeObject<List<MetaDataEntry>>(File.ReadAllText(dbPath)) ?? new List<MetaDataEntry>()
                : new List<MetaDataEntry>();
        }

        private static string SafeName(string name)
        {
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }

            return name;
        }
    }
}
