using System.Globalization;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using MID.AddIn.Common.Analytics;
using MIDRevitAddin.Analytics;
using MIDRevitAddin.ExternalEventHandlers;
using MIDRevitAddin.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIDRevitAddin.Tests.Families;

/// <summary>The web app reading and writing the family in a family document: its data, parameters, types and rules.</summary>
[Collection(RevitSessionCollection.Name)]
public class FamilyDocumentTests : RevitSession
{
    private readonly Document family;

    /// <summary>
    /// The add-in starts before the family is activated. The fixture family has types Small
    /// (current) and Large.
    /// </summary>
    public FamilyDocumentTests()
    {
        StartAddin();
        family = NewCabinetFamily();
        Activate(family);
    }

    private FamilyManager Fm => family.FamilyManager;
    private FamilyParameter P(string name) => Fm.get_Parameter(name);

    /// <summary>
    /// Produces [{"name":…,"value":…}]. Every value stays a string for the handler to parse.
    /// </summary>
    private static string Json(params (string Name, string Value)[] values) =>
        JsonConvert.SerializeObject(values.Select(v => new { name = v.Name, value = v.Value }));

    /// <summary>
    /// SetParameters runs before the event is raised, so the completion source is in place when the
    /// handler executes. The returned task ends with true or the handler's exception.
    /// </summary>
    private static Task<bool> Run<THandler>(THandler handler, Action<THandler, TaskCompletionSource<bool>> setParameters)
        where THandler : Autodesk.Revit.UI.IExternalEventHandler
    {
        var done = new TaskCompletionSource<bool>();
        setParameters(handler, done);
        RaiseAndIdle(handler);
        return done.Task;
    }

    [Fact]
    public void FamilyData_ListsTheCurrentTypesEditableParametersWithUnits()
    {
        var data = JObject.Parse(Core.GetRevitFamilyData());

        Assert.Equal("Cabinet.rfa", (string)data["familyName"]);
        Assert.Equal("Generic Models", (string)data["category"]);
        // no formula-driven Depth, none of the template's parameters without a value; the enum by its name
        Assert.Equal(new[] { "Part Type|Built-In|Text|Normal", "Width|User|mm|600", "Has Door|User|Boolean|true",
                             "Shelves|User|ul|3", "Finish|User|Text|Oiled", "Body Material|User|Text|Oak" },
            data["parameters"].Select(p => $"{p["name"]}|{p["type"]}|{p["unit"]}|{p["value"]}"));
        var partTypes = data["parameters"][0]["allowedValues"].ToObject<string[]>();
        // Part Type's allowed values are names, 15 in all, with "Elbow" at index 6.
        Assert.Equal(("Undefined", "Elbow", 15), (partTypes[0], partTypes[6], partTypes.Length));

        Activate(App.NewProjectDocument(null));
        // Asking on a project document throws rather than returning empty data.
        Assert.Throws<ArgumentException>(() => Core.GetRevitFamilyData());
    }

    [Fact]
    public async Task UpdateFamilyParameters_SetsEachKindOnTheNamedType_AndABadValueFailsTheTask()
    {
        // Naming "Large" makes it current before values are set, as shown below.
        Assert.True(await Run(new UpdateFamilyParametersExternalEventHandler(), (h, done) => h.SetParameters(
            Json(("Width", "750"), ("Has Door", "false"), ("Shelves", "5"), ("Finish", "Lacquered"),
                 ("Body Material", "walnut"), ("Part Type", "Elbow"), ("Material", "oak")), "Large", done)));

        var large = Fm.CurrentType;
        Assert.Equal("Large", large.Name);
        Assert.Equal(Mm(750), large.AsDouble(P("Width"))!.Value, 9);
        // "false" is stored as 0. "Elbow" is stored as 6, its index in the allowed values above.
        Assert.Equal((0, 5, 6), (large.AsInteger(P("Has Door")), large.AsInteger(P("Shelves")), large.AsInteger(P("Part Type"))));
        Assert.Equal("Lacquered", large.AsString(P("Finish")));
        // "walnut" finds the material "Walnut", so the name match ignores case.
        Assert.Equal("Walnut", family.GetElement(large.AsElementId(P("Body Material"))).Name);
        Assert.Equal("Oak", family.GetElement(large.AsElementId(P("Material"))).Name);
        // The handler's transaction is closed afterwards.
        Assert.False(family.IsModifiable);
        // An empty material value clears the parameter to InvalidElementId.
        Assert.True(await Run(new UpdateFamilyParametersExternalEventHandler(), (h, done) => h.SetParameters(Json(("Material", "")), null, done)));
        Assert.Equal(ElementId.InvalidElementId, large.AsElementId(P("Material")));

        var failed = Run(new UpdateFamilyParametersExternalEventHandler(), (h, done) => h.SetParameters(Json(("Shelves", "many")), null, done));
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => failed);
        // The parse error is wrapped with the parameter's name.
        Assert.Equal("Failed to update family parameter 'Shelves'", error.Message);
        Assert.Equal("Cannot parse int value 'many'.", error.InnerException!.Message);
        // The failed update left Shelves at the 5 set earlier, and the document is closed for
        // editing again.
        Assert.Equal(5, large.AsInteger(P("Shelves")));
        Assert.False(family.IsModifiable);
    }

    [Fact]
    public async Task UpdateFamilyParameters_OnACommaDecimalLocale_TakesTheCommaAsTheDecimalSeparator()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE reads "612,5" as 612.5. The previous culture is restored in finally so other tests
        // are unaffected.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.True(await Run(new UpdateFamilyParametersExternalEventHandler(), (h, done) => h.SetParameters(Json(("Width", "612,5")), null, done)));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal(Mm(612.5), Fm.CurrentType.AsDouble(P("Width"))!.Value, 9);
    }

    [Fact]
    public async Task ChangesRevitRollsBackAtCommit_FailTheTask()
    {
        // Regeneration fails at commit, so Revit rolls back. Both handlers must then fault the
        // task rather than answer.
        family.RegenerationFails = true;

        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            Run(new UpdateFamilyParametersExternalEventHandler(), (h, done) => h.SetParameters(Json(("Width", "750")), null, done)));
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            Run(new CreateNewFamilyTypeExternalEventHandler(), (h, done) => h.SetParameters("Tall", Json(("Width", "450")), done)));
    }

    [Fact]
    public async Task CreateNewFamilyType_AddsTheTypeWithItsValues()
    {
        Assert.True(await Run(new CreateNewFamilyTypeExternalEventHandler(),
            (h, done) => h.SetParameters("Tall", Json(("Width", "450"), ("Shelves", "6")), done)));

        // The new type is appended after the existing ones and becomes current.
        Assert.Equal(new[] { "Small", "Large", "Tall" }, Fm.Types.Cast<FamilyType>().Select(t => t.Name));
        var tall = Fm.CurrentType;
        Assert.Equal("Tall", tall.Name);
        Assert.Equal(Mm(450), tall.AsDouble(P("Width"))!.Value, 9);
        Assert.Equal(6, tall.AsInteger(P("Shelves")));
        Assert.Equal("Oiled", tall.AsString(P("Finish"))); // the rest as the type it was made from
    }

    [Fact]
    public async Task FamilyTypesWithParameters_ComeBackAsJsonWithTheNamedParametersOnly()
    {
        async Task<string> TypesWith(params string[] names)
        {
            var done = new TaskCompletionSource<string>();
            var handler = new GetAllFamilyTypesWithParametersExternalEventHandler();
            handler.SetParameters(names, done);
            RaiseAndIdle(handler);
            return await done.Task;
        }

        // An unknown parameter name is dropped without error.
        var types = JArray.Parse(await TypesWith("Width", "Shelves", "No Such Parameter"));

        Assert.Equal(new[] { "Small|True|Width=600 mm,Shelves=3 ul", "Large|False|Width=900 mm,Shelves=3 ul" },
            types.Select(t => $"{t["typeName"]}|{t["isActive"]}|" +
                              string.Join(",", t["parameters"].Select(p => $"{p["name"]}={p["value"]} {p["unit"]}"))));
        // Reading every type leaves the current type as it was.
        Assert.Equal("Small", Fm.CurrentType.Name);
        Assert.False(family.IsModifiable);
        Assert.Equal("[]", await TypesWith());
    }

    [Fact]
    public async Task FamilyRules_WrittenThroughTheHandler_AreReadBack()
    {
        Task<bool> Write(string rules) => Run(new WriteFamilyRulesDataExternalEventHandler(), (h, done) => h.SetParameters(rules, done));
        const string rules = """{"indrfaId":"rfa-7","rules":[{"parameter":"Width","max":1200}]}""";
        // Before any write, the rules read back as null.
        Assert.Null(Core.ReadFamilyRulesData());
        Assert.False(FamilyRulesStorage.HasFamilyRulesData(family));

        // A second write replaces the first. There is still one DataStorage element and only the
        // latest JSON.
        Assert.True(await Write("""{"indrfaId":"rfa-6"}"""));
        Assert.True(await Write(rules));

        Assert.Equal(rules, Core.ReadFamilyRulesData());
        Assert.True(FamilyRulesStorage.HasFamilyRulesData(family));
        Assert.Single(new FilteredElementCollector(family).OfClass(typeof(DataStorage)));

        Activate(App.NewProjectDocument(null));
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => Write(rules));
        Assert.Equal("Active document is not a family document.", error.Message);
    }

    [Fact]
    public async Task FamilyWithRulesLoadedFromItsFile_IsTrackedAndTheFileClosedAgain()
    {
        // Rules are written, then the family is closed with saving, so its file under TempDir
        // carries them.
        Assert.True(await Run(new WriteFamilyRulesDataExternalEventHandler(), (h, done) => h.SetParameters("""{"indrfaId":"rfa-7"}""", done)));
        family.Close(true);
        var project = Activate(App.NewProjectDocument(null)).Document;
        AnalyticsManager.Initialize("user", null, null, null, null, false, AnalyticsEvents.CreateConfiguration());
        try
        {
            var open = App.OpenDocuments.ToList();
            // The handler is private and reached by name. Renaming it breaks this test at run
            // time, not compile time.
            typeof(MidApplication).GetMethod("ControlledApplication_FamilyLoadedIntoDocument", BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(MidApplication.Instance, new object[] { App, new FamilyLoadedIntoDocumentEventArgs(project, "Cabinet", TempDir, RevitAPIEventStatus.Succeeded) });

            // The family file opened to read its rules is closed again.
            Assert.Equal(open, App.OpenDocuments);
            AnalyticsEvent load = null;
            // The event is recorded asynchronously. This polls up to 50 × 100 ms = 5 s.
            for (var i = 0; i < 50 && (load = AnalyticsManager.Instance().Events.FirstOrDefault(e => e.Name == AnalyticsEvents.INDRFALoad)) == null; i++)
                Thread.Sleep(100); // signed in, the designer's company name is asked for first
            // If no event arrives, load?. yields "|||" and the assertion fails instead of throwing
            // NullReferenceException. A type count of 2 means Small and Large.
            Assert.Equal("Generic Models|rfa-7|project|2",
                string.Join("|", new[] { "category", "indrfaId", "loadTo", "indrfaTypeCount" }.Select(n => load?.Properties[n])));
        }
        finally
        {
            // Shutdown in finally, so the analytics instance is reset even on failure.
            AnalyticsManager.Shutdown();
        }
    }
}
