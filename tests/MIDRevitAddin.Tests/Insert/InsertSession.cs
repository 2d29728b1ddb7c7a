using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MID.RevitAddin.Common.DTO;
using MID.RevitAddin.Common.IdlingEvent;
using MIDRevitAddin.IdlingEvent;

namespace MIDRevitAddin.Tests.Insert;

/// <summary>
/// Revit with a project open and the add-in started as far as it runs without WPF.
/// Requests are made with the data dictionaries of MidApplication (PlaceRevitFamilyToProject(V2),
/// InsertRFAInstanceFromBCDAsyncV2) and the Replace window (LoadRFADataV2), whose Dispatcher/WinForms parts can't run here.
/// </summary>
public abstract class InsertSession : RevitSession
{
    protected InsertSession()
    {
        // Each test gets a fresh project, so Families and Instances start empty.
        StartAddin();
        Project = App.NewProjectDocument(null);
        Activate(Project);
    }

    public Document Project { get; }

    /// <summary>
    /// Both lists are read anew on each access, so a list taken before a Run does not show later
    /// changes.
    /// </summary>
    public List<Family> Families => Project.AllElements.OfType<Family>().ToList();
    public List<FamilyInstance> Instances => Project.AllElements.OfType<FamilyInstance>().ToList();

    /// <summary>A family file as the cache holds one: a Generic Model family with one type, saved by the stand-in.</summary>
    public string MakeRfa(string fileName)
    {
        var family = App.NewFamilyDocument(Path.Combine(App.FamilyTemplatePath, "Generic Model.rft"));
        // NewType needs an open transaction. Without the type the file has no symbol, and Symbol()
        // fails on the loaded family.
        using (var t = new Transaction(family, "Type"))
        {
            t.Start();
            family.FamilyManager.NewType("Type 1");
            t.Commit();
        }
        var path = Path.Combine(TempDir, fileName);
        family.SaveAs(ModelPathUtils.ConvertUserVisiblePathToModelPath(path), new SaveAsOptions());
        // Closed without saving again; the file on disk is what the insert loads.
        family.Close(false);
        return path;
    }

    /// <summary>Revit's idle turn with the window's request: RequestHandler.Execute, as MidApplication.IdlingHandler calls it.</summary>
    public void Run(RequestType type, Dictionary<string, object> data)
    {
        var request = new Request();
        request.Make(type, data);
        // Runs synchronously on the calling thread, so the asserts after Run see its result.
        RequestHandler.Execute(request, StandInHost.UIApplication);
    }

    /// <summary>The data of MidApplication.PlaceRevitFamilyToProject.</summary>
    public static Dictionary<string, object> V1(string rfaFilePath, string familyName, string category, string variantId, string modelState) => new()
    {
        { "rfaFilePath", rfaFilePath }, { "familyName", familyName }, { "category", category }, { "tenancyId", "tenancy-1" },
        { "contentId", "content-1" }, { "variantId", variantId }, { "engineVersion", "3.1" }, { "release", 4 },
        { "modelState", modelState }, { "inputParameters", "{\"Width\":900}" }, { "folderUrn", "urn:folder" }, { "targetTenancyId", "tenancy-2" }
    };

    /// <summary>The data of MidApplication.PlaceRevitFamilyToProjectV2 as RevitAddinCore calls it with the web app's metadata.</summary>
    public static Dictionary<string, object> V2(string rfaFilePath, InsertRFAMetadataV2 m) => new()
    {
        { "rfaFilePath", rfaFilePath }, { "familyName", m.FamilyName }, { "category", m.Category }, { "metadataVersion", m.MetadataVersion },
        { "accessType", m.AccessType }, { "accessId", m.AccessId }, { "publisherAccessType", m.PublisherAccessType },
        { "publisherAccessId", m.PublisherAccessId }, { "publisherName", m.PublisherName }, { "productId", m.ProductId },
        { "releaseId", m.ReleaseId }, { "variantId", m.VariantId }, { "productName", m.ProductName }, { "releaseNumber", m.ReleaseNumber },
        { "releaseCreationDate", m.ReleaseCreationDate }, { "variantCreationDate", m.VariantCreationDate }, { "assemblyName", m.AssemblyName },
        { "authoringApp", m.AuthoringApp }, { "authoringAppVersion", m.AuthoringAppVersion },
        { "revitVersion", MidApplication.Instance.GetApplicationVersionNumber() }, { "isConfigurable", m.IsConfigurable },
        { "representation", m.Representation }, { "inputsBase64Encoded", m.InputsBase64Encoded }, { "thumbnail", m.Thumbnail },
        { "behavior", m.Behavior }, { "analyticsMetadata", m }
    };

    /// <summary>The data of MidApplication.InsertRFAInstanceFromBCDAsyncV2 as RevitAddinCore calls it with the web app's metadata.</summary>
    public static Dictionary<string, object> V2FromBcd(InsertRFAMetadataV2 m, DateTime startTime)
    {
        // Starts from V2 with a null path and then drops it. The BCD request carries signedBCDUrl
        // and startTime instead of rfaFilePath.
        var data = V2(null, m);
        data.Remove("rfaFilePath");
        data["signedBCDUrl"] = m.SignedUrl;
        data["startTime"] = startTime;
        return data;
    }

    /// <summary>
    /// Shared defaults: PRIVATE access with hub-1. PublisherAccessType, PublisherAccessId, the
    /// dates and the thumbnail stay null, so those entries of V2 hold null.
    /// </summary>
    public static InsertRFAMetadataV2 Metadata(string familyName, string variantId, string accessType = "PRIVATE") => new()
    {
        MetadataVersion = 2, AccessType = accessType, AccessId = "hub-1", PublisherName = "Acme", ProductId = "product-1",
        ReleaseId = "release-1", VariantId = variantId, ProductName = "Chair", ReleaseNumber = 5, AssemblyName = "chair.iam",
        AuthoringApp = "Inventor", AuthoringAppVersion = "2026", IsConfigurable = true, Representation = "LOD 200",
        InputsBase64Encoded = "eyJ3IjoxfQ==", FamilyName = familyName, Category = "Furniture", Behavior = "Standard",
    };
}
