// Stand-in for Revit's IFamilyLoadOptions and FamilySource: what to do when a loaded family already exists in the target.
namespace Autodesk.Revit.DB
{
    public enum FamilySource { Project, Family }

    public interface IFamilyLoadOptions
    {
        bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues);
    }
}
