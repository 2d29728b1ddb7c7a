// Stand-in for Revit's Autodesk.Revit.ApplicationServices.Application and ControlledApplication.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public string VersionNumber => "2026";
        public string Language => "English_USA";

        /// <summary>The documents open in this session.</summary>
        public List<Document> OpenDocuments { get; } = new List<Document>();

        public Document NewProjectDocument(string templateFileName) => Open(new Document(this) { Title = "Project1" });

        internal Document Open(Document document) { OpenDocuments.Add(document); return document; }
    }

    public partial class ControlledApplication
    {
        public ControlledApplication(Application application) { Application = application; }
        internal Application Application { get; }
        public string VersionNumber => Application.VersionNumber;
    }
}
