using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MID.RevitAddin.Common.IdlingEvent;
using MIDAddins.CacheDBUtils;
using MIDRevitAddin.Windows;

namespace MIDRevitAddin.Tests.Insert;

/// <summary>Inserting and replacing products: the window's request run by RequestHandler in Revit's idle time.</summary>
[Collection(RevitSessionCollection.Name)]
public class InsertRequestTests : InsertSession
{
    /// <summary>
    /// Reads a MID/ parameter as text whatever its storage. Integer parameters come back as their
    /// number, e.g. isMIDElement as "1". A missing parameter gives null.
    /// </summary>
    private static string Mid(Element symbol, string name) => symbol.LookupParameter("MID/" + name) is { } p
        ? p.StorageType == StorageType.String ? p.AsString() : p.AsInteger().ToString()
        : null;

    /// <summary>
    /// Each family made in these tests has exactly one type, and Assert.Single fails on any other
    /// count.
    /// </summary>
    private FamilySymbol Symbol(Family family) =>
        (FamilySymbol)Project.GetElement(Assert.Single(family.GetFamilySymbolIds()));

    [Fact]
    public void InsertV1_LoadsTheRenamedFamilyOnceWithItsMetadataAndPlacesAnInstance_ASecondInsertReusesIt()
    {
        var rfa = MakeRfa("download.rfa");
        // The cache entry points at the downloaded file. The insert renames that file and must
        // move this entry with it.
        var cache = CacheFactory.CreateRevitCacheDB("2026");
        cache.AddMetaInfo("variant-1", "RFA", new MetaDataEntry { Modelstate = "Default", FilePath = rfa });

        Run(RequestType.PlaceRFAFamilyInstance, V1(rfa, "Chair", "Furniture", "variant-1", "Default"));
        // The .rfa is renamed after the family and the cache follows; the web app asks again with the cached path.
        var renamed = Path.Combine(TempDir, "Chair.rfa");
        Assert.Equal(renamed, cache.Get("variant-1").Single().FilePath);
        // The second insert, made with the renamed path, must reuse the loaded family rather than
        // load another. The single family and the two instances below check this.
        Run(RequestType.PlaceRFAFamilyInstance, V1(renamed, "Chair", "Furniture", "variant-1", "Default"));

        var family = Assert.Single(Families);
        Assert.Equal(("Chair", "Furniture"), (family.Name, family.FamilyCategory.Name));
        var symbol = Symbol(family);
        // Release is passed as the int 4 and reads back as "4". inputParameters is not among the
        // values checked.
        Assert.Equal(new[] { "1", "tenancy-1", "content-1", "variant-1", "3.1", "2026", "4", "Default", "urn:folder", "tenancy-2" },
            new[] { "isMIDElement", "tenancyId", "contentId", "variantId", "engineVersion", "revitVersion", "release", "modelState", "folderUrn", "targetTenancyId" }
                .Select(n => Mid(symbol, n)));
        Assert.Equal(2, Instances.Count(i => i.Symbol == symbol));
    }

    [Fact]
    public void InsertV2_WritesTheV2Metadata_ASecondPublicInsertReusesTheFamilyAndUpdatesItsAccess()
    {
        var first = Metadata("Desk", "variant-2");
        // The inch mark is stored as two single quotes, so "Chair 24\"" reads back as "Chair
        // 24''".
        first.ProductName = "Chair 24\"";
        Run(RequestType.PlaceRFAFamilyInstance, V2(MakeRfa("download.rfa"), first));
        var again = Metadata("Desk", "variant-2", "PUBLIC");
        again.AccessId = "public-1";
        // The second run uses the renamed Desk.rfa with PUBLIC access. The stored accessType and
        // accessId must be the second run's values.
        Run(RequestType.PlaceRFAFamilyInstance, V2(Path.Combine(TempDir, "Desk.rfa"), again));

        var family = Assert.Single(Families);
        Assert.Equal(("Desk", "Furniture"), (family.Name, family.FamilyCategory.Name));
        var symbol = Symbol(family);
        // publisherAccessType is left null by Metadata and reads back null. IsConfigurable true is
        // stored as 1.
        Assert.Equal(new[] { "1", "2", "PUBLIC", "public-1", "Acme", null, "product-1", "release-1", "variant-2", "Chair 24''", "5", "2026", "1", "LOD 200", "eyJ3IjoxfQ==" },
            new[] { "isMIDElement", "metadataVersion", "accessType", "accessId", "publisherName", "publisherAccessType", "productId", "releaseId",
                    "variantId", "productName", "releaseNumber", "revitVersion", "isConfigurable", "representation", "inputsBase64Encoded" }
                .Select(n => Mid(symbol, n)));
        Assert.Equal(2, Instances.Count(i => i.Symbol == symbol));
    }

    [Fact]
    public async Task InsertFromBcd_DownloadsTheBcdGeneratesTheFamilyAndPlacesIt()
    {
        // The server answers every path with this zip, so the signed URL only needs the server's
        // base address.
        await using var server = await LocalHttpServer.StartAsync(LocalHttpServer.Zip(("bcd.json", """
            { "family": { "familyName": "Bench", "familyTypeName": "Type A", "familyTemplateName": "Generic Model.rft",
                          "categoryName": "Furniture", "unitSystem": "Metric",
                          "parameters": [ { "typeId": "autodesk.revit.parameter:allModelManufacturer-1.0.0", "parameterValue": { "value": "Acme", "dataType": "Text" } } ] },
              "subcategories": { "legs": { "userDefined": true, "name": "Legs" }, "top": { "userDefined": true, "name": "Table Top" } },
              "geometries": [ { "displayName": "Legs", "transformation": [1,0,0,0, 0,1,0,0, 0,0,1,0, 0,0,0,1], "geometryAssetId": "legs", "subcategoryId": "legs" },
                              { "displayName": "Top", "transformation": [1,0,0,0, 0,1,0,0, 0,0,1,0, 0,0,0,1], "geometryAssetId": "top", "subcategoryId": "top" } ],
              "geometryAssets": { "legs": { "sourceFilePath": "legs.stp" }, "top": { "sourceFilePath": "top.stp" } } }
            """), ("legs.stp", "ISO-10303-21;"), ("top.stp", "ISO-10303-21;")));
        var metadata = Metadata("Bench", "variant-4");
        metadata.SignedUrl = server.BaseUrl + "/bcd/variant-4.zip";

        Run(RequestType.PlaceRFAFamilyInstanceFromBCD, V2FromBcd(metadata, DateTime.Now));

        var family = Assert.Single(Families);
        Assert.Equal(("Bench", "Furniture"), (family.Name, family.FamilyCategory.Name));
        var symbol = Symbol(family);
        Assert.Equal(("Type A", "Acme", "variant-4", "LOD 200"),
            (symbol.Name, symbol.LookupParameter("Manufacturer").AsString(), Mid(symbol, "variantId"), Mid(symbol, "representation")));
        Assert.Single(Instances, i => i.Symbol == symbol);
        // the geometry keeps the family's own subcategories
        var forms = new FilteredElementCollector(Project.EditFamily(family)).OfClass(typeof(FreeFormElement));
        // Sorted, so the check does not rest on the collector's order.
        Assert.Equal(new[] { "Legs", "Table Top" }, forms.Select(f => f.Category.Name).Order());
        // The generated family is cached as an RFA entry named after the family, with the
        // representation as its model state.
        var cached = CacheFactory.CreateRevitCacheDB("2026").Get("variant-4").Single(e => e.Type == "RFA");
        Assert.Equal((family.Name, "LOD 200"), (Path.GetFileNameWithoutExtension(cached.FilePath), cached.Modelstate));
    }

    [Fact]
    public void Replace_SwapsTheInstancesBeingEditedToTheNewFamilysType()
    {
        Run(RequestType.PlaceRFAFamilyInstance, V1(MakeRfa("old.rfa"), "Chair", "Furniture", "variant-1", "Default"));
        var edited = Assert.Single(Instances);
        // The Replace window opened on the selection (MidApplication.ShowEditInPlaceHostWindow) makes the request.
        var window = new EditInPlaceHostWindow(null, null, new List<ElementId> { edited.Id }, Project, false);
        var data = V2(MakeRfa("new.rfa"), Metadata("Desk", "variant-2"));
        // The Replace request carries no analyticsMetadata but does carry a parameter map, here an
        // empty one.
        data.Remove("analyticsMetadata");
        data["parameter"] = new Dictionary<string, string>();
        data["familyInstances"] = typeof(EditInPlaceHostWindow).GetMethod("GetFamilyInstancesForEdit", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(window, null)!;

        Run(RequestType.EditRFAFamilyInstance, data);

        // The same element stays in place and only its type changes.
        Assert.Equal(edited, Assert.Single(Instances));
        Assert.Equal(("Desk", "variant-2"), (edited.Symbol.Family.Name, Mid(edited.Symbol, "variantId")));
    }

    [Fact]
    public void InsertOfAMissingRfa_PlacesNothingAndShowsNothing()
    {
        // Counted first, so only dialogs shown by this request are compared.
        var dialogs = TaskDialog.Shown.Count;

        Run(RequestType.PlaceRFAFamilyInstance, V1(Path.Combine(TempDir, "missing.rfa"), "Chair", "Furniture", "variant-1", "Default"));

        // RequestHandler runs only requests whose .rfa exists; PlaceRFACommand's "Unable to find .rfa file" dialog
        // comes after the rename, so it is not reached.
        Assert.Empty(Families);
        Assert.Empty(Instances);
        Assert.Equal(dialogs, TaskDialog.Shown.Count);
    }
}
