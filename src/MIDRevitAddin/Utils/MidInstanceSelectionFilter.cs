/*
 * Revit selection filter that lets users pick only family instances whose type has
 * MID/isMIDElement set to 1; IsValidMidInstance is the shared check.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace MIDRevitAddin.Utils
{
    public class MidInstanceSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element element)
        {
            return IsValidMidInstance(element);
        }

        /// <summary>
        /// Rejecting every reference keeps picking limited to whole elements.
        /// </summary>
        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }

        public static bool IsValidMidInstance(Element element)
        {
            return element is FamilyInstance fi && fi.Symbol.LookupParameter("MID/isMIDElement")?.AsInteger() == 1;
        }
    }
}
