using Autodesk.Revit.DB;
using System;

namespace Autodesk.BIMContent.Revit.Core.Utils
{
    internal static class CoreUtils
    {
        /// <summary>
        /// Compares two Revit parameter TypeId values, ignoring the version suffix.
        /// For example, "spec.bool-1.0.0" and "spec.bool-2.0.0" are considered equal.
        /// </summary>
        /// <param name="bcdParameterTypeId">The TypeId from BCD parameter (e.g., "spec.bool-1.0.0")</param>
        /// <param name="revitParameterTypeId">The TypeId from Revit parameter (e.g., "spec.bool-2.0.0")</param>
        /// <returns>True if the base TypeId (without version) matches, false otherwise</returns>
        public static bool CompareTypeIdWithoutVersion(string bcdParameterTypeId, string revitParameterTypeId)
        {
            // Returns false when either side is null or empty, even when both are.
            if (string.IsNullOrEmpty(bcdParameterTypeId) || string.IsNullOrEmpty(revitParameterTypeId))
                return false;

            // Extract the base TypeId without version by keeping everything before the first '-'
            var bcdBaseTypeId = bcdParameterTypeId.Split('-')[0];
            var revitBaseTypeId = revitParameterTypeId.Split('-')[0];

            // An id without '-' is compared whole, so "spec.bool" equals "spec.bool-2.0.0".
            return bcdBaseTypeId == revitBaseTypeId;
        }

        /// <summary>
        /// Gets the ParameterTypeId for a Revit Parameter.
        /// </summary>
        /// <param name="parameter">The Revit Parameter</param>
        /// <returns>The ParameterTypeId as a string, or null if it cannot be determined</returns>
        public static string GetParameterTypeId(Parameter parameter)
        {
            // Only built-in parameters get a type id. Null or any other parameter gives null.
            if (parameter == null || !ParameterUtils.IsBuiltInParameter(parameter.Id))
                return null;

            // A built-in parameter's element id value is its BuiltInParameter enum value, so the
            // cast maps id to enum.
            return ParameterUtils.GetParameterTypeId((BuiltInParameter)Enum.ToObject(typeof(BuiltInParameter), parameter.Id.Value)).TypeId;
        }

        /// <summary>
        /// Gets the ParameterTypeId for a Revit FamilyParameter.
        /// </summary>
        /// <param name="parameter">The Revit FamilyParameter</param>
        /// <returns>The ParameterTypeId as a string, or null if it cannot be determined</returns>
        public static string GetParameterTypeId(FamilyParameter parameter)
        {
            // Same rule as the Parameter overload: null unless the family parameter is built-in.
            if (parameter == null || !ParameterUtils.IsBuiltInParameter(parameter.Id))
                return null;

            return ParameterUtils.GetParameterTypeId((BuiltInParameter)Enum.ToObject(typeof(BuiltInParameter), parameter.Id.Value)).TypeId;
        }
    }
}
