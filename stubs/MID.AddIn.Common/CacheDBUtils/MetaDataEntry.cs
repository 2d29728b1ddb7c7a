// Stand-in for MIDAddins.CacheDBUtils.MetaDataEntry (MIDAddins.CacheDBUtils library): one cached item of a key.
namespace MIDAddins.CacheDBUtils
{
    public class MetaDataEntry
    {
        public string Key { get; set; }

        public string Type { get; set; }

        public string Modelstate { get; set; }

        public string FilePath { get; set; }

        public Dictionary<string, string> MetaData { get; set; } = new Dictionary<string, string>();
    }
}
