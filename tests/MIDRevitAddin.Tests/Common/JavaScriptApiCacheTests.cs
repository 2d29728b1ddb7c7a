using System.Reflection;
using MID.RevitAddin.Common.WebView;
using MID.RevitAddin.Common.WebView.V2;
using Newtonsoft.Json.Linq;

namespace MIDRevitAddin.Tests.Common;

/// <summary>The V2 JavaScript API as the web page drives it: files from a local HTTP server into the local cache.</summary>
[Collection(RevitSessionCollection.Name)]
public class JavaScriptApiCacheTests : RevitSession, IAsyncLifetime
{
    /// <summary>
    /// An arbitrary payload served for any file URL, compared byte for byte with what lands in the
    /// cache.
    /// </summary>
    private static readonly byte[] RfaBytes = { 0x52, 0x46, 0x41, 0x01, 0x02 };
    private LocalHttpServer server;
    private string baseUrl;

    /// <summary>
    /// A fresh server per test, so Requests counts only this test's downloads.
    /// </summary>
    public async Task InitializeAsync()
    {
        server = await LocalHttpServer.StartAsync(RfaBytes);
        baseUrl = server.BaseUrl;
    }

    public async Task DisposeAsync() => await server.DisposeAsync();

    [Fact]
    public void DownloadFileToLocalCache_ThenGetLocallyCached_ListsTheFile()
    {
        var api = JavaScriptApiFactory.CreateJavaScriptApiV2(FakeCore.Create());

        // The last argument is metadata JSON; it comes back parsed under metaData.
        api.DownloadFileToLocalCache("variant-1", baseUrl + "/files/door.rfa", "door.rfa", "RFA", "{\"productName\":\"Door\"}");

        var entry = Assert.Single(JArray.Parse(api.GetLocallyCached("variant-1")));
        Assert.Equal("RFA", (string)entry["type"]);
        Assert.Equal("Door", (string)entry["metaData"]!["productName"]);
        var filePath = (string)entry["filePath"];
        Assert.StartsWith(TempDir, filePath);
        Assert.Equal(RfaBytes, File.ReadAllBytes(filePath));
        // Lookups are keyed by variant id. An unknown id gives an empty array, not null.
        Assert.Empty(JArray.Parse(api.GetLocallyCached("variant-2")));
    }

    [Fact]
    public async Task InsertRFA_DownloadsOnceIntoTheCache_ThenPlacesTheCachedFile()
    {
        var core = FakeCore.Create();
        var api = JavaScriptApiFactory.CreateJavaScriptApiV2(core);

        for (var i = 0; i < 2; i++)
        {
            await api.InsertRFA("tenancy", "content", "variant-9", baseUrl + "/files/x.rfa", "Window", "Windows",
                "1.0", 3, "Default", "{}", "urn:folder", "target");
        }

        // One request for two inserts: the second is served from the cache.
        Assert.Equal(1, server.Requests);
        // Create returns the interface type, so the cast to the proxy class goes through object.
        var placed = ((FakeCore)(object)core).Calls.Where(c => c.Method == nameof(IRevitAddinCore.PlaceRevitFamilyToProject)).ToList();
        Assert.Equal(2, placed.Count);
        var rfaPath = (string)placed[0].Args[0];
        Assert.Equal(rfaPath, placed[1].Args[0]);
        // The cached file is named after the family name argument ("Window"), not the URL's
        // "x.rfa".
        Assert.Equal("Window.rfa", Path.GetFileName(rfaPath));
        Assert.Equal(RfaBytes, File.ReadAllBytes(rfaPath));
    }

    [Fact]
    public void FileToBase64String_MissingFile_AnswersWithError()
    {
        var api = JavaScriptApiFactory.CreateJavaScriptApiV2(FakeCore.Create());
        var missing = Path.Combine(TempDir, "missing.rfa");

        var result = api.FileToBase64String(missing);

        // A missing file yields no value and an error naming the path, not an exception.
        Assert.Null(result.Value);
        Assert.Contains(missing, result.ErrorMessage);
    }

    /// <summary>The add-in side of the bridge: answers version and server, records the calls it gets.</summary>
    public class FakeCore : DispatchProxy
    {
        public List<(string Method, object[] Args)> Calls { get; } = new();

        public static IRevitAddinCore Create() => DispatchProxy.Create<IRevitAddinCore, FakeCore>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Add((targetMethod.Name, args));
            // The call is recorded first, even if it then throws. Only non-generic Task methods
            // complete; Task<T>, void and other members throw, so an unexpected call fails the
            // test.
            return targetMethod.Name switch
            {
                nameof(IRevitAddinCore.GetApplicationVersionNumber) => "2026",
                nameof(IRevitAddinCore.IsUsingStagingServer) => false,
                _ when targetMethod.ReturnType == typeof(Task) => Task.CompletedTask,
                _ => throw new NotSupportedException(targetMethod.Name),
            };
        }
    }
}
