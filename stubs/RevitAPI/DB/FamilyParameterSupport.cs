// Stand-in for the Revit members the add-in's family parameter editor uses beyond the family model: removing a family
// parameter, a built-in parameter's Forge id, value formatting (FormatOptions copies, FormatValueOptions,
// UnitFormatUtils.Format) and the elements that reference parameters name (image types, fill patterns, electrical
// load classifications). Formatting converts from internal units into the options' unit with the stand-in's factors.
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public partial class FamilyManager
    {
        public void RemoveParameter(FamilyParameter familyParameter)
        {
            if (familyParameter == null || !ParameterList.Remove(familyParameter))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The parameter is not a parameter of this family.");
            foreach (var type in TypeList)
                type.Values.Remove(familyParameter);
        }
    }

    public partial class InternalDefinition
    {
        /// <summary>The Forge id of the built-in parameter; empty for a family or project parameter.</summary>
        public ForgeTypeId GetParameterTypeId() => ParameterUtils.GetParameterTypeId(BuiltInParameter);
    }

    public partial class FormatOptions
    {
        private ForgeTypeId m_symbolTypeId = new ForgeTypeId();

        public FormatOptions(FormatOptions formatOptions) : this(formatOptions.GetUnitTypeId())
        {
            m_symbolTypeId = formatOptions.m_symbolTypeId;
        }

        /// <summary>The unit symbol shown after values; empty for none.</summary>
        public ForgeTypeId GetSymbolTypeId() => m_symbolTypeId;

        public void SetSymbolTypeId(ForgeTypeId symbolTypeId) => m_symbolTypeId = symbolTypeId ?? new ForgeTypeId();
    }

    public partial class FormatValueOptions
    {
        private FormatOptions m_formatOptions;

        public bool AppendUnitSymbol { get; set; }

        public FormatOptions GetFormatOptions() => m_formatOptions;

        public void SetFormatOptions(FormatOptions formatOptions) => m_formatOptions = formatOptions;
    }

    public static partial class UnitFormatUtils
    {
        /// <summary>A value in internal units as text in the unit of the given (or the document's) format options.</summary>
        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing, FormatValueOptions formatValueOptions)
        {
            if (!UnitUtils.IsMeasurableSpec(specTypeId))
                return value.ToString("0.######", CultureInfo.InvariantCulture);

            var options = formatValueOptions?.GetFormatOptions() ?? units.GetFormatOptions(specTypeId);
            var text = UnitUtils.ConvertFromInternalUnits(value, options.GetUnitTypeId()).ToString("0.######", CultureInfo.InvariantCulture);
            var symbol = options.GetSymbolTypeId();
            return formatValueOptions?.AppendUnitSymbol == true && !symbol.Empty() ? $"{text} {LabelUtils.GetLabelForSymbol(symbol)}" : text;
        }
    }

    public static partial class LabelUtils
    {
        public static string GetLabelForSymbol(ForgeTypeId symbolTypeId) => Label(symbolTypeId);
    }

    public partial class ImageType : ElementType
    {
    }

    public partial class FillPattern
    {
        public FillPattern(string name) { Name = name; }

        public string Name { get; set; }
    }

    public partial class FillPatternElement : Element
    {
        private readonly FillPattern m_fillPattern;

        public FillPatternElement(FillPattern fillPattern)
        {
            m_fillPattern = fillPattern;
            Name = fillPattern?.Name;
        }

        public FillPattern GetFillPattern() => m_fillPattern;
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public partial class ElectricalLoadClassification : Element
    {
    }
}
