// Stand-in for Revit's views: View, View3D, ViewPlan, ViewFamilyType, and their type enums.
namespace Autodesk.Revit.DB
{
    public enum ViewType { Undefined = 0, FloorPlan = 1, EngineeringPlan = 115, AreaPlan = 116, CeilingPlan = 2, Elevation = 3, Section = 117, Detail = 118, ThreeD = 4, Schedule = 5, DraftingView = 10, DrawingSheet = 6, Legend = 11, Report = 8, ProjectBrowser = 7, SystemBrowser = 12, Walkthrough = 125, Rendering = 121, Internal = 214 }

    public enum ViewFamily { Invalid, ThreeDimensional, Walkthrough, ImageView, Schedule, CostReport, QuantityReport, Drafting, FloorPlan, CeilingPlan, AreaPlan, Elevation, Section, Detail, Legend, StructuralPlan, Sheet }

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
            var plan = new ViewPlan { ViewType = type.ViewFamily == ViewFamily.CeilingPlan ? ViewType.CeilingPlan : ViewType.FloorPlan, LevelId = levelId, Name = level.Name };
            return document.AddElement(plan);
        }
    }

    public partial class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; internal set; }
    }
}
