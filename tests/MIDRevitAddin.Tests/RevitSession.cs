using System.Reflection;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using MIDAddins.CacheDBUtils;
using MIDRevitAddin.UI;
using MIDRevitAddin.WebView;
using Newtonsoft.Json.Linq;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace MIDRevitAddin.Tests;

/// <summary>
/// A Revit session on the stand-in: the host's UIApplication runs raised external events in its idle turn, and
/// (with <see cref="StartAddin"/>) the add-in is started as far as it runs without its WPF ribbon (its UI object gets
/// only the UIControlledApplication Revit hands it), so the web app's JavaScript API (<see cref="RevitAddinCore"/>)
/// reaches MidApplication. The add-in's cache is in a temp folder. Shared fixtures: a cabinet family and a project.
/// Subclasses go in [Collection(RevitSessionCollection.Name)]: the session, the idle queue and MidApplication.Instance are global.
/// </summary>
public abstract class RevitSession : IDisposable
{
    /// <summary>
    /// Instance is read and written by reflection; Dispose puts back the value captured at
    /// construction.
    /// </summary>
    private static readonly PropertyInfo InstanceProperty = typeof(MidApplication).GetProperty(nameof(MidApplication.Instance))!;
    /// <summary>
    /// Field initializers run before the constructor body, so these capture the process-wide values
    /// before they are replaced.
    /// </summary>
    private readonly object previousInstance = InstanceProperty.GetValue(null);
    private readonly UIApplication previousHost = StandInHost.UIApplication;
    private readonly string previousAppDataDir = Constants.AppDataDir;
    /// <summary>
    /// Unique per session and deleted recursively in Dispose, along with the cache and any family
    /// files written into it.
    /// </summary>
    protected readonly string TempDir = Directory.CreateTempSubdirectory("RevitSession-").FullName;
    protected readonly RevitApp App = new();
    protected readonly RevitAddinCore Core = new(hostWindow: null);

    protected RevitSession()
    {
        StandInHost.UIApplication = new UIApplication(App);
        // Points the add-in's cache into the temp folder, so its files are removed with the
        // session.
        Constants.AppDataDir = Path.Combine(TempDir, "MID");
    }

    public virtual void Dispose()
    {
        InstanceProperty.SetValue(null, previousInstance);
        Constants.AppDataDir = previousAppDataDir;
        StandInHost.Reset();
        StandInHost.UIApplication = previousHost;
        // Deleted last, after no setting points into it any more.
        Directory.Delete(TempDir, true);
    }

    protected void StartAddin()
    {
        // No constructor runs, so only the Application property set next is initialized.
        var ui = (MidApplicationUI)RuntimeHelpers.GetUninitializedObject(typeof(MidApplicationUI));
        typeof(MidApplicationUI).GetProperty(nameof(MidApplicationUI.Application))!.SetValue(ui, new UIControlledApplication(StandInHost.UIApplication));
        var midApplication = new MidApplication();
        // AddinUi is set and Instance published before the initialized handler runs.
        typeof(MidApplication).GetProperty(nameof(MidApplication.AddinUi))!.SetValue(midApplication, ui);
        InstanceProperty.SetValue(null, midApplication);
        // Revit would raise this on startup. Exceptions from it arrive wrapped in
        // TargetInvocationException.
        typeof(MidApplication).GetMethod("ControlledApplication_ApplicationInitialized", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(midApplication, new object[] { App, new ApplicationInitializedEventArgs() });
    }

    protected UIDocument Activate(Document document) => StandInHost.UIApplication.ActiveUIDocument = new UIDocument(document);

    /// <summary>Raises the handler's event as the add-in does; the host runs it in its idle turn.</summary>
    protected static void RaiseAndIdle(IExternalEventHandler handler)
    {
        ExternalEvent.Create(handler).Raise();
        // Exactly one handler must run; an event left pending by an earlier test would make the
        // count 2.
        Assert.Equal(1, StandInHost.RunIdleTurn());
    }

    /// <summary>
    /// Revit's internal length unit is the foot (304.8 mm); for example Mm(600) ≈ 1.9685.
    /// </summary>
    protected static double Mm(double millimeters) => millimeters / 304.8;

    /// <summary>
    /// Cabinet.rfa (metric Generic Model, opened as a file so it has the built-in enum parameter Part Type and the
    /// built-in element parameter Material, which has no spec and no value) with types
    /// Small (current) and Large; Depth is driven by a formula; the template's text parameters have no values.
    /// </summary>
    protected Document NewCabinetFamily()
    {
        var file = JObject.Parse(File.ReadAllText(Path.Combine(App.FamilyTemplatePath, "Metric Generic Model.rft")));
        ((JArray)file["FamilyParameters"]).Add(new JObject
            { ["Id"] = -1001040, ["Name"] = "Part Type", ["BuiltIn"] = "FAMILY_CONTENT_PART_TYPE", ["Storage"] = "Integer" });
        ((JArray)file["FamilyParameters"]).Add(new JObject
            { ["Id"] = -1001025, ["Name"] = "Material", ["BuiltIn"] = "MATERIAL_ID_PARAM", ["Storage"] = "ElementId" });
        var path = Path.Combine(TempDir, "Cabinet.rfa");
        File.WriteAllText(path, file.ToString());
        var doc = App.OpenDocumentFile(path);

        var fm = doc.FamilyManager;
        using var transaction = new Transaction(doc, "Cabinet");
        transaction.Start();
        var oak = doc.AddElement(new Material { Name = "Oak" });
        doc.AddElement(new Material { Name = "Walnut" });
        // FamilyManager.Set writes to the current type. NewType makes the new type current, so
        // values set from here on belong to Small.
        var small = fm.NewType("Small");
        FamilyParameter Add(string name, ForgeTypeId spec) => fm.AddParameter(name, GroupTypeId.General, spec, false);
        var width = Add("Width", SpecTypeId.Length);
        fm.Set(width, Mm(600));
        fm.Set(Add("Has Door", SpecTypeId.Boolean.YesNo), 1);
        fm.Set(Add("Shelves", SpecTypeId.Int.Integer), 3);
        fm.Set(Add("Finish", SpecTypeId.String.Text), "Oiled");
        fm.Set(Add("Body Material", SpecTypeId.Reference.Material), oak.Id);
        fm.Set(fm.get_Parameter("Part Type"), 1);
        // Depth follows Width: 600 mm in Small, 900 mm in Large.
        fm.SetFormula(Add("Depth", SpecTypeId.Length), "Width");
        // Large becomes current, so the next Set changes only Large's width.
        fm.NewType("Large");
        fm.Set(width, Mm(900));
        // Leaves Small current, as the summary promises.
        fm.CurrentType = small;
        transaction.Commit();
        return doc;
    }

    protected sealed record Project(Document Doc, FamilyInstance ShelfA, FamilyInstance ShelfB, FamilyInstance Cupboard, FamilyInstance Chair);

    /// <summary>Two instances of MID variant var-1 (family Shelf_1), one of var-2 (Shelf_2, same release), a plain chair.</summary>
    protected Project NewProject()
    {
        var doc = App.NewProjectDocument(null);
        var level = doc.AddElement(new Level { Name = "Level 1" });
        FamilySymbol Symbol(string name, BuiltInCategory category, string variantId)
        {
            var family = doc.AddElement(new Family { Name = name, FamilyCategory = Category.GetCategory(doc, category) });
            var symbol = doc.AddElement(new FamilySymbol(family) { Name = name });
            // A null variantId gives a plain family with no MID parameters.
            if (variantId == null) return symbol;
            symbol.AddParameter("MID/isMIDElement", StorageType.Integer, 1);
            symbol.AddParameter("MID/metadataVersion", StorageType.Integer, 2);
            symbol.AddParameter("MID/releaseNumber", StorageType.Integer, 3);
            foreach (var (key, value) in new[] { ("accessType", "ACC"), ("accessId", "hub-1"), ("productId", "prod-1"),
                         ("releaseId", "rel-1"), ("variantId", variantId), ("representation", "LOD 300") })
                symbol.AddParameter("MID/" + key, StorageType.String, value);
            return symbol;
        }
        FamilyInstance Place(FamilySymbol symbol) => doc.AddElement(new FamilyInstance(symbol, XYZ.Zero) { LevelId = level.Id });

        var shelf1 = Symbol("Shelf_1", BuiltInCategory.OST_Casework, "var-1");
        var shelf2 = Symbol("Shelf_2", BuiltInCategory.OST_Casework, "var-2");
        // shelf1 is placed twice, so two instances share variant var-1; both shelf families carry
        // releaseId rel-1.
        return new Project(doc, Place(shelf1), Place(shelf1), Place(shelf2), Place(Symbol("Chair", BuiltInCategory.OST_Furniture, null)));
    }
}
