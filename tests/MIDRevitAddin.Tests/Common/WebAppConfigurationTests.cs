using MID.RevitAddin.Common.Utils;
using MID.RevitAddin.Common.WebView;
using Newtonsoft.Json.Linq;

namespace MIDRevitAddin.Tests.Common;

public class WebAppConfigurationTests
{
    /// <summary>
    /// Reads the CloudConfiguration.json copied beside the assembly under test, not a source copy.
    /// </summary>
    private static JObject ShippedConfiguration()
    {
        var folder = Path.GetDirectoryName(typeof(WebAppConfiguration).Assembly.Location)!;
        return JObject.Parse(File.ReadAllText(Path.Combine(folder, "CloudConfiguration.json")));
    }

    [Fact]
    public void GetWebAppUrl_AnswersEachWindowTypeFromItsEndpoint()
    {
        var keys = new Dictionary<BrowserHostWindowType, string>
        {
            [BrowserHostWindowType.Insert] = "insert",
            [BrowserHostWindowType.Edit] = "edit_inplace",
            [BrowserHostWindowType.VerifyFamily] = "verify_family",
            [BrowserHostWindowType.GenerateOutput] = "generate_output",
            [BrowserHostWindowType.ProductBrowser] = "product_browser",
            [BrowserHostWindowType.Details] = "selected_item_details",
            [BrowserHostWindowType.FamilyRules] = "family_rules",
            [BrowserHostWindowType.EditType] = "type_editor",
            [BrowserHostWindowType.ParameterStandards] = "shared_parameter_standards",
        };
        // Adding an enum member without a key here fails this count.
        Assert.Equal(Enum.GetValues<BrowserHostWindowType>().Length, keys.Count);
        var config = ShippedConfiguration();

        // Uniqueness is checked within each section only. Staging and production may share URLs.
        foreach (var (staging, section) in new[] { (true, "staging"), (false, "production") })
        {
            var urls = new HashSet<string>();
            foreach (var (type, key) in keys)
            {
                var url = WebAppConfiguration.GetWebAppUrl(staging, type);
                Assert.Equal((string)config[section]!["endpoints"]![key], url);
                Assert.StartsWith("http://127.0.0.1:", url);
                Assert.True(urls.Add(url), $"{type} shares its URL with another window type");
            }
        }

        Assert.NotEqual(WebAppConfiguration.GetDCServicesUrl(true), WebAppConfiguration.GetDCServicesUrl(false));
        // Both base URLs must end in a slash.
        Assert.EndsWith("/", WebAppConfiguration.GetDCServicesUrl(false));
        Assert.EndsWith("/", WebAppConfiguration.GetArtifactsUrl(false));
    }

    [Fact]
    public void GetWebAppUrl_UnmappedWindowType_IsNull()
    {
        // 99 is outside the enum; the lookup answers null instead of throwing.
        Assert.Null(WebAppConfiguration.GetWebAppUrl(false, (BrowserHostWindowType)99));
    }
}
