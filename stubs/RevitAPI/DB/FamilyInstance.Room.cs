// Stand-in for Revit's FamilyInstance.Room and the Room element (Autodesk.Revit.DB.Architecture): the room an
// instance stands in, as the host sets it (the stand-in computes no room boundaries).
namespace Autodesk.Revit.DB
{
    public partial class FamilyInstance
    {
        public Architecture.Room Room { get; set; }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Room : Element
    {
        public string Number { get; set; } = string.Empty;
    }
}
