// Stand-in for Revit's Application members about files: family templates (the stand-in's own placeholders, shipped
// beside RevitAPI.dll under "Family Templates"), new family documents, opening family files, the creation factory.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        /// <summary>The stand-in's family templates folder (English).</summary>
        public string FamilyTemplatePath { get; set; } =
            System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Application).Assembly.Location) ?? string.Empty, "Family Templates", "English");

        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();

        /// <summary>A new, unsaved family document from a template file.</summary>
        public Document NewFamilyDocument(string templateFileName)
        {
            if (!System.IO.File.Exists(templateFileName))
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The template '{templateFileName}' does not exist.");
            var document = Document.FromFamilyFile(this, FamilyFile.Read(templateFileName));
            document.Title = "Family1";
            return Open(document);
        }

        /// <summary>Opens a family file (the stand-in's family JSON).</summary>
        public Document OpenDocumentFile(string fileName)
        {
            if (!System.IO.File.Exists(fileName))
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The file '{fileName}' does not exist.");
            var document = Document.FromFamilyFile(this, FamilyFile.Read(fileName));
            document.SetFamilyFileName(fileName);
            return Open(document);
        }
    }
}
