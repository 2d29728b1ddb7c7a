/*
 * Resolves service URLs and a key from a CloudConfiguration.json file next to the executing
 * assembly. Each public getter calls GetCloudConfig, which reads and deserializes the whole file
 * again on every call. It then picks the staging or production section, and the getter returns one
 * field through null-conditional access. A missing file, section or field ends as null rather than
 * an exception, while unreadable or malformed JSON throws to the caller. Configurations, ConfigEnv
 * and Endpoints describe the file's shape through their JsonProperty names.
 */
using System.IO;
using System.Reflection;
using MID.RevitAddin.Common.WebView;
using Newtonsoft.Json;

namespace MID.RevitAddin.Common.Utils
{
    public static class WebAppConfiguration
    {
        /// <summary>
        /// Returns the staging section when isUsingStagingServer is true and the production section
        /// otherwise. It returns null when the file is absent or the JSON deserializes to null.
        /// </summary>
        private static ConfigEnv? GetCloudConfig(bool isUsingStagingServer)
        {
            ConfigEnv? cloudConfig = null;
            // The path follows the executing assembly's location, so the JSON has to sit in the
            // same folder as this library.
            var assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var configurationFilePath = Path.Combine(assemblyPath, "CloudConfiguration.json");
            if (File.Exists(configurationFilePath))
            {
                var json = File.ReadAllText(configurationFilePath);
                var configurations = JsonConvert.DeserializeObject<Configurations>(json);
                cloudConfig = isUsingStagingServer ? configurations?.Staging : configurations?.Production;
            }

            return cloudConfig;
        }

        /// <summary>
        /// Maps each window type to one Endpoints field. For example, (false, Details) returns
        /// production.endpoints.selected_item_details and (true, EditType) returns
        /// staging.endpoints.type_editor.
        /// </summary>
        public static string? GetWebAppUrl(bool isUsingStagingServer, BrowserHostWindowType browserHostWindowType)
        {
            switch (browserHostWindowType)
            {
                case BrowserHostWindowType.Insert:
                    return GetCloudConfig(isUsingStagingServer)?.Endpoints?.Insert;
                case BrowserHostWindowType.Edit:
                    return GetCloudConfig(isUsingStagingServer)?.Endpoints?.EditInPlace;
                case BrowserHostWindowType.VerifyFamily:
                    return GetCloudConfig(isUsingStagingServer)?.Endpoints?.VerifyFamily;
                case BrowserHostWindowType.GenerateOutput:
                    return GetCloudConfig(isUsingStagingServer)?.Endpoints?.GenerateOutput;
                case BrowserHostWindowType.ProductBrowser:
                    return GetCloudConfig(isUsingStagingServer)?.Endpoints?.ProductBrowser;
                case BrowserHostWindowType.Details:
                    return GetCloudConfig(isUsingStagingServer)?.Endpoints?.SelectedItemDetails;
                case BrowserHostWindowType.FamilyRules:
                    return GetCloudConfig(isUsingStagingServer)?.Endpoints?.FamilyRules;
                case BrowserHostWindowType.EditType:
                    return GetCloudConfig(isUsingStagingServer)?.Endpoints?.TypeEditor;
                case BrowserHostWindowType.ParameterStandards:
                    return GetCloudConfig(isUsingStagingServer)?.Endpoints?.SharedParameterStandards;
                // All nine named window types have a case, so only values outside the enum reach
                // this branch and get null.
                default:
                    return null;
            }
        }

        public static string? GetDCServicesUrl(bool isUsingStagingServer)
        {
            return GetCloudConfig(isUsingStagingServer)?.DCServices;
        }

        public static string? GetIndApiUrl(bool isUsingStagingServer)
        {
            return GetCloudConfig(isUsingStagingServer)?.IndApiUrl;
        }

        public static string? GetArtifactsUrl(bool isUsingStagingServer)
        {
            return GetCloudConfig(isUsingStagingServer)?.Artifacts;
        }

        public static string? GetLdMobileKey(bool isUsingStagingServer)
        {
            return GetCloudConfig(isUsingStagingServer)?.LdMobileKey;
        }
    }

    /// <summary>
    /// The top-level JSON object has a "staging" and a "production" section, each a ConfigEnv.
    /// Either one may be absent and then stays null.
    /// </summary>
    internal class Configurations
    {
        [JsonProperty("staging")]
        public ConfigEnv Staging { get; set; }

        [JsonProperty("production")]
        public ConfigEnv Production { get; set; }
    }

    /// <summary>
    /// Settings for one environment. Keys are snake_case except ldMobileKey, which is camelCase in
    /// the file.
    /// </summary>
    public class ConfigEnv
    {
        [JsonProperty("endpoints")]
        public Endpoints Endpoints { get; set; }

        [JsonProperty("dc_services")]
        public string DCServices { get; set; }

        [JsonProperty("ind_api")]
        public string IndApiUrl { get; set; }

        [JsonProperty("artifacts")]
        public string Artifacts { get; set; }

        [JsonProperty("ldMobileKey")]
        public string LdMobileKey { get; set; }
    }

    /// <summary>
    /// Holds the URL for each window kind. A JSON key spelled differently from these names is
    /// ignored without error and leaves its property null.
    /// </summary>
    public class Endpoints
    {
        [JsonProperty("insert")]
        public string Insert { get; set; }

        [JsonProperty("edit_inplace")]
        public string EditInPlace { get; set; }

        [JsonProperty("verify_family")]
        public string VerifyFamily { get; set; }

        [JsonProperty("generate_output")]
        public string GenerateOutput { get; set; }

        [JsonProperty("product_browser")]
        public string ProductBrowser { get; set; }

        [JsonProperty("selected_item_details")]
        public string SelectedItemDetails { get; set; }

        [JsonProperty("family_rules")]
        public string FamilyRules { get; set; }

        [JsonProperty("type_editor")]
        public string TypeEditor { get; set; }

        [JsonProperty("shared_parameter_standards")]
        public string SharedParameterStandards { get; set; }
    }
}
