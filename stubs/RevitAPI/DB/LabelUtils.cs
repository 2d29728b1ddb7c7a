// Stand-in for Revit's LabelUtils and the kind tests of Forge type ids (SpecUtils.IsSpec, UnitUtils.IsUnit,
// ParameterUtils.IsBuiltInGroup). A label is the id's own name in words: "autodesk.spec.aec:length-2.0.0" is "Length",
// "autodesk.revit.parameter:allModelManufacturer-1.0.0" is "All Model Manufacturer"; Revit's translated labels are not here.
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    public static partial class LabelUtils
    {
        public static string GetLabelForBuiltInParameter(ForgeTypeId parameterTypeId) => Label(parameterTypeId);
        public static string GetLabelForSpec(ForgeTypeId specTypeId) => Label(specTypeId);
        public static string GetLabelForUnit(ForgeTypeId unitTypeId) => Label(unitTypeId);
        public static string GetLabelForGroup(ForgeTypeId groupTypeId) => Label(groupTypeId);

        private static string Label(ForgeTypeId typeId)
        {
            if (typeId is null || typeId.Empty())
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type id is empty.");
            var name = typeId.Unversioned.Substring(typeId.Unversioned.LastIndexOf(':') + 1);
            name = name.Substring(name.LastIndexOf('.') + 1);
            var words = Regex.Split(name, @"(?<=[a-z0-9])(?=[A-Z])");
            return string.Join(" ", words.Where(w => w.Length > 0).Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));
        }
    }

    public static partial class SpecUtils
    {
        /// <summary>A spec id: "autodesk.spec..." (measurable, text, yes/no, references...).</summary>
        public static bool IsSpec(ForgeTypeId specTypeId) => specTypeId != null && specTypeId.TypeId.StartsWith("autodesk.spec", StringComparison.Ordinal);
    }

    public static partial class UnitUtils
    {
        public static bool IsUnit(ForgeTypeId unitTypeId) => unitTypeId != null && unitTypeId.TypeId.StartsWith("autodesk.unit.unit:", StringComparison.Ordinal);
    }

    public static partial class ParameterUtils
    {
        public static bool IsBuiltInGroup(ForgeTypeId groupTypeId) => groupTypeId != null && groupTypeId.TypeId.StartsWith("autodesk.parameter.group:", StringComparison.Ordinal);
    }
}
