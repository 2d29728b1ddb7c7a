using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MID.RevitAddin.Common.IdlingEvent;
using MIDAddins.CacheDBUtils;

namespace MIDRevitAddin.Tests.Insert006;

[Collection(RevitSessionCollection.Name)]
public class InsertRequestTests
{
    private static string Mid(Element symbol, string name) =>
        symbol.LookupParameter("MID/" + name) is { } p ? p.StorageType == StorageType.String ? p.AsString() : p.AsInteger().ToString() : null;

    [Fact]
    public void InsertV1_LoadsTheRenamedFamilyOnceWithItsMetadataAndPlacesAnInstance()
    {
        using var s = new InsertSession();
        var rfa = s.MakeRfa("download.rfa");
        var cache = CacheFactory.CreateRevitCacheDB("2026");
        cache.AddMetaInfo("variant-1", "RFA", new MetaDataEntry { Modelstate = "Default", FilePath = rfa });

        s.Run(RequestType.PlaceRFAFamilyInstance, InsertSession.V1(rfa, "Chair", "Furniture", "variant-1", "Default"));
        var renamed = Path.Combine(s.Dir, "Chair.rfa");
        s.Run(RequestType.PlaceRFAFamilyInstance, InsertSession.V1(renamed, "Chair", "Furniture", "variant-1", "Default"));

        var family = Assert.Single(s.Families);
        Assert.Equal(("Chair", "Furniture"), (family.Name, family.FamilyCategory.Name));
        var symbol = (FamilySymbol)s.Project.GetElement(Assert.Single(family.GetFamilySymbolIds()));
        Assert.Equal(new[] { "1", "tenancy-1", "content-1", "variant-1", "3.1", "2026", "4", "Default", "urn:folder", "tenancy-2" },
            new[] { "isMIDElement", "tenancyId", "contentId", "variantId", "engineVersion", "revitVersion", "release", "modelState", "folderUrn", "targetTenancyId" }
                .Select(n => Mid(symbol, n)));
        Assert.Equal(2, s.Instances.Count(i => i.Symbol == symbol));
        Assert.Equal(renamed, cache.Get("variant-1").Single().FilePath);
        Assert.False(File.Exists(rfa));
    }
}
