/*
 * Converts Revit family parameter values to and from strings, using the family document's
 * FamilyManager. Reading goes through GetAllParameters or GetAllFamilyTypesWithParameters into
 * ConvertParameterToDto. That method asks DetermineParameterValueAndUnit for a value text, a unit
 * label and optional choices, picked by the parameter's data type spec. Writing goes through
 * UpdateParameters and UpdateSingleParameter into SetParameterValue, which tests the same specs in
 * the same order and parses text back with TryParseDouble or ResolveReferenceElementIdByName. Both
 * paths share FamilyManager.CurrentType: every read and every Set acts on whichever type is
 * current at that moment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using MID.AddIn.Common.Logger;
using MIDRevitAddin.DTO;

namespace MIDRevitAddinCore.Common.Utils
{
    /// <summary>
    /// Holds no fields; all state lives on the document's FamilyManager, so the type a call reads
    /// from or writes to is whatever type is current when it runs.
    /// </summary>
    public static class FamilyParameterService
    {
        /// <summary>
        /// Get all family parameters from the current family
        /// </summary>
        public static FamilyParameterDto[] GetAllParameters(Document document)
        {
            // Both checks throw instead of returning an empty array, because every value read
            // below goes through CurrentType.
            var familyManager = document.FamilyManager ?? throw new InvalidOperationException("FamilyManager is null.");
            if (familyManager.CurrentType is null) throw new InvalidOperationException("FamilyManager CurrentType is null.");

            // Ensure project units are initialized before converting parameter values
            document.GetUnits();

            var parameters = new List<FamilyParameterDto>();

            // Every family parameter is visited, but only those passing IsParameterSupported (not
            // read-only, not formula-driven) and having a value in the current type reach the
            // result.
            foreach (FamilyParameter param in familyManager.Parameters)
            {
                if (!IsParameterSupported(param)) continue;

                // The try wraps each parameter separately. A parameter whose spec or storage type
                // the converter rejects is logged and dropped, while the remaining parameters are
                // still returned.
                try
                {
                    // A parameter with no value for the current type is skipped with a warning
                    // rather than returned with an empty Value.
                    if (!familyManager.CurrentType.HasValue(param))
                    {
                        Logger.Warn($"Skipping parameter '{param.Definition.Name}' as it has no value for the current type.");
                        continue;
                    }
                    var paramDto = ConvertParameterToDto(param, familyManager, document);
                    if (paramDto != null)
                    {
                        parameters.Add(paramDto);
                    }
                }
                catch (Exception ex)
                {
                    // Swallowing here means the caller gets no signal beyond the log that a
                    // parameter was left out.
                    Logger.Error("Failed to convert family parameter", ex);
                }
            }
            // Order follows the FamilyManager.Parameters enumeration; nothing is sorted.
            return parameters.ToArray();
        }

        /// <summary>
        /// Get all family types and their parameter values for specific parameters
        /// </summary>
        public static FamilyTypeDto[] GetAllFamilyTypesWithParameters(Document document, string[] parameterNames)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (!document.IsFamilyDocument) throw new ArgumentException("Document must be a family document", nameof(document));
            // At least one name is required; an empty array is rejected rather than treated as "no
            // parameters".
            if (parameterNames == null || parameterNames.Length == 0) throw new ArgumentException("Parameter names cannot be null or empty", nameof(parameterNames));

            var familyManager = document.FamilyManager;
            if (familyManager == null) throw new InvalidOperationException("FamilyManager is null");
            // Captured before the loop changes CurrentType, so IsActive marks the type that was
            // current on entry. With no current type this is null and no entry is marked active.
            var currentTypeName = familyManager.CurrentType?.Name;

            // Ensure project units are initialized before converting parameter values
            document.GetUnits();
            var familyTypes = new List<FamilyTypeDto>();

            // Store the current type to restore later
            FamilyType originalType = familyManager.CurrentType;

            // The finally puts the original type back even when a conversion throws. Unlike
            // GetAllParameters there is no per-parameter catch, so one unconvertible parameter
            // aborts the whole call after the restore.
            try
            {
                // Iterate through all family types
                foreach (FamilyType type in familyManager.Types)
                {
                    // Set the current type to get parameter values for this type
                    familyManager.CurrentType = type;

                    // Built fresh for each type so values read under one CurrentType never mix
                    // with another's.
                    var typeParameters = new List<FamilyParameterDto>();

                    // Get values for specific parameters
                    foreach (string paramName in parameterNames)
                    {
                        // Names are resolved in parameterNames order. A name with no matching
                        // parameter is skipped silently, and a repeated name yields the same
                        // parameter twice. IsParameterSupported is not applied, so read-only and
                        // formula-driven parameters are included here.
                        FamilyParameter param = familyManager.get_Parameter(paramName);
                        if (param != null)
                        {
                            var paramDto = ConvertParameterToDto(param, familyManager, document);
                            if (paramDto != null)
                            {
                                typeParameters.Add(paramDto);
                            }
                        }
                    }

                    // Example: types 'A' and 'B', with 'B' current on entry and names ['Width'],
                    // produce two entries. Each holds one Width DTO read while that type was
                    // current, and IsActive is true only for 'B'.
                    familyTypes.Add(new FamilyTypeDto
                    {
                        TypeName = type.Name,
                        IsActive = type.Name == currentTypeName,
                        Parameters = typeParameters.ToArray()
                    });
                }

                return familyTypes.ToArray();
            }
            finally
            {
                // Restore the original type
                if (originalType != null)
                {
                    // Skipped when no type was current on entry, in which case the last iterated
                    // type stays current.
                    familyManager.CurrentType = originalType;
                }
            }
        }

        /// <summary>
        /// Update single family type parameter with value
        /// </summary>
        public static void UpdateParameters(
            Document document,
            FamilyParameterDto[] parameterUpdates,
            string? typeName = null)
        {

            // Rejects a null document, a project document and an empty update list before
            // FamilyManager is touched.
            if (document == null) throw new ArgumentNullException("Document cannot be null");
            if (!document.IsFamilyDocument) throw new ArgumentException("Document must be a family document");
            if (parameterUpdates == null || parameterUpdates.Length == 0) throw new ArgumentException("Parameter updates cannot be null or empty");

            var familyManager = document.FamilyManager ?? throw new InvalidOperationException("FamilyManager is null.");
            // Stays null when no type name is given; then every update is written to whichever
            // type is already current.
            FamilyType? targetType = null;

            // If typeName is specified, find and set the target family type
            if (!string.IsNullOrEmpty(typeName))
            {
                // The lookup is exact and case-sensitive, and an unknown name throws before any
                // value is written. After a successful switch the target type remains current when
                // this method returns, since nothing here restores the previous one.
                targetType = FindFamilyTypeByName(familyManager, typeName!);
                if (targetType == null)
                    throw new InvalidOperationException($"Type '{typeName}' does not exist in the family.");
                familyManager.CurrentType = targetType;
            }

            // Updates are applied in array order and the loop stops at the first failure. Earlier
            // entries have already been passed to FamilyManager.Set when the wrapped exception,
            // naming the failing parameter, is thrown.
            foreach (var parameterUpdate in parameterUpdates)
            {
                try
                {
                    UpdateSingleParameter(familyManager, parameterUpdate, document);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException($"Failed to update family parameter '{parameterUpdate.Name}'", ex);
                }
            }
        }

        /// <summary>
        /// Find family type by name
        /// </summary>
        private static FamilyType? FindFamilyTypeByName(FamilyManager? familyManager, string typeName)
        {
            // Returns the first type whose Name equals typeName by ordinal comparison, or null;
            // the only caller passes a non-null manager.
            foreach (FamilyType familyType in familyManager!.Types)
            {
                if (familyType.Name == typeName)
                    return familyType;
            }
            return null;
        }

        /// <summary>
        /// Check if parameter is supported for updates
        /// </summary>
        private static bool IsParameterSupported(FamilyParameter param)
        {
            // Used both to filter what GetAllParameters lists and to refuse writes in
            // UpdateSingleParameter. A read-only or formula-driven parameter is therefore neither
            // listed nor settable through those paths.
            if (param == null) return false;

            // Skip built-in parameters that cannot be modified
            if (param.IsReadOnly)
                return false;

            // Skip parameters determined by formulas
            if (param.IsDeterminedByFormula)
                return false;

            return true;
        }

        /// <summary>
        /// Get parameter type for DTO
        /// </summary>
        private static string GetParameterType(FamilyParameter param)
        {
            // Determine if it's a built-in parameter
            if (param.Definition is InternalDefinition internalDef && internalDef.BuiltInParameter != BuiltInParameter.INVALID)
            {
                return "Built-In";
            }

            // Reached for any definition that is not an InternalDefinition, and for an
            // InternalDefinition whose BuiltInParameter is INVALID.
            return "User";
        }

        /// <summary>
        /// Convert Revit FamilyParameter to DTO
        /// </summary>
        private static FamilyParameterDto? ConvertParameterToDto(FamilyParameter param, FamilyManager familyManager, Document document)
        {
            // Exceptions from DetermineParameterValueAndUnit are not caught here and go to the
            // caller; as written this method always returns a DTO.
            string name = param.Definition.Name;
            string type = GetParameterType(param);
            (string value, string unit, string[]? allowedValues) = DetermineParameterValueAndUnit(familyManager, param, document);

            // AllowedValues stays null when the converter supplies no choice list, and is copied
            // into a list otherwise.
            return new FamilyParameterDto
            {
                Name = name,
                Type = type,
                Unit = unit,
                Value = value,
                AllowedValues = allowedValues?.ToList()
            };
        }

        /// <summary>
        /// Determine value and unit symbol for a FamilyParameter using its SpecTypeId.
        /// Strict behavior: throws if spec mismatches the expected StorageType.
        /// </summary>
        private static (string value, string unit, string[]? allowedValues) DetermineParameterValueAndUnit(FamilyManager familyManager, FamilyParameter param, Document document)
        {
            if (familyManager is null) throw new ArgumentNullException(nameof(familyManager));
            if (param is null) throw new ArgumentNullException(nameof(param));
            if (document is null) throw new ArgumentNullException(nameof(document));
            // These guards repeat the callers' checks because every branch below reads through
            // CurrentType.
            if (familyManager.CurrentType is null) throw new InvalidOperationException("FamilyManager CurrentType is null.");

            // The data type spec chooses the branch. Branches are tested in a fixed order and the
            // first match returns. Each branch also checks the StorageType it expects and throws
            // on a mismatch, and a spec matching none falls to the final throw.
            ForgeTypeId spec = param.Definition.GetDataType();

            // 1) Any measurable quantity (length, area, angle, energy, flow, etc.)
            if (UnitUtils.IsMeasurableSpec(spec))
            {
                if (param.StorageType != StorageType.Double)
                    throw new InvalidOperationException("Expected StorageType.Double for a measurable spec.");

                Units units = document.GetUnits();
                // The document's format options for this spec are copied, and only the copy has
                // its symbol cleared with an empty ForgeTypeId. The document's own settings stay
                // unchanged and the text carries no unit symbol.
                var baseOptions = units.GetFormatOptions(spec);
                FormatOptions fo = new(baseOptions);
                fo.SetSymbolTypeId(new ForgeTypeId());

                FormatValueOptions fvo = new();
                fvo.SetFormatOptions(fo);
                // The unit is kept out of the value text and returned separately as the second
                // tuple item.
                fvo.AppendUnitSymbol = false;

                double? v = familyManager.CurrentType.AsDouble(param);
                // Formatting uses the document's units for this spec, with the forEditing argument
                // true. A missing value yields an empty string.
                string val = v.HasValue ? UnitFormatUtils.Format(units, spec, v.Value, true, fvo) : string.Empty;

                // The unit label comes from the parameter's own unit type id, mapped to a symbol
                // by RevitUnitSymbolMapper. SetParameterValue converts incoming numbers with this
                // same unit id.
                ForgeTypeId? unitId = param.GetUnitTypeId();
                if (unitId == null) throw new InvalidOperationException("UnitTypeId cannot be null for a measurable spec.");

                string unit = RevitUnitSymbolMapper.GetUnitSymbol(unitId, units);
                return (val, unit, null);
            }

            // 2) Booleans – mapped to ProjectParameterTypeId.Boolean
            if (spec == SpecTypeId.Boolean.YesNo)
            {
                if (param.StorageType != StorageType.Integer)
                    throw new InvalidOperationException("Expected StorageType.Integer for a Boolean based spec.");

                int? v = familyManager.CurrentType.AsInteger(param);
                // Only a stored 1 reads as 'true'; 0 and any other integer read as 'false'. The
                // write side accepts 'true' or '1' back.
                string val = v.HasValue ? (v.Value == 1 ? "true" : "false") : string.Empty;
                return (val, "Boolean", null);
            }

            // 3) Integers/counts – IsInteger/IsIndex/NumberOfPoles
            if (spec == SpecTypeId.Int.Integer || spec == SpecTypeId.Int.NumberOfPoles)
            {
                if (param.StorageType != StorageType.Integer)
                    throw new InvalidOperationException("Expected StorageType.Integer for a Int based spec.");

                int? v = familyManager.CurrentType.AsInteger(param);
                // 'ul' is the label used here, in the Number branch and in the raw built-in
                // branches for unitless numbers. The integer is rendered with ToString(), so in
                // the current culture.
                return (v.HasValue ? v.Value.ToString() : string.Empty, "ul", null);
            }

            // 4) Plain Number (factor-like numeric)
            if (spec == SpecTypeId.Number)
            {
                if (param.StorageType != StorageType.Double)
                    throw new InvalidOperationException("Expected StorageType.Double for a Number spec.");

                double? v = familyManager.CurrentType.AsDouble(param);
                // The raw stored double is written with current-culture ToString() and no unit
                // conversion. Under a comma-decimal culture 1.5 becomes '1,5', which
                // TryParseDouble still reads back as 1.5 on its current-culture attempt.
                return (v.HasValue ? v.Value.ToString() : string.Empty, "ul", null);
            }

            // 5) Strings family – Text/MultilineText/Url -> ProjectParameterTypeId.Text
            if (spec == SpecTypeId.String.Text || spec == SpecTypeId.String.MultilineText || spec == SpecTypeId.String.Url)
            {
                if (param.StorageType != StorageType.String)
                    throw new InvalidOperationException("Expected StorageType.String for a String based spec.");

                string? v = familyManager.CurrentType.AsString(param);
                // A null string is returned as empty, so a missing value and an empty text look
                // the same to the caller.
                return (v ?? string.Empty, "Text", null);
            }

            // 6) Reference element types that are backed by ElementId
            //    e.g., Material/Image/FillPattern/LoadClassification -> text rendering of the referenced name
            if (spec == SpecTypeId.Reference.Material ||
                spec == SpecTypeId.Reference.Image ||
                spec == SpecTypeId.Reference.FillPattern ||
                spec == SpecTypeId.Reference.LoadClassification)
            {
                if (param.StorageType != StorageType.ElementId)
                    throw new InvalidOperationException("Expected StorageType.ElementId for a Reference based spec.");

                ElementId? id = familyManager.CurrentType.AsElementId(param);
                // An unset reference and one whose element cannot be found both read as an empty
                // name.
                if (id == null || id == ElementId.InvalidElementId)
                    return (string.Empty, "Text", null);

                Element? el = document.GetElement(id);
                // Only the element's Name is returned, and the write side resolves it back by
                // name. Two elements with the same name cannot be told apart on the round trip.
                return (el is null ? string.Empty : el.Name, "Text", null);
            }

            // 7) Category-backed "<Family Type>" params (built-in categories only).
            if (Category.IsBuiltInCategory(spec))
            {
                if (param.StorageType != StorageType.ElementId)
                    throw new InvalidOperationException("Expected StorageType.ElementId for a <Family Type> (category-backed) parameter.");

                // The spec of a <Family Type> parameter identifies a category, and that category
                // decides which family types are valid choices.
                BuiltInCategory targetBic = Category.GetBuiltInCategory(spec);
                Category? targetCategory = Category.GetCategory(document, targetBic);

                // Choices are the FamilySymbols in this document whose category matches, formatted
                // 'FamilyName : TypeName', de-duplicated and sorted with the default string
                // comparer. They are null when the category cannot be found. Example: symbols
                // 'Knob : B' and 'Knob : A' give ['Knob : A', 'Knob : B'].
                string[]? allowedValues = targetCategory is null
                            ? null
                            : new FilteredElementCollector(document)
                                .OfClass(typeof(FamilySymbol))
                                .Cast<FamilySymbol>()
                                .Where(fs => fs.Category != null && fs.Category.Id == targetCategory.Id)
                                .Select(fs => $"{fs.FamilyName} : {fs.Name}")
                                .Distinct()
                                .OrderBy(s => s)
                                .ToArray();

                // An unset value still returns the choice list, with an empty value.
                ElementId? id = familyManager.CurrentType.AsElementId(param);
                if (id == null || id == ElementId.InvalidElementId)
                    return (string.Empty, "Text", allowedValues);

                // Uses the same 'FamilyName : TypeName' text as the choices, which is the form the
                // write side splits on ' : '.
                if (document.GetElement(id) is FamilySymbol fs)
                    return ($"{fs.FamilyName} : {fs.Name}", "Text", allowedValues);

                // Any referenced element other than a FamilySymbol throws, which GetAllParameters
                // logs and drops.
                throw new InvalidOperationException("Element is not a family symbol.");
            }

            // 8) Built-in Parameters
            if (spec.Empty())
            {
                // Handle built-in parameters based on
                if (param.Definition is not InternalDefinition internalDefinition)
                    throw new InvalidOperationException("Expected InternalDefinition for parameter with empty SpecTypeId.");

                // Parameters with an empty spec are handled as built-ins by their parameter type
                // id and storage type. The type id string keys the lookups in
                // BuiltInParameterSchemaService.
                ForgeTypeId paramTypeId = internalDefinition.GetParameterTypeId();
                if (paramTypeId == null || paramTypeId.Empty())
                    throw new InvalidOperationException("ParameterTypeId is null or empty for internal parameter.");

                var typeIdString = paramTypeId.TypeId;

                // Handle based on storage type
                if (param.StorageType == StorageType.Integer)
                {
                    int? intValue = familyManager.CurrentType.AsInteger(param);

                    // Check if this is an enum parameter and resolve to friendly name
                    var enumValues = BuiltInParameterSchemaService.GetParameterEnumValues(typeIdString);
                    // A non-empty enum map turns the result into friendly text, with every
                    // permitted name as a choice, ordered by the underlying integer key. Example:
                    // a map {2:'Right', 1:'Left'} with stored 1 returns ('Left', 'Text', ['Left',
                    // 'Right']).
                    if (enumValues != null && enumValues.Count > 0)
                    {
                        // Get all allowed enum values sorted by enum key
                        var allowed = enumValues
                            .OrderBy(kvp => kvp.Key)
                            .Select(kvp => kvp.Value)
                            .ToArray();

                        // With no stored value the choices are still returned, with an empty
                        // value.
                        if (!intValue.HasValue)
                            return (string.Empty, "Text", allowed);

                        var friendlyValue = BuiltInParameterSchemaService.GetEnumValueAsString(typeIdString, intValue.Value);
                        if (!string.IsNullOrEmpty(friendlyValue))
                            return (friendlyValue, "Text", allowed);

                        // Fallback if enum value not found in schema
                        Logger.Warn($"Could not resolve enum value {intValue.Value} for parameter type {typeIdString}");
                        // A stored integer with no name in the schema is returned as a raw
                        // unitless number, and the choice list is dropped.
                        return (intValue.Value.ToString(), "ul", null);
                    }

                    // Not an enum parameter, return raw value
                    return (intValue.HasValue ? intValue.Value.ToString() : string.Empty, "ul", null);
                }
                else if (param.StorageType == StorageType.Double)
                {
                    double? doubleValue = familyManager.CurrentType.AsDouble(param);
                    // The internal double is returned as-is with no unit conversion or formatting;
                    // the write side sets it back the same way.
                    return (doubleValue.HasValue ? doubleValue.Value.ToString() : string.Empty, "ul", null);
                }
                else if (param.StorageType == StorageType.String)
                {
                    string? strValue = familyManager.CurrentType.AsString(param);
                    return (strValue ?? string.Empty, "Text", null);
                }
                else if (param.StorageType == StorageType.ElementId)
                {
                    ElementId? elementId = familyManager.CurrentType.AsElementId(param);
                    // As in the reference branch, an unset id or a missing element reads as an
                    // empty name.
                    if (elementId == null || elementId == ElementId.InvalidElementId)
                        return (string.Empty, "Text", null);

                    Element? element = document.GetElement(elementId);
                    return (element is null ? string.Empty : element.Name, "Text", null);
                }
            }

            // Reached for any spec no branch recognises, and for an empty spec whose storage type
            // is none of the four handled above.
            throw new InvalidOperationException("Failed to determine unit for given SpecTypeId");
        }


        /// <summary>
        /// Set family parameter value using SpecTypeId-based conversion (no DisplayUnitType).
        /// </summary>
        private static void SetParameterValue(FamilyManager familyManager, FamilyParameter param, string valueStr, Document document)
        {
            if (familyManager is null) throw new ArgumentNullException(nameof(familyManager));
            if (param is null) throw new ArgumentNullException(nameof(param));
            if (document is null) throw new ArgumentNullException(nameof(document));

            // Follows DetermineParameterValueAndUnit branch for branch and in the same order, so
            // text produced by a read is meant to be accepted here for the same parameter. Each
            // branch ends with a single FamilyManager.Set and returns.
            var spec = param.Definition.GetDataType();

            // 1) Unit-backed values (length, area, angle, energy, flow, etc.)
            if (UnitUtils.IsMeasurableSpec(spec))
            {
                if (param.StorageType != StorageType.Double)
                    throw new InvalidOperationException("Expected StorageType.Double for a measurable spec.");

                // Parsing tries invariant text first, then current-culture text; unparsable input
                // throws and nothing is set.
                if (!TryParseDouble(valueStr, out var display))
                    throw new InvalidOperationException($"Cannot parse numeric value '{valueStr}' for measurable spec '{spec.TypeId}'.");

                var unitId = param.GetUnitTypeId();
                if (unitId == null) throw new InvalidOperationException("UnitTypeId cannot be null for a measurable spec.");

                // The number is taken to be in the parameter's unit and converted to Revit
                // internal units before Set. Example: with a millimetre unit id, '250' is stored
                // as 250 / 304.8 ≈ 0.8202 feet.
                double internalValue = UnitUtils.ConvertToInternalUnits(display, unitId);
                familyManager.Set(param, internalValue);
                return;
            }

            // 2) Booleans – mapped to ProjectParameterTypeId.Boolean
            if (spec == SpecTypeId.Boolean.YesNo)
            {
                if (param.StorageType != StorageType.Integer)
                    throw new InvalidOperationException("Expected StorageType.Integer for a Boolean based spec.");

                // Only 'true' in any letter case, or '1', gives 1. Every other text, including
                // 'false', 'yes' or an empty string, sets 0 instead of failing.
                int i = (valueStr.Equals("true", StringComparison.InvariantCultureIgnoreCase) || valueStr == "1") ? 1 : 0;
                familyManager.Set(param, i);
                return;
            }

            // 3) Integers/counts – IsInteger/IsIndex/NumberOfPoles
            if (spec == SpecTypeId.Int.Integer || spec == SpecTypeId.Int.NumberOfPoles)
            {
                if (param.StorageType != StorageType.Integer)
                    throw new InvalidOperationException("Expected StorageType.Integer for a Int based spec.");

                // Invariant parsing with NumberStyles.Integer allows surrounding whitespace and a
                // leading sign but no group separators, so '1,000' is rejected.
                if (!int.TryParse(valueStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
                    throw new InvalidOperationException($"Cannot parse int value '{valueStr}'.");

                familyManager.Set(param, i);
                return;
            }

            // 4) Plain Number (factor-like numeric)
            if (spec == SpecTypeId.Number)
            {
                if (param.StorageType != StorageType.Double)
                    throw new InvalidOperationException("Expected StorageType.Double for a Number spec.");

                if (!TryParseDouble(valueStr, out var d))
                    throw new InvalidOperationException($"Cannot parse double value '{valueStr}'.");

                // Stored exactly as parsed, without unit conversion, matching the raw value the
                // read side shows.
                familyManager.Set(param, d);
                return;
            }

            // 5) Strings family – Text/MultilineText/Url
            if (spec == SpecTypeId.String.Text || spec == SpecTypeId.String.MultilineText || spec == SpecTypeId.String.Url)
            {
                if (param.StorageType != StorageType.String)
                    throw new InvalidOperationException("Expected StorageType.String for a String based spec.");

                // The text is set verbatim, so an empty string stores an empty value.
                familyManager.Set(param, valueStr);
                return;
            }

            // 6) Reference element types that are backed by ElementId
            //    We resolve a suitable target by name.
            if (spec == SpecTypeId.Reference.Material ||
                spec == SpecTypeId.Reference.Image ||
                spec == SpecTypeId.Reference.FillPattern ||
                spec == SpecTypeId.Reference.LoadClassification)
            {
                if (param.StorageType != StorageType.ElementId)
                    throw new InvalidOperationException("Expected StorageType.ElementId for a Reference based spec.");

                // Looks up an element of the class that matches the spec by name; an unmatched
                // name throws rather than clearing the value.
                ElementId target = ResolveReferenceElementIdByName(spec, valueStr, document);
                if (target == ElementId.InvalidElementId)
                    throw new InvalidOperationException($"Could not resolve '{valueStr}' for reference spec '{spec.TypeId}'.");

                familyManager.Set(param, target);
                return;
            }

            // 7) Category-backed "<Family Type>" params (built-in categories only).
            if (Category.IsBuiltInCategory(spec))
            {
                if (param.StorageType != StorageType.ElementId)
                    throw new InvalidOperationException("Expected StorageType.ElementId for a <Family Type> (category-backed) parameter.");

                // Determine target category from built-in category id
                BuiltInCategory targetBic = Category.GetBuiltInCategory(spec);
                Category? targetCategory = Category.GetCategory(document, targetBic);
                // Unlike the read side, which returns a null choice list, a missing category is an
                // error here.
                if (targetCategory is null)
                    throw new InvalidOperationException($"Could not resolve target category for built-in category '{targetBic}'.");

                // Clear value if input empty
                if (string.IsNullOrWhiteSpace(valueStr))
                {
                    // A blank or whitespace-only value clears the reference by setting
                    // InvalidElementId.
                    familyManager.Set(param, ElementId.InvalidElementId);
                    return;
                }

                // Expect format "FamilyName : TypeName"
                var parts = valueStr.Split(new[] { " : " }, StringSplitOptions.None);
                // Splitting on the exact ' : ' separator must give exactly two parts. 'Knob : A'
                // works, but 'Knob:A' or a name that itself contains ' : ' is rejected. Each part
                // is trimmed before matching.
                if (parts.Length != 2)
                    throw new InvalidOperationException($"Invalid Family Type format '{valueStr}'. Expected format: 'FamilyName : TypeName'.");
                string familyName = parts[0].Trim();
                string typeName = parts[1].Trim();

                // Find matching FamilySymbol (FamilyType) by family and type name AND category.
                var match = new FilteredElementCollector(document)
                   .OfClass(typeof(FamilySymbol))
                   .Cast<FamilySymbol>()
                   .FirstOrDefault(fs =>
                           fs.Category != null &&
                           fs.Category.Id == targetCategory.Id &&
                           string.Equals(fs.FamilyName, familyName, StringComparison.InvariantCultureIgnoreCase) &&
                           string.Equals(fs.Name, typeName, StringComparison.InvariantCultureIgnoreCase));

                // Family and type names match regardless of case, only within the target category,
                // and the first match in collector order wins.
                if (match is null)
                    throw new InvalidOperationException($"Could not find Family Type '{valueStr}' in category '{targetCategory.Name}'.");

                familyManager.Set(param, match.Id);
                return;
            }

            // 8) Built-in Parameters
            if (spec.Empty())
            {
                // Handle built-in parameters based on
                if (param.Definition is not InternalDefinition internalDefinition)
                    throw new InvalidOperationException("Expected InternalDefinition for parameter with empty SpecTypeId.");

                // Empty-spec parameters are handled as on the read side: by parameter type id and
                // storage type.
                ForgeTypeId paramTypeId = internalDefinition.GetParameterTypeId();
                if (paramTypeId == null || paramTypeId.Empty())
                    throw new InvalidOperationException("ParameterTypeId is null or empty for internal parameter.");

                var typeIdString = paramTypeId.TypeId;

                // Handle based on storage type
                if (param.StorageType == StorageType.Integer)
                {
                    // Check if this is an enum parameter
                    var enumValues = BuiltInParameterSchemaService.GetParameterEnumValues(typeIdString);
                    // With a non-empty enum map, a numeric text is taken as the enum key and must
                    // be one of the map's keys; any other text is treated as a friendly name. This
                    // numeric check uses int.TryParse with the current culture, unlike the
                    // invariant parse in the non-enum path.
                    if (enumValues != null && enumValues.Count > 0)
                    {
                        // Try to parse as integer first (backward compatibility)
                        if (int.TryParse(valueStr, out int intVal))
                        {
                            // Validate that the int value exists in the enum
                            if (!enumValues.ContainsKey(intVal))
                                throw new InvalidOperationException($"Enum value '{valueStr}' is not valid for parameter type '{typeIdString}'.");

                            familyManager.Set(param, intVal);
                            return;
                        }

                        // Try to parse as friendly name
                        var intValue = BuiltInParameterSchemaService.GetEnumValueAsInt(typeIdString, valueStr);
                        // GetEnumValueAsInt maps a friendly name, such as one produced by the read
                        // side, back to its integer. A name it cannot map falls through to the
                        // throw.
                        if (intValue.HasValue)
                        {
                            familyManager.Set(param, intValue.Value);
                            return;
                        }

                        throw new InvalidOperationException($"Enum value '{valueStr}' is not valid for parameter type '{typeIdString}'.");
                    }

                    // Not an enum parameter, parse as raw integer
                    if (!int.TryParse(valueStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out int schemaInt))
                    throw new InvalidOperationException($"Cannot parse int value '{valueStr}'.");

                // Reached only for integer built-ins without an enum map, after the text parsed as
                // an invariant integer.
                familyManager.Set(param, schemaInt);
                return;
                }
                else if (param.StorageType == StorageType.Double)
                {
                    if (!TryParseDouble(valueStr, out var schemaDouble))
                        throw new InvalidOperationException($"Cannot parse double value '{valueStr}'.");
                    // Set raw, the same unconverted value the read side returns.
                    familyManager.Set(param, schemaDouble);
                    return;
                }
                else if (param.StorageType == StorageType.String)
                {
                    // Any text, including empty, is stored verbatim.
                    familyManager.Set(param, valueStr);
                    return;
                }
                else if (param.StorageType == StorageType.ElementId)
                {
                    // Clear value if input empty
                    if (string.IsNullOrWhiteSpace(valueStr))
                    {
                        // A blank value clears the reference, as in the <Family Type> branch.
                        familyManager.Set(param, ElementId.InvalidElementId);
                        return;
                    }

                    // The spec is empty in this branch, so the lookup takes the by-name search
                    // over all non-type elements.
                    var elementId = ResolveReferenceElementIdByName(spec, valueStr, document);
                    if (elementId == ElementId.InvalidElementId)
                        throw new InvalidOperationException($"Could not resolve '{valueStr}' for reference spec '{spec.TypeId}'.");

                    familyManager.Set(param, elementId);
                    return;
                }
            }
            // UpdateParameters wraps this exception with the parameter name before rethrowing.
            throw new InvalidOperationException($"Unsupported SpecTypeId: '{spec?.TypeId ?? "<null>"}'.");
        }

        // Helper: locale-agnostic double parse (keeps Revit API happy)
        private static bool TryParseDouble(string s, out double value)
        {
            // Culture-invariant first (period decimal, no grouping: a current-culture decimal comma is no thousands separator), then current culture fallback
            return double.TryParse(s,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowExponent,
                CultureInfo.InvariantCulture, out value)
                || double.TryParse(s,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                CultureInfo.CurrentCulture, out value);
        }

        // Helper: resolve reference targets by name based on the spec
        private static ElementId ResolveReferenceElementIdByName(ForgeTypeId specTypeId, string name, Document document)
        {
            // All name comparisons below ignore case using invariant-culture rules. Each branch
            // returns the first match in collector order, or InvalidElementId when nothing
            // matches.
            var cmp = StringComparison.InvariantCultureIgnoreCase;

            if (specTypeId == SpecTypeId.Reference.Material)
            {
                var mat = new FilteredElementCollector(document)
                    .OfClass(typeof(Material))
                    .Cast<Material>()
                    .FirstOrDefault(x => string.Equals(x.Name, name, cmp));
                return mat?.Id ?? ElementId.InvalidElementId;
            }

            if (specTypeId == SpecTypeId.Reference.Image)
            {
                var imageType = new FilteredElementCollector(document)
                    .OfClass(typeof(ImageType))
                    .Cast<ImageType>()
                    .FirstOrDefault(x => string.Equals(x.Name, name, cmp));
                return imageType?.Id ?? ElementId.InvalidElementId;
            }

            if (specTypeId == SpecTypeId.Reference.FillPattern)
            {
                // A fill pattern matches on either its FillPattern's name or the element's own
                // name.
                var fp = new FilteredElementCollector(document)
                    .OfClass(typeof(FillPatternElement))
                    .Cast<FillPatternElement>()
                    .FirstOrDefault(x => string.Equals(x.GetFillPattern()?.Name, name, cmp)
                                         || string.Equals(x.Name, name, cmp));
                return fp?.Id ?? ElementId.InvalidElementId;
            }

            if (specTypeId == SpecTypeId.Reference.LoadClassification)
            {
                var lc = new FilteredElementCollector(document)
                    .OfClass(typeof(ElectricalLoadClassification))
                    .Cast<ElectricalLoadClassification>()
                    .FirstOrDefault(x => string.Equals(x.Name, name, cmp));
                return lc?.Id ?? ElementId.InvalidElementId;
            }

            // A built-in parameter has no spec: its element is read out by name, so resolve it by name
            if (specTypeId.Empty())
            {
                // With an empty spec the search is not limited to one class: the first non-type
                // element whose Name matches is returned, whatever its kind.
                var el = new FilteredElementCollector(document)
                    .WhereElementIsNotElementType()
                    .FirstOrDefault(x => string.Equals(x.Name, name, cmp));
                return el?.Id ?? ElementId.InvalidElementId;
            }

            // Any other spec gives InvalidElementId, which both callers turn into an exception.
            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// Update single family parameter using strongly typed parameter
        /// </summary>
        private static void UpdateSingleParameter(
            FamilyManager familyManager,
            FamilyParameterDto parameterDto,
            Document document
            )
        {
            // Only the DTO's Name and Value are used; its Type, Unit and AllowedValues play no
            // part in the write.
            FamilyParameter param = familyManager.get_Parameter(parameterDto.Name);
            if (param == null)
            {
                throw new InvalidOperationException($"Parameter '{parameterDto.Name}' does not exist in the family.");
            }

            // Read-only and formula-driven parameters are refused with an error rather than
            // skipped, so UpdateParameters stops at them.
            if (!IsParameterSupported(param))
            {
                throw new InvalidOperationException($"Parameter '{parameterDto.Name}' is not supported.");
            }

            // The value is written to whichever type is current, as set up by UpdateParameters.
            SetParameterValue(familyManager, param, parameterDto.Value, document);
        }
    }
}
