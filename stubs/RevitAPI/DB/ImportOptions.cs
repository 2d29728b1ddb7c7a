// Stand-in for Revit's CAD import: STEP/DWG import options and Document.Import, which gives an ImportInstance with a
// placeholder solid (STEP) or placeholder lines (DWG) - no CAD parsing.
namespace Autodesk.Revit.DB
{
    public enum ImportColorMode { BlackAndWhite, Preserved }
    public enum ImportUnit { Default }
    public enum ImportPlacement { Centered, Origin }

    public abstract partial class BaseImportOptions
    {
        public ImportPlacement Placement { get; set; } = ImportPlacement.Centered;
        public ImportUnit Unit { get; set; } = ImportUnit.Default;
    }

    public partial class STEPImportOptions : BaseImportOptions { }

    public partial class DWGImportOptions : BaseImportOptions
    {
        public ImportColorMode ColorMode { get; set; } = ImportColorMode.Preserved;
        public bool OrientToView { get; set; } = true;
        public bool VisibleLayersOnly { get; set; }
    }

    public partial class Document
    {
        /// <summary>Imports a STEP file as a solid placeholder.</summary>
        public ElementId Import(string file, STEPImportOptions options, View pDBView) => ImportFile(file, false, pDBView).Id;

        /// <summary>Imports a DWG file as a sketch placeholder.</summary>
        public bool Import(string file, DWGImportOptions options, View pDBView, out ElementId elementId)
        {
            elementId = ImportFile(file, true, pDBView).Id;
            return true;
        }

        private ImportInstance ImportFile(string file, bool isSketch, View view)
        {
            if (!System.IO.File.Exists(file))
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The file '{file}' does not exist.");
            var instance = new ImportInstance { SourcePath = file, IsSketch = isSketch, Name = System.IO.Path.GetFileName(file), Pinned = isSketch };
            if (IsFamilyDocument)
                GenericForm.AddFamilyGeometryParameters(instance);
            return AddElement(instance);
        }
    }
}
