// Stand-in for Revit's views: View, View3D, ViewPlan, ViewFamilyType, and their type enums.
namespace Autodesk.Revit.DB
{
    public enum ViewType { Undefined = 0, FloorPlan = 1, CeilingPlan = 2, Elevation = 3, ThreeD = 4 }

    public enum ViewFamily { Invalid, FloorPlan, CeilingPlan }

    public partial class View : Element
    {
        public ViewType ViewType { get; internal set; }
        public bool IsTemplate { get; internal set; }
    }

    public partial class View3D : View
    {
        public View3D() { ViewType = ViewType.ThreeD; }
    }

    public partial class ViewPlan : View
    {
        public ViewPlan() { ViewType = ViewType.FloorPlan; }

        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            var type = document.GetElement(viewFamilyTypeId) as ViewFamilyType
                       ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The view family type is not in the document.");
            var level = document.GetElement(levelId) as Level
                        ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The level is not in the document.");
            // A non-plan family type yields a floor plan here, whereas Revit throws.
            var plan = new ViewPlan { ViewType = type.ViewFamily == ViewFamily.CeilingPlan ? ViewType.CeilingPlan : ViewType.FloorPlan, LevelId = levelId, Name = level.Name };
            return document.AddElement(plan);
        }
    }

    public partial class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; internal set; }
    }
}
