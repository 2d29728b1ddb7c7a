// Stand-in for MID.AddIn.Common.AddinType (MID.AddIn.Common library): which host an add-in installer is for.
namespace MID.AddIn.Common
{
    public enum AddinType
    {
        Revit
    }
}
