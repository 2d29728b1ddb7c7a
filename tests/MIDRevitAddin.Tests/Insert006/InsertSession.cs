using System.Reflection;
using System.Runtime.CompilerServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MID.RevitAddin.Common.DTO;
using MID.RevitAddin.Common.IdlingEvent;
using MIDAddins.CacheDBUtils;
using MIDRevitAddin.IdlingEvent;
using MIDRevitAddin.UI;

namespace MIDRevitAddin.Tests.Insert006;

/// <summary>
/// Revit with a project open and the add-in started as far as it runs without WPF (OnStartup builds the ribbon, so the
/// add-in's UI object gets only the UIControlledApplication Revit hands it); the add-in's cache in a temp folder.
/// Requests are made with the data dictionaries of MidApplication (PlaceRevitFamilyToProject(V2),
/// InsertRFAInstanceFromBCDAsyncV2) and the Replace window (LoadRFADataV2), whose Dispatcher/WinForms parts can't run here.
/// </summary>
internal sealed class InsertSession : IDisposable
{
    private static readonly PropertyInfo InstanceProperty = typeof(MidApplication).GetProperty(nameof(MidApplication.Instance))!;
    private readonly string previousAppDataDir = Constants.AppDataDir;
    private readonly object previousInstance = InstanceProperty.GetValue(null);

    public InsertSession()
    {
        Dir = Directory.CreateTempSubdirectory("Insert006-").FullName;
        Constants.AppDataDir = Path.Combine(Dir, "MID");
        App = new Application();
        Project = App.NewProjectDocument(null);
        UIApplication = new UIApplication(App) { ActiveUIDocument = new UIDocument(Project) };

        var ui = (MidApplicationUI)RuntimeHelpers.GetUninitializedObject(typeof(MidApplicationUI));
        typeof(MidApplicationUI).GetProperty(nameof(MidApplicationUI.Application))!.SetValue(ui, new UIControlledApplication(UIApplication));
        var midApplication = new MidApplication();
        typeof(MidApplication).GetProperty(nameof(MidApplication.AddinUi))!.SetValue(midApplication, ui);
        InstanceProperty.SetValue(null, midApplication);
    }

    public string Dir { get; }
    public Application App { get; }
    public Document Project { get; }
    public UIApplication UIApplication { get; }

    public List<Family> Families => Project.AllElements.OfType<Family>().ToList();
    public List<FamilyInstance> Instances => Project.AllElements.OfType<FamilyInstance>().ToList();

    /// <summary>A family file as the cache holds one: a Generic Model family with one type, saved by the stand-in.</summary>
    public string MakeRfa(string fileName)
    {
        var family = App.NewFamilyDocument(Path.Combine(App.FamilyTemplatePath, "Generic Model.rft"));
        using (var t = new Transaction(family, "Type"))
        {
            t.Start();
            family.FamilyManager.NewType("Type 1");
            t.Commit();
        }
        var path = Path.Combine(Dir, fileName);
        family.SaveAs(ModelPathUtils.ConvertUserVisiblePathToModelPath(path), new SaveAsOptions());
        family.Close(false);
        return path;
    }

    /// <summary>Revit's idle turn with the window's request: RequestHandler.Execute, as MidApplication.IdlingHandler calls it.</summary>
    public void Run(RequestType type, Dictionary<string, object> data)
    {
        var request = new Request();
        request.Make(type, data);
        RequestHandler.Execute(request, UIApplication);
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
        var data = V2(null, m);
        data.Remove("rfaFilePath");
        data["signedBCDUrl"] = m.SignedUrl;
        data["startTime"] = startTime;
        return data;
    }

    public static InsertRFAMetadataV2 Metadata(string familyName, string variantId, string accessType = "PRIVATE") => new()
    {
        MetadataVersion = 2, AccessType = accessType, AccessId = "hub-1", PublisherName = "Acme", ProductId = "product-1",
        ReleaseId = "release-1", VariantId = variantId, ProductName = "Chair", ReleaseNumber = 5, AssemblyName = "chair.iam",
        AuthoringApp = "Inventor", AuthoringAppVersion = "2026", IsConfigurable = true, Representation = "LOD 200",
        InputsBase64Encoded = "eyJ3IjoxfQ==", FamilyName = familyName, Category = "Furniture", Behavior = "Standard",
    };

    public void Dispose()
    {
        InstanceProperty.SetValue(null, previousInstance);
        Constants.AppDataDir = previousAppDataDir;
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
