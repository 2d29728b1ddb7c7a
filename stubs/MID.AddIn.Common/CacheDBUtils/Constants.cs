// Stand-in for MIDAddins.CacheDBUtils.Constants (MIDAddins.CacheDBUtils library): the add-in's local data folders.
namespace MIDAddins.CacheDBUtils
{
    public static class Constants
    {
        /// <summary>Root of the add-in's local data (downloads and caches); %LOCALAPPDATA%\Autodesk\MID unless set.</summary>
        public static string AppDataDir { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", "MID");

        public static string AppDownloadDir => Path.Combine(AppDataDir, "Downloads");

        public static string GetRevitCacheDir(string applicationVersion) => Path.Combine(AppDataDir, "Cache", "Revit", applicationVersion ?? "unknown");
    }
}
