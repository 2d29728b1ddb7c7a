using Autodesk.ADPDesktopSDK;
using Autodesk.Assistant.ServerRegistry;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.SSONET;
using Autodesk.Revit.UI;
using ElvoDor;
using InformedDesignApi;
using MID.RevitAddin.Common.Utils;
using Newtonsoft.Json.Linq;

namespace MIDRevitAddin.Tests.Mcp;

/// <summary>
/// Not run in parallel: the session replaces StandInHost.UIApplication and rewrites the shipped
/// CloudConfiguration.json, and both are shared.
/// </summary>
[CollectionDefinition(nameof(McpSession), DisableParallelization = true)]
public class McpSessionCollection : ICollectionFixture<McpSession>
{
}

/// <summary>
/// Revit's and the assistant's part: a signed-in session on a document with Informed Design instances on two levels,
/// the content service (stub server) named by CloudConfiguration.json's dc_services, the add-in's MCP server started
/// with ConnectIndRevitMcpServer(), and idle turns running in the background while tools wait for them.
/// </summary>
public sealed class McpSession : IDisposable
{
    public const string DoorProductId = "6f1c2f52-8a1e-4d4e-9a54-0b7d4a1c9e01";
    public const string WindowProductId = "0c3b7d1e-55aa-4e2f-8f0e-7a9d2b6c4f02";

    /// <summary>
    /// The ids here must match DoorProductId, WindowProductId and the variant ids given to
    /// AddIndType below.
    /// </summary>
    private const string Content = """
    {
      "publishers": [ { "id": "pub-acme", "name": "Acme Doors" }, { "id": "pub-brite", "name": "Brite Windows" } ],
      "products": [
        { "id": "6f1c2f52-8a1e-4d4e-9a54-0b7d4a1c9e01", "name": "Entrance Door", "accessId": "pub-acme", "defaultRelease": "rel-door-2",
          "tags": [ "Geo.Country" ], "Geo.Country": "NO" },
        { "id": "0c3b7d1e-55aa-4e2f-8f0e-7a9d2b6c4f02", "name": "Sliding Window", "accessId": "pub-brite", "defaultRelease": "rel-win-1" }
      ],
      "releases": [
        { "id": "rel-door-1", "productId": "6f1c2f52-8a1e-4d4e-9a54-0b7d4a1c9e01", "releaseNumber": 1 },
        { "id": "rel-door-2", "productId": "6f1c2f52-8a1e-4d4e-9a54-0b7d4a1c9e01", "releaseNumber": 2 },
        { "id": "rel-win-1", "productId": "0c3b7d1e-55aa-4e2f-8f0e-7a9d2b6c4f02", "releaseNumber": 1 }
      ],
      "variants": [
        { "id": "var-door-a", "productId": "6f1c2f52-8a1e-4d4e-9a54-0b7d4a1c9e01", "releaseId": "rel-door-1", "inputs": [ { "name": "Width", "value": 900 } ] },
        { "id": "var-door-b", "productId": "6f1c2f52-8a1e-4d4e-9a54-0b7d4a1c9e01", "releaseId": "rel-door-2", "inputs": [ { "name": "Width", "value": 1000 } ] },
        { "id": "var-win-a", "productId": "0c3b7d1e-55aa-4e2f-8f0e-7a9d2b6c4f02", "releaseId": "rel-win-1", "inputs": [ { "name": "Panes", "value": 2 } ] }
      ]
    }
    """;

    private readonly string m_dataFile = Path.GetTempFileName();
    /// <summary>
    /// The file sits next to the WebAppConfiguration assembly and is changed in place, so Dispose
    /// restores both its text and its timestamp.
    /// </summary>
    private readonly string m_configFile = Path.Combine(Path.GetDirectoryName(typeof(WebAppConfiguration).Assembly.Location)!, "CloudConfiguration.json");
    private readonly string m_shippedConfig;
    private readonly DateTime m_shippedConfigTime;
    private readonly InformedDesignApiServer m_server;
    /// <summary>
    /// Captured at field initialisation, before the constructor replaces the host.
    /// </summary>
    private readonly UIApplication m_previousHost = StandInHost.UIApplication;
    private readonly CancellationTokenSource m_stop = new();
    private readonly Task m_idleLoop;
    private int m_requestId;

    public McpSession()
    {
        File.WriteAllText(m_dataFile, Content);
        m_server = InformedDesignApiServer.Start("http://127.0.0.1:0", m_dataFile);
        m_shippedConfig = File.ReadAllText(m_configFile);
        m_shippedConfigTime = File.GetLastWriteTimeUtc(m_configFile);
        var config = JObject.Parse(m_shippedConfig);
        // Only production's dc_services is pointed at the stub; the rest of the shipped
        // configuration is kept.
        config["production"]!["dc_services"] = m_server.BaseAddress.ToString();
        WriteConfig(config.ToString());

        AdWebServicesBaseUI.GetInstance().Login();
        var document = new Document(new Application());
        Level1 = document.AddElement(new Level { Name = "L1", Elevation = 0 });
        Level2 = document.AddElement(new Level { Name = "L2", Elevation = 10 });
        // Release 2 with var-door-b matches the door's defaultRelease rel-door-2 in Content.
        var door = AddIndType(document, "Entrance Door", DoorProductId, "var-door-b", 2, """[{"name":"Width","value":1000}]""");
        var window = AddIndType(document, "Sliding Window", WindowProductId, "var-win-a", 1, """[{"name":"Panes","value":2}]""");
        DoorOnLevel1 = Place(document, door, Level1);
        DoorOnLevel2 = Place(document, door, Level2);
        WindowOnLevel1 = Place(document, window, Level1);
        // A family without MID parameters, so the tests can check that the tools leave plain
        // instances out.
        PlainOnLevel1 = Place(document, document.AddElement(new FamilySymbol(document.AddElement(new Family { Name = "Chair" })) { Name = "Chair" }), Level1);
        UIDocument = new UIDocument(document);
        StandInHost.UIApplication = new UIApplication(document.Application) { ActiveUIDocument = UIDocument };

        new McpServer().ConnectIndRevitMcpServer();
        // Tools run in idle turns. Without this loop a tool call waits for a turn that never
        // comes, and Send times out after 60 seconds. The 5 ms delay keeps the loop from spinning.
        m_idleLoop = Task.Run(async () =>
        {
            while (!m_stop.IsCancellationRequested)
            {
                StandInHost.RunIdleTurn();
                await Task.Delay(5);
            }
        });
        // Sent last, once the server is connected and idle turns are running.
        Initialized = Send("initialize", new JObject
        {
            ["protocolVersion"] = "2025-06-18",
            ["capabilities"] = new JObject(),
            ["clientInfo"] = new JObject { ["name"] = "Autodesk Assistant", ["version"] = "1.0" },
        });
    }

    /// <summary>The server's answer to the assistant's initialize request.</summary>
    public JObject Initialized { get; }

    public Level Level1 { get; }
    public Level Level2 { get; }
    public ElementId DoorOnLevel1 { get; }
    public ElementId DoorOnLevel2 { get; }
    public ElementId WindowOnLevel1 { get; }
    public ElementId PlainOnLevel1 { get; }
    public UIDocument UIDocument { get; }

    public ICollection<ElementId> Selection
    {
        get => UIDocument.Selection.GetElementIds();
        set => UIDocument.Selection.SetElementIds(value);
    }

    /// <summary>Sends one JSON-RPC request to the informed-design server as the assistant does; returns the response.</summary>
    public JObject Send(string method, JObject parameters)
    {
        // Ids rise with each request. Interlocked keeps them distinct if requests are sent from
        // several threads.
        var rpc = new JObject { ["jsonrpc"] = "2.0", ["id"] = Interlocked.Increment(ref m_requestId), ["method"] = method, ["params"] = parameters };
        // The registry takes requests wrapped under mcpServers and keyed by the server name, here
        // informed-design.
        var request = JsonValue.FromJsonString(new JObject { ["mcpServers"] = new JObject { ["informed-design"] = rpc } }.ToString());
        // The 60-second cap turns a hung tool into a failing test instead of a hung run.
        var response = ServerRegistry.Instance.HandleRequestsToServers(request).WaitAsync(TimeSpan.FromSeconds(60)).GetAwaiter().GetResult();
        return JObject.Parse(System.Text.Json.JsonSerializer.Serialize(response));
    }

    /// <summary>Calls a tool; returns the JSON text it answered with, parsed.</summary>
    public JToken CallTool(string name, object arguments = null)
    {
        var response = Send("tools/call", new JObject { ["name"] = name, ["arguments"] = arguments == null ? new JObject() : JObject.FromObject(arguments) });
        // A tool's answer is JSON text in the first content item of the result.
        return JToken.Parse((string)response["result"]!["content"]![0]!["text"]!);
    }

    public void Dispose()
    {
        // The loop is stopped and awaited before the host is restored, so no idle turn runs
        // against the restored host.
        m_stop.Cancel();
        m_idleLoop.Wait();
        StandInHost.UIApplication = m_previousHost;
        m_server.Dispose();
        // Writing the file changes its timestamp, so the timestamp is restored after the text.
        WriteConfig(m_shippedConfig);
        File.SetLastWriteTimeUtc(m_configFile, m_shippedConfigTime);
        File.Delete(m_dataFile);
    }

    /// <summary>Replaces the configuration in one move, so that readers never see half a file.</summary>
    private void WriteConfig(string text)
    {
        // The temporary file is in the same directory, so Move replaces the configuration in one
        // rename.
        var temp = m_configFile + ".mcp004";
        File.WriteAllText(temp, text);
        File.Move(temp, m_configFile, true);
    }

    internal static FamilySymbol AddIndType(Document document, string productName, string productId, string variantId, int releaseNumber, string inputs)
    {
        var family = document.AddElement(new Family { Name = productName });
        var symbol = document.AddElement(new FamilySymbol(family) { Name = productName + " Type" });
        symbol.AddParameter("MID/isMIDElement", StorageType.Integer, 1);
        symbol.AddParameter("MID/productId", StorageType.String, productId);
        symbol.AddParameter("MID/productName", StorageType.String, productName);
        symbol.AddParameter("MID/variantId", StorageType.String, variantId);
        symbol.AddParameter("MID/releaseNumber", StorageType.Integer, releaseNumber);
        symbol.AddParameter("MID/accessType", StorageType.String, "PUBLIC");
        // Inputs are stored as Base64 of their UTF-8 JSON.
        symbol.AddParameter("MID/inputsBase64Encoded", StorageType.String, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(inputs)));
        return symbol;
    }

    /// <summary>
    /// Every instance sits at the origin, so only the level tells them apart.
    /// </summary>
    internal static ElementId Place(Document document, FamilySymbol symbol, Level level) =>
        document.AddElement(new FamilyInstance(symbol, XYZ.Zero) { LevelId = level.Id }).Id;
}
