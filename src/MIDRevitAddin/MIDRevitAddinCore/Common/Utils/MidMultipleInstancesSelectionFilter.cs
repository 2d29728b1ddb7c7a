using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using MIDRevitAddin.Utils;
using System.Collections.Generic;
using System.Linq;

namespace MIDRevitAddinCore.Common.Utils
{
    class MidMultipleInstancesSelectionFilter : ISelectionFilter
    {
        readonly string _variantId = string.Empty;
        readonly string _representation = string.Empty;

        public MidMultipleInstancesSelectionFilter()
        {

        }

        public MidMultipleInstancesSelectionFilter(string variantId, string representation)
        {
            _variantId = variantId;
            _representation = representation;
        }

        public bool AllowElement(Element element)
        {
            if (string.IsNullOrEmpty(_variantId))
                return false;

            if (element is not FamilyInstance fi)
                return false;

            var pMIDElement = fi?.Symbol?.GetParameters("MID/isMIDElement");
            if (pMIDElement.Count != 1 || pMIDElement.First().AsInteger() != 1)
                return false;

            var variantIdParameter = fi.Symbol.LookupParameter("MID/variantId")?.AsValueString();
            var representationParameter = fi.Symbol.LookupParameter("MID/modelState")?.AsValueString() ?? fi.Symbol.LookupParameter("MID/representation")?.AsValueString();

            return variantIdParameter == _variantId && representationParameter == _representation;
        }

        public static bool AllowElements(IEnumerable<Element> elements)
        {
            string tempVariantId = null;
            string tempRepresentation = null;

            var elementsList = elements.ToList();
            for (int i = 0; i < elementsList.Count; i++)
            {
                if (elementsList[i] is not FamilyInstance fi)
                    return false;

                var pMIDElement = fi?.Symbol?.GetParameters("MID/isMIDElement");
                if (pMIDElement.Count != 1 || pMIDElement.First().AsInteger() != 1)
                    continue;

                var variantIdParameter = fi.Symbol.LookupParameter("MID/variantId")?.AsValueString();
                var representationParameter = fi.Symbol.LookupParameter("MID/modelState")?.AsValueString() ?? fi.Symbol.LookupParameter("MID/representation")?.AsValueString();

                if (variantIdParameter != null)
                {
                    if (tempVariantId == null)
                    {
                        tempVariantId = variantIdParameter;
                        tempRepresentation = representationParameter;
                    }

                    var isSameMID = tempVariantId == variantIdParameter && tempRepresentation == representationParameter;
                    if (!isSameMID)
                        return false;
                }
                else
                    return false;
            }

            return true;
        }

        public static bool AllowElements(IEnumerable<MidInstanceData> instanceDatas)
        {
            string tempVariantId = string.Empty;
            string tempRepresentation = null;

            var instanceDatasList = instanceDatas.ToList();
            for (int i = 0; i < instanceDatasList.Count; i++)
            {
                var dataInfo = instanceDatasList[i];
                var representationParameter = dataInfo.ModelState == null ? dataInfo.Representation : dataInfo.ModelState;

                if (i == 0)
                {
                    tempVariantId = dataInfo.VariantId;
                    tempRepresentation = representationParameter;
                }

                if (tempVariantId != dataInfo.VariantId || tempRepresentation != representationParameter)
                {
                    return false;
                }
            }

            return true;
        }
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
