/*
 * Checks whether Revit elements or stored instance records belong to one MID variant and
 * representation. Used as a Revit selection filter, an instance admits only family instances whose
 * type is flagged as a MID element and whose variant id and representation match the constructor's
 * values. The static AllowElements overloads instead check that a whole collection shares one
 * variant id and representation, with the first qualifying item setting the pair. The
 * representation comes from the model state value when there is one, and otherwise from the
 * representation value.
 */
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

        /// <summary>
        /// With no arguments the variant id stays empty, so AllowElement rejects every element.
        /// </summary>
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

            var midElementParameters = fi?.Symbol?.GetParameters("MID/isMIDElement");
            // The type must have exactly one isMIDElement parameter, and its value must be 1. A
            // type without that parameter, or with more than one, is rejected.
            if (midElementParameters.Count != 1 || midElementParameters.First().AsInteger() != 1)
                return false;

            var variantIdParameter = fi.Symbol.LookupParameter("MID/variantId")?.AsValueString();
            // Model state takes precedence. The representation parameter is read only when the
            // model state parameter is missing or yields null.
            var representationParameter = fi.Symbol.LookupParameter("MID/modelState")?.AsValueString() ?? fi.Symbol.LookupParameter("MID/representation")?.AsValueString();

            return variantIdParameter == _variantId && representationParameter == _representation;
        }

        /// <summary>
        /// A non-family instance, or a MID instance without a variant id, fails the whole set.
        /// Family instances not flagged as MID are skipped. An empty set passes.
        /// </summary>
        public static bool AllowElements(IEnumerable<Element> elements)
        {
            string firstVariantId = null;
            string firstRepresentation = null;

            var elementsList = elements.ToList();
            for (int i = 0; i < elementsList.Count; i++)
            {
                if (elementsList[i] is not FamilyInstance fi)
                    return false;

                var midElementParameters = fi?.Symbol?.GetParameters("MID/isMIDElement");
                if (midElementParameters.Count != 1 || midElementParameters.First().AsInteger() != 1)
                    continue;

                var variantIdParameter = fi.Symbol.LookupParameter("MID/variantId")?.AsValueString();
                var representationParameter = fi.Symbol.LookupParameter("MID/modelState")?.AsValueString() ?? fi.Symbol.LookupParameter("MID/representation")?.AsValueString();

                if (variantIdParameter != null)
                {
                    // The first MID instance with a variant id fixes the pair that every later
                    // instance must match. For example, variant A with model state X followed by
                    // variant A with model state Y returns false.
                    if (firstVariantId == null)
                    {
                        firstVariantId = variantIdParameter;
                        firstRepresentation = representationParameter;
                    }

                    var isSameMID = firstVariantId == variantIdParameter && firstRepresentation == representationParameter;
                    if (!isSameMID)
                        return false;
                }
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Each record is compared against the first one. An empty list returns true.
        /// </summary>
        public static bool AllowElements(IEnumerable<MidInstanceData> instanceDatas)
        {
            string firstVariantId = string.Empty;
            string firstRepresentation = null;

            var instanceDatasList = instanceDatas.ToList();
            for (int i = 0; i < instanceDatasList.Count; i++)
            {
                var dataInfo = instanceDatasList[i];
                var representationParameter = dataInfo.ModelState == null ? dataInfo.Representation : dataInfo.ModelState;

                if (i == 0)
                {
                    firstVariantId = dataInfo.VariantId;
                    firstRepresentation = representationParameter;
                }

                if (firstVariantId != dataInfo.VariantId || firstRepresentation != representationParameter)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Sub-element references are always refused.
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
