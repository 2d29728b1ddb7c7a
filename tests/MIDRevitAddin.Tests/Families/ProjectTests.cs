using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MIDRevitAddin.Utils;
using MIDRevitAddinCore.Common.Utils;
using MIDRevitAddinCore.Common.WebMessage;
using Newtonsoft.Json.Linq;

namespace MIDRevitAddin.Tests.Families;

/// <summary>The web app reading the model data of a project with MID and plain instances, deleting, finding in the browser.</summary>
[Collection(RevitSessionCollection.Name)]
public class ProjectTests : RevitSession
{
    private readonly Project p;
    private readonly UIDocument uiDoc;

    /// <summary>
    /// The fixture has ShelfA and ShelfB (Shelf_1), Cupboard (Shelf_2), all MID, and a plain Chair.
    /// </summary>
    public ProjectTests()
    {
        p = NewProject();
        uiDoc = Activate(p.Doc);
    }

    [Fact]
    public void MidInstanceData_ListsOnlyTheMidInstancesWithTheirReleaseFamilyName()
    {
        // The isMIDElement parameter is present but 0; this instance must still be excluded.
        var unmarked = p.Doc.AddElement(new FamilySymbol(p.Doc.AddElement(new Family { Name = "Lamp" })) { Name = "Lamp" });
        unmarked.AddParameter("MID/isMIDElement", StorageType.Integer, 0);
        p.Doc.AddElement(new FamilyInstance(unmarked, XYZ.Zero));
        StartAddin();

        var instances = JArray.Parse(Core.GetAllMIDInstancesData());

        Assert.Equal(new[] { p.ShelfA.Id, p.ShelfB.Id, p.Cupboard.Id }.Select(id => id.ToString()), instances.Select(i => (string)i["elementId"]));
        // releaseFamilyName ("Shelf") is read separately from the Revit family name.
        Assert.Equal(new[] { "Shelf_1|Shelf|var-1", "Shelf_1|Shelf|var-1", "Shelf_2|Shelf|var-2" },
            instances.Select(i => $"{i["familyName"]}|{i["releaseFamilyName"]}|{i["variantId"]}"));
        var first = instances[0];
        Assert.Equal("Casework|Level 1|3|2|LOD 300|hub-1",
            $"{first["category"]}|{first["levelName"]}|{first["releaseNumber"]}|{first["metadataVersion"]}|{first["representation"]}|{first["accessId"]}");
    }

    [Fact]
    public void SelectedMidInstance_GivesTheDataOfASelectionOfOneVariantOnly()
    {
        StartAddin();

        SelectedMidInstance.SelectMidInstance(p.ShelfA.Id.ToString(), uiDoc);
        Assert.Equal(new[] { p.ShelfA.Id }, uiDoc.Selection.GetElementIds());
        var selected = JObject.Parse(Core.GetSelectedRFAInstance());
        Assert.Equal((p.ShelfA.Id.ToString(), "var-1"), ((string)selected["elementId"], (string)selected["variantId"]));
        // Compared as an exact string, so property order matters.
        Assert.Equal("""{"familyName":"Shelf_1","categoryName":"Casework"}""", Core.GetSelectedRFACategoryAndFamily());

        uiDoc.Selection.SetElementIds(new[] { p.ShelfB.Id, p.ShelfA.Id });
        // Both selected instances share one variant; the first in selection order answers.
        Assert.Equal(p.ShelfB.Id.ToString(), (string)JObject.Parse(Core.GetSelectedRFAInstance())["elementId"]);
        uiDoc.Selection.SetElementIds(new[] { p.ShelfA.Id, p.Cupboard.Id });
        // Mixed variants give null.
        Assert.Null(Core.GetSelectedRFAInstance());

        // A plain instance throws and leaves the selection untouched.
        Assert.Throws<ArgumentException>(() => SelectedMidInstance.SelectMidInstance(p.Chair.Id.ToString(), uiDoc));
        Assert.Equal(new[] { p.ShelfA.Id, p.Cupboard.Id }, uiDoc.Selection.GetElementIds());
        uiDoc.Selection.SetElementIds(new[] { p.Chair.Id, p.ShelfA.Id, p.ShelfB.Id }); // a plain instance first
        // With false, every selected id comes back in selection order, the plain Chair included.
        Assert.Equal(new[] { p.Chair.Id, p.ShelfA.Id, p.ShelfB.Id }, SelectedMidInstance.GetIds(uiDoc, false));
    }

    [Fact]
    public void FamilyInstancesAndFamilyByName_DescribeTheProjectsFamilies()
    {
        StartAddin();

        // A null name returns every instance; IsMidInstance separates the plain Chair.
        var all = JArray.Parse(Core.GetAllFamilyInstances(null));
        Assert.Equal(new[] { "Shelf_1|Casework|Level 1|True", "Shelf_1|Casework|Level 1|True", "Shelf_2|Casework|Level 1|True", "Chair|Furniture|Level 1|False" },
            all.Select(i => $"{i["FamilyName"]}|{i["Category"]}|{i["LevelName"]}|{i["IsMidInstance"]}"));
        Assert.Equal(new[] { p.ShelfA.Id, p.ShelfB.Id }.Select(id => id.ToString()),
            JArray.Parse(Core.GetAllFamilyInstances("Shelf_1")).Select(i => (string)i["ElementId"]));

        var family = JObject.Parse(Core.GetFamilyByName("Shelf_2"));
        Assert.Equal("Shelf_2|Casework|Shelf_2|True", $"{family["FamilyName"]}|{family["Category"]}|{family["FamilyTypeNames"]![0]}|{family["IsMidFamily"]}");
        // An unknown family gives an empty string, not null.
        Assert.Equal(string.Empty, Core.GetFamilyByName("Sofa"));
    }

    [Fact]
    public async Task BimProperties_OfARelease_AreReadFromItsBcd_DownloadedOnceOverHttp()
    {
        // The second parameter has no name; it is derived from its typeId as "All Model
        // Manufacturer".
        await using var server = await LocalHttpServer.StartAsync(LocalHttpServer.Zip(("bcd.json",
            """{"family":{"parameters":[{"name":"Width","typeId":"autodesk.spec.aec:length-2.0.0"},{"typeId":"autodesk.revit.parameter:allModelManufacturer-1.0.0"}]}}""")));
        WebMessage Request(string id) => new() { Command = "GET_BIM_PROPERTIES", Payload = new { releaseId = id, signedUrl = server.BaseUrl + "/signed/bcd.zip" } };
        var service = new BIMPropertyService();
        // The service keeps BCDs under LocalApplicationData, which is $XDG_DATA_HOME here: the session's temp folder.
        var previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        // The old value is restored in finally so later tests see their usual folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", TempDir);
        try
        {
            var properties = await service.GetBIMPropertiesWebMessage(Request("rel-1"));
            var again = await service.GetBIMPropertiesWebMessage(Request("rel-1"));

            var expected = new[] { "Width|autodesk.spec.aec:length-2.0.0", "All Model Manufacturer|autodesk.revit.parameter:allModelManufacturer-1.0.0" };
            Assert.Equal(expected, properties.Select(b => $"{b.Name}|{b.TypeId}"));
            Assert.Equal(expected, again.Select(b => $"{b.Name}|{b.TypeId}"));
            // The second call reads the cached rel-1 folder instead of downloading again.
            Assert.Equal(1, server.Requests);
            Assert.True(File.Exists(Path.Combine(TempDir, "Autodesk", "MID", "Revit", "BCD", "rel-1", "bcd.json")));
            // A release id containing "../" gives an empty list and makes no request.
            Assert.Empty(await service.GetBIMPropertiesWebMessage(Request("../rel-2")));
            Assert.Equal(1, server.Requests);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previousDataHome);
        }
    }

    [Fact]
    public void DeleteInstances_RemovesOnlyTheElementsThatExist()
    {
        ExternalEventsService.Initialize();
        try
        {
            // The list mixes an existing MID instance, a number matching no element, a non-numeric
            // string and a plain instance. Only the two existing ones are removed, and the rest
            // fail nothing.
            ExternalEventsService.RaiseDeleteRevitElementsEvent(new List<string> { p.ShelfA.Id.ToString(), "987654321987", "shelf", p.Chair.Id.ToString() });
            // One handler ran in the idle turn.
            Assert.Equal(1, StandInHost.RunIdleTurn());
        }
        finally
        {
            // Events are disposed in finally so later tests can initialize them again.
            ExternalEventsService.DisposeAllEvents();
        }

        Assert.Equal(new[] { false, true, true, false }, new Element[] { p.ShelfA, p.ShelfB, p.Cupboard, p.Chair }.Select(e => p.Doc.Contains(e.Id)));
        Assert.False(p.Doc.IsModifiable);
    }

    [Fact]
    public void FindInProjectBrowser_SelectsTheFamilyAndExpandsItsParentsInTheBrowsersTree()
    {
        // The pane must exist before activation to receive the tree.
        using var pane = new ProjectBrowserPane(StandInHost.UIApplication);
        StandInHost.UIApplication.ActivateView(p.Doc.AddElement(new View { Name = "Level 1" }));
        var service = ProjectBrowserService.Instance;
        Assert.True(service.IsProjectBrowserAddinEnabled());

        service.FindAndSelect(new FindInProjectBrowserPayload { Category = "Casework", FamilyName = "Shelf_2" }, p.Doc);

        var items = JArray.Parse(pane.Transmitter.getAllTreeItemData());
        // With a parent, matches the item whose data equals that parent's id. Both the family and
        // its type are titled "Shelf_2".
        int Node(string title, string parent = null) => items.Single(i => (string)i["title"] == title
            && (parent == null || i.Value<int>("data") == Node(parent))).Value<int>("id");
        var shelf2 = Node("Shelf_2", "Casework"); // the family, not its type of the same name
        var status = JObject.Parse(pane.Transmitter.getTreeStatusData());
        Assert.Equal(new[] { shelf2 }, status["Selections"]!.ToObject<int[]>());
        Assert.Equal(new[] { shelf2 }, status["ActiveItems"]!.ToObject<int[]>());
        // Ancestors are expanded from the top down.
        Assert.Equal(new[] { Node("Families"), Node("Casework") }, status["ExpandedItems"]!.ToObject<int[]>());
        Assert.Equal(9, (int)JObject.Parse(pane.Transmitter.getTabInfo())["activeTabType"]!);
        // One ProjectBrowserChanged comes from activation; find adds another and then
        // FocusChanged.
        Assert.Equal(new[] { "ProjectBrowserChanged", "ProjectBrowserChanged", "FocusChanged" },
            pane.Browser.PostedWebMessages.Select(m => (string)JObject.Parse(m)["EventType"]));

        service.FindAndSelect(new FindInProjectBrowserPayload { Category = "Casework", FamilyName = "Sofa" }, p.Doc);
        // An unknown family posts nothing more.
        Assert.Equal(3, pane.Browser.PostedWebMessages.Count);
    }
}
