// Stand-in for Revit's units: Units, FormatOptions, UnitUtils (real conversion factors for the units named) and ParameterUtils.
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public enum UnitSystem { Metric, Imperial }
    public enum DisplayUnit { IMPERIAL, METRIC }

    public partial class FormatOptions
    {
        public FormatOptions(ForgeTypeId unitTypeId) { m_unit = unitTypeId; }
        private readonly ForgeTypeId m_unit;
        public ForgeTypeId GetUnitTypeId() => m_unit;
    }

    public partial class Units
    {
        private readonly Dictionary<ForgeTypeId, FormatOptions> m_options = new Dictionary<ForgeTypeId, FormatOptions>();

        public Units(UnitSystem unitSystem) { UnitSystem = unitSystem; }

        internal UnitSystem UnitSystem { get; }

        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) =>
            m_options.TryGetValue(specTypeId, out var options) ? options : new FormatOptions(UnitUtils.GetDefaultUnit(specTypeId, UnitSystem));

        public void SetFormatOptions(ForgeTypeId specTypeId, FormatOptions options)
        {
            if (!UnitUtils.IsMeasurableSpec(specTypeId))
                throw new Autodesk.Revit.Exceptions.ArgumentException($"'{specTypeId}' is not a measurable spec.");
            if (!UnitUtils.IsValidUnit(specTypeId, options.GetUnitTypeId()))
                throw new Autodesk.Revit.Exceptions.ArgumentException($"'{options.GetUnitTypeId()}' is not a unit of '{specTypeId}'.");
            m_options[specTypeId] = options;
        }
    }

    public static partial class UnitUtils
    {
        private enum Dimension { Number, Length, Area, Volume, Angle, Mass, HeatTransfer, ThermalResistance }

        /// <summary>Each unit's dimension and its factor to Revit's internal unit (feet, ft², ft³, radians, kg, SI thermal).</summary>
        private static readonly Dictionary<ForgeTypeId, (Dimension Dim, double Factor)> s_units = new()
        {
            [UnitTypeId.General] = (Dimension.Number, 1),
            [UnitTypeId.Feet] = (Dimension.Length, 1),
            [UnitTypeId.Inches] = (Dimension.Length, 1 / 12.0),
            [UnitTypeId.Millimeters] = (Dimension.Length, 1 / 304.8),
            [UnitTypeId.Centimeters] = (Dimension.Length, 1 / 30.48),
            [UnitTypeId.Meters] = (Dimension.Length, 1 / 0.3048),
            [UnitTypeId.SquareFeet] = (Dimension.Area, 1),
            [UnitTypeId.SquareMeters] = (Dimension.Area, 1 / 0.09290304),
            [UnitTypeId.SquareMillimeters] = (Dimension.Area, 1 / 92903.04),
            [UnitTypeId.CubicFeet] = (Dimension.Volume, 1),
            [UnitTypeId.CubicMeters] = (Dimension.Volume, 1 / 0.028316846592),
            [UnitTypeId.Liters] = (Dimension.Volume, 1 / 28.316846592),
            [UnitTypeId.Radians] = (Dimension.Angle, 1),
            [UnitTypeId.Degrees] = (Dimension.Angle, Math.PI / 180),
            [UnitTypeId.Kilograms] = (Dimension.Mass, 1),
            [UnitTypeId.PoundsMass] = (Dimension.Mass, 0.45359237),
            [UnitTypeId.WattsPerSquareMeterKelvin] = (Dimension.HeatTransfer, 1),
            [UnitTypeId.BritishThermalUnitsPerHourSquareFootDegreeFahrenheit] = (Dimension.HeatTransfer, 5.678263337),
            [UnitTypeId.SquareMeterKelvinsPerWatt] = (Dimension.ThermalResistance, 1),
            [UnitTypeId.HourSquareFootDegreesFahrenheitPerBritishThermalUnit] = (Dimension.ThermalResistance, 0.176110184),
        };

        /// <summary>The measurable specs, each with its dimension and its default metric and imperial units.</summary>
        private static readonly Dictionary<ForgeTypeId, (Dimension Dim, ForgeTypeId Metric, ForgeTypeId Imperial)> s_specs = new()
        {
            [SpecTypeId.Number] = (Dimension.Number, UnitTypeId.General, UnitTypeId.General),
            [SpecTypeId.Length] = (Dimension.Length, UnitTypeId.Millimeters, UnitTypeId.Feet),
            [SpecTypeId.PipeSize] = (Dimension.Length, UnitTypeId.Millimeters, UnitTypeId.Inches),
            [SpecTypeId.DuctSize] = (Dimension.Length, UnitTypeId.Millimeters, UnitTypeId.Inches),
            [SpecTypeId.Area] = (Dimension.Area, UnitTypeId.SquareMeters, UnitTypeId.SquareFeet),
            [SpecTypeId.Volume] = (Dimension.Volume, UnitTypeId.CubicMeters, UnitTypeId.CubicFeet),
            [SpecTypeId.Angle] = (Dimension.Angle, UnitTypeId.Degrees, UnitTypeId.Degrees),
            [SpecTypeId.Mass] = (Dimension.Mass, UnitTypeId.Kilograms, UnitTypeId.PoundsMass),
            [SpecTypeId.HeatTransferCoefficient] = (Dimension.HeatTransfer, UnitTypeId.WattsPerSquareMeterKelvin, UnitTypeId.BritishThermalUnitsPerHourSquareFootDegreeFahrenheit),
            [SpecTypeId.ThermalResistance] = (Dimension.ThermalResistance, UnitTypeId.SquareMeterKelvinsPerWatt, UnitTypeId.HourSquareFootDegreesFahrenheitPerBritishThermalUnit),
        };

        /// <summary>
        /// This returns only the specs in this table, whereas Revit returns many more.
        /// </summary>
        public static IList<ForgeTypeId> GetAllMeasurableSpecs() => s_specs.Keys.ToList();
        public static bool IsMeasurableSpec(ForgeTypeId specTypeId) => specTypeId != null && s_specs.ContainsKey(specTypeId);

        public static IList<ForgeTypeId> GetValidUnits(ForgeTypeId specTypeId) =>
            IsMeasurableSpec(specTypeId) ? s_units.Where(u => u.Value.Dim == s_specs[specTypeId].Dim).Select(u => u.Key).ToList() : new List<ForgeTypeId>();

        public static bool IsValidUnit(ForgeTypeId specTypeId, ForgeTypeId unitTypeId) => GetValidUnits(specTypeId).Contains(unitTypeId);

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value * Unit(unitTypeId).Factor;
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value / Unit(unitTypeId).Factor;

        public static double Convert(double value, ForgeTypeId currentUnitTypeId, ForgeTypeId desiredUnitTypeId)
        {
            var from = Unit(currentUnitTypeId);
            var to = Unit(desiredUnitTypeId);
            if (from.Dim != to.Dim)
                throw new Autodesk.Revit.Exceptions.ArgumentException($"Cannot convert '{currentUnitTypeId}' to '{desiredUnitTypeId}'.");
            return value * from.Factor / to.Factor;
        }

        /// <summary>
        /// A unit outside this table throws here, though Revit converts every unit it defines.
        /// </summary>
        private static (Dimension Dim, double Factor) Unit(ForgeTypeId unitTypeId) =>
            unitTypeId != null && s_units.TryGetValue(unitTypeId, out var unit) ? unit
                : throw new Autodesk.Revit.Exceptions.ArgumentException($"'{unitTypeId}' is not a unit.");

        /// <summary>The unit a spec shows in (the document's units if known; metric defaults otherwise). Throws for non-measurable specs.</summary>
        internal static ForgeTypeId GetDefaultUnit(ForgeTypeId specTypeId, UnitSystem system = UnitSystem.Metric)
        {
            if (!IsMeasurableSpec(specTypeId))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException($"'{specTypeId}' is not a measurable spec.");
            return system == UnitSystem.Metric ? s_specs[specTypeId].Metric : s_specs[specTypeId].Imperial;
        }
    }

    /// <summary>Built-in parameters and their Forge ids: "autodesk.revit.parameter:allModelManufacturer-1.0.0" is ALL_MODEL_MANUFACTURER.</summary>
    public static partial class ParameterUtils
    {
        public static ForgeTypeId GetParameterTypeId(BuiltInParameter builtInParameter)
        {
            if (builtInParameter == BuiltInParameter.INVALID || !Enum.IsDefined(typeof(BuiltInParameter), builtInParameter))
                return new ForgeTypeId();
            var words = builtInParameter.ToString().ToLowerInvariant().Split('_');
            return new ForgeTypeId("autodesk.revit.parameter:" + words[0] +
                                   string.Concat(words.Skip(1).Select(w => w.Length == 0 ? w : char.ToUpperInvariant(w[0]) + w.Substring(1))) + "-1.0.0");
        }

        public static BuiltInParameter GetBuiltInParameter(ForgeTypeId parameterTypeId) =>
            parameterTypeId == null ? BuiltInParameter.INVALID
                : Enum.GetValues(typeof(BuiltInParameter)).Cast<BuiltInParameter>()
                      .FirstOrDefault(b => GetParameterTypeId(b).SameTypeIdsExceptVersion(parameterTypeId), BuiltInParameter.INVALID);

        public static bool IsBuiltInParameter(ForgeTypeId parameterTypeId) => GetBuiltInParameter(parameterTypeId) != BuiltInParameter.INVALID;
        public static bool IsBuiltInParameter(ElementId parameterId) => parameterId != null && parameterId.Value != (long)BuiltInParameter.INVALID && Enum.IsDefined(typeof(BuiltInParameter), parameterId.Value);
    }

    public partial class Document
    {
        private Units m_units;

        public DisplayUnit DisplayUnitSystem { get; internal set; } = DisplayUnit.METRIC;

        public Units GetUnits() => m_units ??= new Units(DisplayUnitSystem == DisplayUnit.METRIC ? UnitSystem.Metric : UnitSystem.Imperial);
        public void SetUnits(Units units) => m_units = units;
    }
}
