using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using ProjectBrowser;

namespace MIDRevitAddin.Tests.Browser;

/// <summary>003's observer and transmitter on the Revit stand-in (the WPF page and its browser can't run here).</summary>
[Collection(RevitSessionCollection.Name)]
public class ProjectBrowserTests : RevitSession
{
    /// <summary>
    /// Keeps each HandleEvent argument array in arrival order. Tests read them by position: [0] is
    /// the event kind, then the items, status and tabs JSON strings, plus a flag at [3].
    /// </summary>
    private sealed class Recorder : IEventObserver
    {
        public Guid Id { get; } = Guid.NewGuid();
        public List<object[]> Events { get; } = new();
        public void HandleEvent(params object[] parameters) => Events.Add(parameters);
    }

    private readonly ProjectBrowserPane pane;
    private readonly Recorder recorder = new();
    private readonly Document doc;
    private readonly View view;
    private readonly Family family;

    /// <summary>
    /// The pane must exist before OnStartup, which is handed the pane's UIControlledApplication.
    /// The recorder joins before any view is activated, so the first dataChanged is caught.
    /// </summary>
    public ProjectBrowserTests()
    {
        pane = new ProjectBrowserPane(StandInHost.UIApplication);
        new ProjectBrowser.Application().OnStartup(pane.UIControlledApplication);
        EventDispatcher.Instance.AddObserver(recorder);

        doc = App.NewProjectDocument("");
        view = doc.AddElement(new View { Name = "Level 1" });
        family = doc.AddElement(new Family { Name = "Single-Flush", FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_Doors) });
        doc.AddElement(new FamilySymbol(family) { Name = "0915 x 2134mm" });
    }

    /// <summary>
    /// The dispatcher is a shared instance. Without removal, this recorder would keep collecting
    /// events from later tests.
    /// </summary>
    public override void Dispose()
    {
        EventDispatcher.Instance.RemoveObserver(recorder);
        pane.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Payloads travel as strings; the cast throws if an event carries anything else.
    /// </summary>
    private static JArray Items(object json) => JArray.Parse((string)json);

    /// <summary>
    /// Single throws on zero or duplicate titles, so titles used here must be unique in the tree.
    /// </summary>
    private static int IdOf(JArray items, string title) => items.Single(i => (string)i["title"] == title).Value<int>("id");

    [Fact]
    public void ActivatingAViewOfAnotherDocumentSendsItsTreeStatusAndTabs()
    {
        StandInHost.UIApplication.ActivateView(view);

        var e = Assert.Single(recorder.Events);
        Assert.Equal(EventConstants.dataChanged, e[0]);
        // The flag is true after a view activation and false after a document change (the next
        // test).
        Assert.True((bool)e[3]);
        var items = Items(e[1]);
        // the root (the document) is left out; Families -> Doors -> family -> type hang by their parents' ids
        Assert.DoesNotContain(items, i => (string)i["title"] == doc.Title);
        int families = IdOf(items, "Families"), doors = IdOf(items, "Doors"), single = IdOf(items, "Single-Flush");
        Assert.Equal(families, items.Single(i => (string)i["title"] == "Doors").Value<int>("data"));
        Assert.Equal(doors, items.Single(i => (string)i["title"] == "Single-Flush").Value<int>("data"));
        Assert.Equal(single, items.Single(i => (string)i["title"] == "0915 x 2134mm").Value<int>("data"));

        var status = JObject.Parse((string)e[2]);
        Assert.Equal(new[] { IdOf(items, "Level 1") }, status["ActiveItems"].ToObject<int[]>());
        Assert.True((bool)status["ShouldScroll"]);
        // 0 after activation, -1 after a document change.
        Assert.Equal(0, (int)status["FirstVisibleIndex"]);
        var tabs = JObject.Parse((string)e[4]);
        Assert.Contains(9, tabs["visibleTabTypes"].ToObject<int[]>());
        Assert.Equal(tabs["visibleTabTypes"].Count(), tabs["firstVisIndexes"].Count());

        // the page is told, and pulls what was pushed
        Assert.Equal("ProjectBrowserChanged", (string)JObject.Parse(Assert.Single(pane.Browser.PostedWebMessages))["EventType"]);
        Assert.True((bool)JObject.Parse(pane.Browser.PostedWebMessages[0])["IsViewChange"]);
        Assert.Equal(e[1], pane.Transmitter.getAllTreeItemData());
        Assert.Equal(e[2], pane.Transmitter.getTreeStatusData());
        Assert.Equal(e[4], pane.Transmitter.getTabInfo());

        // another view of the same document sends nothing new
        StandInHost.UIApplication.ActivateView(doc.AddElement(new View { Name = "Level 2" }));
        // Still one event: switching views within the same document adds none.
        Assert.Single(recorder.Events);
    }

    [Fact]
    public void ChangesToTheDocumentSendNewItemsAndStatusChangesOnlyTheStatus()
    {
        StandInHost.UIApplication.ActivateView(view);
        var added = doc.AddElement(new FamilySymbol(family) { Name = "0813 x 2134mm" });
        App.RaiseDocumentChanged(doc, new[] { added.Id }, null, null);

        // The activation event comes first; the change's event is the newest.
        var changed = recorder.Events.Last();
        Assert.Equal(EventConstants.dataChanged, changed[0]);
        Assert.False((bool)changed[3]);
        Assert.Contains(Items(changed[1]), i => (string)i["title"] == "0813 x 2134mm");
        Assert.Equal(-1, (int)JObject.Parse((string)changed[2])["FirstVisibleIndex"]);
        Assert.Equal(changed[1], pane.Transmitter.getAllTreeItemData());

        App.RaiseProjectBrowserDataChanged(true, true);
        var status = recorder.Events.Last();
        // Exactly three values, and the status event carries no items. The transmitter keeps
        // answering the items of the last dataChanged.
        Assert.Equal(new object[] { EventConstants.statusChanged, status[1], status[2] }, status);
        Assert.True((bool)JObject.Parse((string)status[1])["ShouldScroll"]);
        Assert.Equal(changed[1], pane.Transmitter.getAllTreeItemData());
        Assert.Equal(status[1], pane.Transmitter.getTreeStatusData());
    }
}
