using System.Reflection;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using MIDRevitAddin.WebView;
using Newtonsoft.Json.Linq;

namespace MIDRevitAddin.Tests.Addin006;

[Collection(RevitSessionCollection.Name)]
public class RevitAddinCoreTests
{
    [Fact]
    public void JavaScriptApiCore_ReadsTheActiveDocumentThroughMidApplication()
    {
        var application = new Autodesk.Revit.ApplicationServices.Application();
        var document = application.NewProjectDocument(null);
        document.Title = "Tower";
        document.PathName = Path.Combine(Path.GetTempPath(), "Tower.rvt");
        new UIApplication(application).ActiveUIDocument = new UIDocument(document);

        // Revit's start, as far as it runs without the WPF ribbon: the add-in is the instance and Revit is initialized.
        var midApplication = new MidApplication();
        var instance = typeof(MidApplication).GetProperty(nameof(MidApplication.Instance))!;
        var previous = instance.GetValue(null);
        instance.SetValue(null, midApplication);
        try
        {
            typeof(MidApplication).GetMethod("ControlledApplication_ApplicationInitialized", BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(midApplication, new object[] { application, new ApplicationInitializedEventArgs() });

            var info = JObject.Parse(new RevitAddinCore(hostWindow: null).GetActiveDocumentInfo());

            Assert.Equal("Tower", (string)info["title"]);
            Assert.Equal(document.PathName, (string)info["path"]);
        }
        finally
        {
            instance.SetValue(null, previous);
        }
    }
}
