// Stand-in for Revit's ForgeTypeId and the SpecTypeId / GroupTypeId / UnitTypeId catalogues: the ids the project names.
namespace Autodesk.Revit.DB
{
    public partial class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId() : this(string.Empty) { }
        public ForgeTypeId(string typeId) { TypeId = typeId ?? string.Empty; }

        public string TypeId { get; }

        public bool Empty() => TypeId.Length == 0;

        /// <summary>The id without its "-x.y.z" version suffix.</summary>
        internal string Unversioned => System.Text.RegularExpressions.Regex.Replace(TypeId, @"-\d+\.\d+\.\d+$", string.Empty);

        /// <summary>Same schema, any version (as Revit's SameTypeIdsExceptVersion).</summary>
        public bool SameTypeIdsExceptVersion(ForgeTypeId other) => other is not null && Unversioned == other.Unversioned;

        public bool Equals(ForgeTypeId other) => other is not null && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public override string ToString() => TypeId;
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static partial class SpecTypeId
    {
        private static ForgeTypeId Aec(string name) => new ForgeTypeId($"autodesk.spec.aec:{name}-2.0.0");

        public static ForgeTypeId Number { get; } = new ForgeTypeId("autodesk.spec.aec:number-2.0.0");
        public static ForgeTypeId Custom { get; } = new ForgeTypeId("autodesk.spec:custom-1.0.0");
        public static ForgeTypeId Length { get; } = Aec("length");
        public static ForgeTypeId Area { get; } = Aec("area");
        public static ForgeTypeId Volume { get; } = Aec("volume");
        public static ForgeTypeId Angle { get; } = Aec("angle");
        public static ForgeTypeId Mass { get; } = new ForgeTypeId("autodesk.spec.aec.structural:mass-2.0.0");
        public static ForgeTypeId PipeSize { get; } = new ForgeTypeId("autodesk.spec.aec.piping:pipeSize-2.0.0");
        public static ForgeTypeId DuctSize { get; } = new ForgeTypeId("autodesk.spec.aec.hvac:ductSize-2.0.0");
        public static ForgeTypeId HeatTransferCoefficient { get; } = new ForgeTypeId("autodesk.spec.aec.energy:heatTransferCoefficient-2.0.0");
        public static ForgeTypeId ThermalResistance { get; } = new ForgeTypeId("autodesk.spec.aec.energy:thermalResistance-2.0.0");

        public static class Boolean
        {
            public static ForgeTypeId YesNo { get; } = new ForgeTypeId("autodesk.spec:spec.bool-1.0.0");
        }

        public static class Int
        {
            public static ForgeTypeId Integer { get; } = new ForgeTypeId("autodesk.spec:spec.int64-2.0.0");
            public static ForgeTypeId NumberOfPoles { get; } = new ForgeTypeId("autodesk.spec.aec.electrical:numberOfPoles-2.0.0");
        }

        public static class String
        {
            public static ForgeTypeId Text { get; } = new ForgeTypeId("autodesk.spec:spec.string-2.0.0");
            public static ForgeTypeId MultilineText { get; } = new ForgeTypeId("autodesk.spec.string:multilineText-2.0.0");
            public static ForgeTypeId Url { get; } = new ForgeTypeId("autodesk.spec.string:url-2.0.0");
        }

        public static class Reference
        {
            public static ForgeTypeId Material { get; } = new ForgeTypeId("autodesk.spec.reference:material-2.0.0");
            public static ForgeTypeId Image { get; } = new ForgeTypeId("autodesk.spec.reference:image-2.0.0");
            public static ForgeTypeId FillPattern { get; } = new ForgeTypeId("autodesk.spec.reference:fillPattern-2.0.0");
            public static ForgeTypeId LoadClassification { get; } = new ForgeTypeId("autodesk.spec.reference:loadClassification-2.0.0");
        }
    }

    public static partial class GroupTypeId
    {
        private static ForgeTypeId Group(string name) => new ForgeTypeId($"autodesk.parameter.group:{name}-1.0.0");

        public static ForgeTypeId General { get; } = Group("general");
        public static ForgeTypeId Data { get; } = Group("data");
    }

    public static partial class UnitTypeId
    {
        private static ForgeTypeId Unit(string name) => new ForgeTypeId($"autodesk.unit.unit:{name}-1.0.1");

        public static ForgeTypeId General { get; } = Unit("general");
        public static ForgeTypeId Feet { get; } = Unit("feet");
        public static ForgeTypeId Inches { get; } = Unit("inches");
        public static ForgeTypeId Millimeters { get; } = Unit("millimeters");
        public static ForgeTypeId Centimeters { get; } = Unit("centimeters");
        public static ForgeTypeId Meters { get; } = Unit("meters");
        public static ForgeTypeId SquareFeet { get; } = Unit("squareFeet");
        public static ForgeTypeId SquareMeters { get; } = Unit("squareMeters");
        public static ForgeTypeId SquareMillimeters { get; } = Unit("squareMillimeters");
        public static ForgeTypeId CubicFeet { get; } = Unit("cubicFeet");
        public static ForgeTypeId CubicMeters { get; } = Unit("cubicMeters");
        public static ForgeTypeId Liters { get; } = Unit("liters");
        public static ForgeTypeId Radians { get; } = Unit("radians");
        public static ForgeTypeId Degrees { get; } = Unit("degrees");
        public static ForgeTypeId Kilograms { get; } = Unit("kilograms");
        public static ForgeTypeId PoundsMass { get; } = Unit("poundsMass");
        public static ForgeTypeId WattsPerSquareMeterKelvin { get; } = Unit("wattsPerSquareMeterKelvin");
        public static ForgeTypeId BritishThermalUnitsPerHourSquareFootDegreeFahrenheit { get; } = Unit("britishThermalUnitsPerHourSquareFootDegreeFahrenheit");
        public static ForgeTypeId SquareMeterKelvinsPerWatt { get; } = Unit("squareMeterKelvinsPerWatt");
        public static ForgeTypeId HourSquareFootDegreesFahrenheitPerBritishThermalUnit { get; } = Unit("hourSquareFootDegreesFahrenheitPerBritishThermalUnit");
    }
}
