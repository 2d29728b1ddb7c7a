using Autodesk.ADPDesktopSDK;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;

namespace MIDRevitAddin.Tests.Mcp;

/// <summary>The assistant drives the add-in's MCP server: JSON-RPC in through ServerRegistry, tools run in Revit's idle turn.</summary>
[Collection(nameof(McpSession))]
public class McpToolsTests(McpSession session)
{
    /// <summary>
    /// Selection tools answer with their element ids as strings.
    /// </summary>
    private static string[] Ids(JToken selectionAnswer) => selectionAnswer["ElementIds"]!.Values<string>().ToArray();

    /// <summary>
    /// Sorted, so sets of ids compare regardless of order.
    /// </summary>
    private static string[] Ids(IEnumerable<ElementId> ids) => ids.Select(id => id.ToString()).OrderBy(id => id).ToArray();

    [Fact]
    public void Server_RegistersWithTheAssistant_InitializesAndListsItsElevenTools()
    {
        // The last kAdd update is the registration that ConnectIndRevitMcpServer made in the
        // session's constructor.
        var registered = Assert.IsType<JsonValue>(ADPDesktopSDKAPI.McpServerUpdates.Last(u => u.Type == ADPDesktopSDKAPI.UpdateType.kAdd).Request["mcpServers"]);
        Assert.Equal("Informed Design Revit MCP Server", ((JsonValue)registered["informed-design"])["title"]);

        Assert.NotNull(session.Initialized["result"]!["capabilities"]!["tools"]);

        // Sorted by name, so the check does not rest on the server's listing order.
        var tools = session.Send("tools/list", new JObject())["result"]!["tools"]!.Select(t => (string)t["name"]).OrderBy(n => n);
        Assert.Equal(new[]
        {
            "getDetailsOfSelectedInstances_InformedDesign", "getLevels_InformedDesign", "getProducts_InformedDesign",
            "getPublisherGeoLocation_InformedDesign", "getPublishers_InformedDesign", "getReleases_InformedDesign",
            "getVariants_InformedDesign", "selectIndElements_InformedDesign", "selectIndInstancesInTheLevel_InformedDesign",
            "selectProducts_InformedDesign", "updateSelectedInstances_InformedDesign",
        }, tools);
    }

    [Fact]
    public void ContentTools_BrowsePublishersProductsReleasesAndVariants_FromTheContentService()
    {
        var publishers = session.CallTool("getPublishers_InformedDesign");
        Assert.Equal(new[] { "Acme Doors", "Brite Windows" }, publishers.Select(p => (string)p["Name"]));

        // pub-acme has exactly one product in Content.
        var product = Assert.Single(session.CallTool("getProducts_InformedDesign", new { publisherId = "pub-acme" }));
        Assert.Equal((McpSession.DoorProductId, "Entrance Door", "rel-door-2"), ((string)product["Id"], (string)product["Name"], (string)product["defaultRelease"]));
        var geo = Assert.Single(session.CallTool("getPublisherGeoLocation_InformedDesign", new { publisherId = "pub-acme" }));
        // The country comes from the product's Geo.Country tag.
        Assert.Equal("NO", (string)geo["Country"]);

        // releases and variants are under their product's access, which the tools learnt from the product listings
        Assert.Equal("Sliding Window", (string)Assert.Single(session.CallTool("getProducts_InformedDesign", new { publisherId = "pub-brite" }))["Name"]);
        var releases = session.CallTool("getReleases_InformedDesign", new { productId = McpSession.DoorProductId });
        // Both releases are listed, including rel-door-1, which is not the default.
        Assert.Equal(new[] { ("rel-door-1", 1), ("rel-door-2", 2) }, releases.Select(r => ((string)r["Id"], (int)r["ReleaseNumber"])));
        Assert.Equal("var-win-a", (string)Assert.Single(session.CallTool("getVariants_InformedDesign", new { releaseId = "rel-win-1" }))["Id"]);
        var variant = Assert.Single(session.CallTool("getVariants_InformedDesign", new { releaseId = "rel-door-1" }));
        // Inputs come as a JSON string and are parsed here; var-door-a has Width 900.
        Assert.Equal(("var-door-a", 900), ((string)variant["Id"], (int)JArray.Parse((string)variant["Inputs"])[0]["value"]));
    }

    [Fact]
    public void SelectionTools_SelectByProductAndByLevel_AndDescribeTheSelection()
    {
        var levels = session.CallTool("getLevels_InformedDesign");
        Assert.Equal(new[] { "L1", "L2" }, levels.Select(l => (string)l["Name"]));

        var all = session.CallTool("selectIndElements_InformedDesign");
        // PlainOnLevel1 has no MID parameters, so it is not selected.
        Assert.Equal(Ids(new[] { session.DoorOnLevel1, session.DoorOnLevel2, session.WindowOnLevel1 }), Ids(session.Selection));
        Assert.Equal(3, (int)all["SelectedCount"]);

        var doors = session.CallTool("selectProducts_InformedDesign", new { product = McpSession.DoorProductId });
        Assert.Equal(Ids(new[] { session.DoorOnLevel1, session.DoorOnLevel2 }), Ids(session.Selection));
        // The tool's ids come unordered and are sorted before comparing.
        Assert.Equal(Ids(session.Selection), Ids(doors).OrderBy(id => id));

        // "Level 1" as a user says it is the level named L1
        session.CallTool("selectIndInstancesInTheLevel_InformedDesign", new { level = "Level 1" });
        Assert.Equal(Ids(new[] { session.DoorOnLevel1, session.WindowOnLevel1 }), Ids(session.Selection));
        // "Window" is only part of the product name "Sliding Window" and still matches.
        session.CallTool("selectIndInstancesInTheLevel_InformedDesign", new { level = "L1", productName = "Window" });
        Assert.Equal(Ids(new[] { session.WindowOnLevel1 }), Ids(session.Selection));

        var details = Assert.Single(session.CallTool("getDetailsOfSelectedInstances_InformedDesign"));
        Assert.Equal(session.WindowOnLevel1.ToString(), (string)details["ElementId"]);
        Assert.Equal((McpSession.WindowProductId, "Sliding Window", "var-win-a", 1), ((string)details["ProductId"], (string)details["ProductName"], (string)details["VariantId"], (int)details["ReleaseNumber"]));
        // The inputs are read back from the Base64 parameter set by AddIndType.
        Assert.Equal(2, (int)details["Inputs"]![0]!["value"]);
    }

    [Fact]
    public void SelectionTools_PassOverAnInstanceWhoseProductIdAndNameHaveNoValue()
    {
        var document = session.UIDocument.Document;
        // An Informed Design instance with null product id and name. The filters must pass over it
        // without failing.
        var unnamed = McpSession.Place(document, McpSession.AddIndType(document, null, null, "var-x", 1, "[]"), session.Level1);
        try
        {
            session.CallTool("selectProducts_InformedDesign", new { product = McpSession.DoorProductId });
            Assert.Equal(Ids(new[] { session.DoorOnLevel1, session.DoorOnLevel2 }), Ids(session.Selection));
            session.CallTool("selectIndInstancesInTheLevel_InformedDesign", new { level = "L1", productName = "Window" });
            Assert.Equal(Ids(new[] { session.WindowOnLevel1 }), Ids(session.Selection));
        }
        finally
        {
            // Removed so tests sharing the session see only the original four instances.
            document.Delete(unnamed);
        }
    }

    [Fact]
    public void UpdateSelectedInstances_WritesTheInputsOfTheSelectedInstances()
    {
        // Tests share the session and its selection, so the selection is set directly here.
        session.Selection = new List<ElementId> { session.DoorOnLevel2, session.PlainOnLevel1 };

        // PlainOnLevel1 is skipped, so only the door is updated.
        var updated = Assert.Single(session.CallTool("updateSelectedInstances_InformedDesign", new { inputs = new[] { new { name = "Width", value = 1200 } } }));
        Assert.Equal(session.DoorOnLevel2.ToString(), (string)updated["ElementId"]);

        var details = Assert.Single(session.CallTool("getDetailsOfSelectedInstances_InformedDesign"));
        Assert.Equal("""[{"name":"Width","value":1200}]""", details["Inputs"]!.ToString(Newtonsoft.Json.Formatting.None));

        var unknown = session.CallTool("updateSelectedInstances_InformedDesign", new { inputs = new[] { new { name = "Colour", value = "red" } } });
        // An unknown input name answers with the error JSON rather than failing the call.
        Assert.True((bool)unknown["error"]);
        Assert.Contains("'Colour' is not an input", (string)unknown["message"]);
    }

    [Fact]
    public void Tools_ThatCannotDoTheirWork_AnswerWithTheErrorJson()
    {
        session.Selection = new List<ElementId> { session.PlainOnLevel1 };

        var nothingSelected = session.CallTool("getDetailsOfSelectedInstances_InformedDesign");
        // With only a plain instance selected, the tool reports that nothing is selected.
        Assert.True(JToken.DeepEquals(JObject.Parse("""{"error":true,"message":"Error: No selected elements!","data":[]}"""), nothingSelected));

        var noSuchLevel = session.CallTool("selectIndInstancesInTheLevel_InformedDesign", new { level = "Roof" });
        Assert.True((bool)noSuchLevel["error"]);
        Assert.Contains("Level 'Roof' not found", (string)noSuchLevel["message"]);
        // A failed level lookup leaves the selection as it was.
        Assert.Equal(Ids(new[] { session.PlainOnLevel1 }), Ids(session.Selection));
    }
}
