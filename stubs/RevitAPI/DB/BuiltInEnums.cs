// Stand-in for Revit's BuiltInCategory and BuiltInParameter enums: the values the project names.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory : long
    {
        INVALID = -1,
    }

    public enum BuiltInParameter : long
    {
        INVALID = -1,
    }
}
