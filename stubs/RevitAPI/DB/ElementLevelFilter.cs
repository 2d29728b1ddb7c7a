// Stand-in for Revit's ElementLevelFilter: passes the elements associated with a level (Element.LevelId).
namespace Autodesk.Revit.DB
{
    public partial class ElementLevelFilter : ElementFilter
    {
        public ElementLevelFilter(ElementId levelId) : this(levelId, false) { }

        public ElementLevelFilter(ElementId levelId, bool inverted)
        {
            LevelId = levelId;
            Inverted = inverted;
        }

        public ElementId LevelId { get; }

        /// <summary>
        /// Ignores Inverted, unlike Revit, whose inverted filter passes the elements not on the
        /// level.
        /// </summary>
        internal override bool Passes(Element element) => element.LevelId == LevelId;
    }
}
