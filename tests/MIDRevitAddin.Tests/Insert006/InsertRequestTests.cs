using System.IO.Compression;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MID.RevitAddin.Common.IdlingEvent;
using MIDAddins.CacheDBUtils;
using MIDRevitAddin.Windows;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace MIDRevitAddin.Tests.Insert006;

/// <summary>Inserting and replacing products: the window's request run by RequestHandler in Revit's idle time.</summary>
[Collection(RevitSessionCollection.Name)]
public class InsertRequestTests
{
    private static string Mid(Element symbol, string name) => symbol.LookupParameter("MID/" + name) is { } p
        ? p.StorageType == StorageType.String ? p.AsString() : p.AsInteger().ToString()
        : null;

    private static FamilySymbol Symbol(InsertSession s, Family family) =>
        (FamilySymbol)s.Project.GetElement(Assert.Single(family.GetFamilySymbolIds()));

    [Fact]
    public void InsertV1_LoadsTheRenamedFamilyOnceWithItsMetadataAndPlacesAnInstance_ASecondInsertReusesIt()
    {
        using var s = new InsertSession();
        var rfa = s.MakeRfa("download.rfa");
        var cache = CacheFactory.CreateRevitCacheDB("2026");
        cache.AddMetaInfo("variant-1", "RFA", new MetaDataEntry { Modelstate = "Default", FilePath = rfa });

        s.Run(RequestType.PlaceRFAFamilyInstance, InsertSession.V1(rfa, "Chair", "Furniture", "variant-1", "Default"));
        // The .rfa is renamed after the family and the cache follows; the web app asks again with the cached path.
        var renamed = Path.Combine(s.Dir, "Chair.rfa");
        Assert.Equal(renamed, cache.Get("variant-1").Single().FilePath);
        s.Run(RequestType.PlaceRFAFamilyInstance, InsertSession.V1(renamed, "Chair", "Furniture", "variant-1", "Default"));

        var family = Assert.Single(s.Families);
        Assert.Equal(("Chair", "Furniture"), (family.Name, family.FamilyCategory.Name));
        var symbol = Symbol(s, family);
        Assert.Equal(new[] { "1", "tenancy-1", "content-1", "variant-1", "3.1", "2026", "4", "Default", "urn:folder", "tenancy-2" },
            new[] { "isMIDElement", "tenancyId", "contentId", "variantId", "engineVersion", "revitVersion", "release", "modelState", "folderUrn", "targetTenancyId" }
                .Select(n => Mid(symbol, n)));
        Assert.Equal(2, s.Instances.Count(i => i.Symbol == symbol));
    }

    [Fact]
    public void InsertV2_WritesTheV2Metadata_ASecondPublicInsertReusesTheFamilyAndUpdatesItsAccess()
    {
        using var s = new InsertSession();
        s.Run(RequestType.PlaceRFAFamilyInstance, InsertSession.V2(s.MakeRfa("download.rfa"), InsertSession.Metadata("Desk", "variant-2")));
        var again = InsertSession.Metadata("Desk", "variant-2", "PUBLIC");
        again.AccessId = "public-1";
        s.Run(RequestType.PlaceRFAFamilyInstance, InsertSession.V2(Path.Combine(s.Dir, "Desk.rfa"), again));

        var family = Assert.Single(s.Families);
        Assert.Equal(("Desk", "Furniture"), (family.Name, family.FamilyCategory.Name));
        var symbol = Symbol(s, family);
        Assert.Equal(new[] { "1", "2", "PUBLIC", "public-1", "Acme", null, "product-1", "release-1", "variant-2", "Chair", "5", "2026", "1", "LOD 200", "eyJ3IjoxfQ==" },
            new[] { "isMIDElement", "metadataVersion", "accessType", "accessId", "publisherName", "publisherAccessType", "productId", "releaseId",
                    "variantId", "productName", "releaseNumber", "revitVersion", "isConfigurable", "representation", "inputsBase64Encoded" }
                .Select(n => Mid(symbol, n)));
        Assert.Equal(2, s.Instances.Count(i => i.Symbol == symbol));
    }

    [Fact]
    public async Task InsertFromBcd_DownloadsTheBcdGeneratesTheFamilyAndPlacesIt()
    {
        using var s = new InsertSession();
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        using (var writer = new StreamWriter(archive.CreateEntry("bcd.json").Open()))
            writer.Write("""
                { "family": { "familyName": "Bench", "familyTypeName": "Type A", "familyTemplateName": "Generic Model.rft",
                              "categoryName": "Furniture", "unitSystem": "Metric",
                              "parameters": [ { "typeId": "autodesk.revit.parameter:allModelManufacturer-1.0.0", "parameterValue": { "value": "Acme", "dataType": "Text" } } ] },
                  "geometries": [], "geometryAssets": {} }
                """);
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        await using var server = builder.Build();
        server.MapGet("/bcd/{name}", (string name) => Results.Bytes(zip.ToArray(), "application/zip"));
        await server.StartAsync();
        var metadata = InsertSession.Metadata("Bench", "variant-4");
        metadata.SignedUrl = server.Urls.First() + "/bcd/variant-4.zip";

        s.Run(RequestType.PlaceRFAFamilyInstanceFromBCD, InsertSession.V2FromBcd(metadata, DateTime.Now));

        var family = Assert.Single(s.Families);
        Assert.Equal(("Bench", "Furniture"), (family.Name, family.FamilyCategory.Name));
        var symbol = Symbol(s, family);
        Assert.Equal(("Type A", "Acme", "variant-4", "LOD 200"),
            (symbol.Name, symbol.LookupParameter("Manufacturer").AsString(), Mid(symbol, "variantId"), Mid(symbol, "representation")));
        Assert.Single(s.Instances, i => i.Symbol == symbol);
        var cached = CacheFactory.CreateRevitCacheDB("2026").Get("variant-4").Single(e => e.Type == "RFA");
        Assert.Equal((family.Name, "LOD 200"), (Path.GetFileNameWithoutExtension(cached.FilePath), cached.Modelstate));
    }

    [Fact]
    public void Replace_SwapsTheInstancesBeingEditedToTheNewFamilysType()
    {
        using var s = new InsertSession();
        s.Run(RequestType.PlaceRFAFamilyInstance, InsertSession.V1(s.MakeRfa("old.rfa"), "Chair", "Furniture", "variant-1", "Default"));
        var edited = Assert.Single(s.Instances);
        // The Replace window opened on the selection (MidApplication.ShowEditInPlaceHostWindow) makes the request.
        var window = new EditInPlaceHostWindow(null, null, new List<ElementId> { edited.Id }, s.Project, false);
        var data = InsertSession.V2(s.MakeRfa("new.rfa"), InsertSession.Metadata("Desk", "variant-2"));
        data.Remove("analyticsMetadata");
        data["parameter"] = new Dictionary<string, string>();
        data["familyInstances"] = typeof(EditInPlaceHostWindow).GetMethod("GetFamilyInstancesForEdit", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(window, null)!;

        s.Run(RequestType.EditRFAFamilyInstance, data);

        Assert.Equal(edited, Assert.Single(s.Instances));
        Assert.Equal(("Desk", "variant-2"), (edited.Symbol.Family.Name, Mid(edited.Symbol, "variantId")));
    }

    [Fact]
    public void InsertOfAMissingRfa_PlacesNothingAndShowsNothing()
    {
        using var s = new InsertSession();
        var dialogs = TaskDialog.Shown.Count;

        s.Run(RequestType.PlaceRFAFamilyInstance, InsertSession.V1(Path.Combine(s.Dir, "missing.rfa"), "Chair", "Furniture", "variant-1", "Default"));

        // RequestHandler runs only requests whose .rfa exists; PlaceRFACommand's "Unable to find .rfa file" dialog
        // comes after the rename, so it is not reached.
        Assert.Empty(s.Families);
        Assert.Empty(s.Instances);
        Assert.Equal(dialogs, TaskDialog.Shown.Count);
    }
}
