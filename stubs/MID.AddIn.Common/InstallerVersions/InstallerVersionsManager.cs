// Stand-in for MID.AddIn.Common.InstallerVersions (MID.AddIn.Common library), which asks the installer-versions service
// for published add-in installers. Plain stand-in: the published versions are read from "installer-versions.json" beside
// this assembly ([{"addinType":"Revit","applicationVersion":"2026","version":"1.2.3","name":"file.exe"}]); none if absent.
using System.Reflection;
using Newtonsoft.Json;

namespace MID.AddIn.Common.InstallerVersions
{
    public class InstallerVersionDetail
    {
        public AddinType AddinType { get; set; }

        public string ApplicationVersion { get; set; }

        public string Version { get; set; }

        public string Name { get; set; }
    }

    public class InstallerVersionsManager
    {
        private static readonly Lazy<InstallerVersionsManager> instance = new Lazy<InstallerVersionsManager>(() => new InstallerVersionsManager());

        public static InstallerVersionsManager Instance => instance.Value;

        public InstallerVersionDetail GetLatestVersion(AddinType addinType, string applicationVersion)
        {
            var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".", "installer-versions.json");
            if (!File.Exists(path))
            {
                return null;
            }

            var versions = JsonConvert.DeserializeObject<List<InstallerVersionDetail>>(File.ReadAllText(path)) ?? new List<InstallerVersionDetail>();
            return versions
                .Where(v => v.AddinType == addinType && v.ApplicationVersion == applicationVersion)
                .OrderByDescending(v => System.Version.TryParse(v.Version, out var parsed) ? parsed : new System.Version(0, 0))
                .FirstOrDefault();
        }
    }
}
