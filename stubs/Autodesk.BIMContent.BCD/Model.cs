// Replacement for the BCD model (Autodesk.BIMContent.BCD.Model): a BCD document as bcd.json holds it, read by Newtonsoft
// with default settings. Plain classes (reference identity: geometries are dictionary keys); collections default to empty.
using Autodesk.BIMContent.BCD.Common;
using Newtonsoft.Json;

namespace Autodesk.BIMContent.BCD.Model
{
    public enum UnitSystem { Metric, Imperial }
    public enum GeometryType { Solid, Sketch }
    public enum MEPConnectorType { PipeConnector, DuctConnector, ElectricalConnector, ConduitConnector, CableTrayConnector }
    public enum ParameterAssociation { Type, Instance }
    public enum ParameterDataType { Undefined, Bool, Number, Integer, Double, Text, String, Enum }

    /// <summary>The root of bcd.json.</summary>
    public class Document
    {
        public FamilyElement Family { get; set; }
        public Dictionary<string, Subcategory> Subcategories { get; set; } = new Dictionary<string, Subcategory>();
        public GeometryElement[] Geometries { get; set; } = Array.Empty<GeometryElement>();
        public Dictionary<string, GeometryAsset> GeometryAssets { get; set; } = new Dictionary<string, GeometryAsset>();
        public MEPConnectorElement[] Connectors { get; set; } = Array.Empty<MEPConnectorElement>();
    }

    public class FamilyElement
    {
        public string FamilyName { get; set; }
        public string FamilyTypeName { get; set; }
        /// <summary>A template file name such as "Generic Model.rft".</summary>
        public string FamilyTemplateName { get; set; }
        /// <summary>The category's display name, e.g. "Generic Models".</summary>
        public string CategoryName { get; set; }
        public UnitSystem UnitSystem { get; set; }
        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
        /// <summary>Row-major 4x4 matrix, translation at 3, 7, 11; null for identity.</summary>
        public double[] Transformation { get; set; }
        public bool UseLegacyTransform { get; set; }
    }

    public class GeometryElement
    {
        public string DisplayName { get; set; }
        public bool IsVoid { get; set; }
        /// <summary>Row-major 4x4 matrix, translation at 3, 7, 11.</summary>
        public double[] Transformation { get; set; }
        public string GeometryAssetId { get; set; }
        /// <summary>Key into Document.Subcategories; null or empty for none.</summary>
        public string SubcategoryId { get; set; }
    }

    public class GeometryAsset
    {
        /// <summary>Relative to the folder of bcd.json.</summary>
        public string SourceFilePath { get; set; }
        public GeometryType? GeometryType { get; set; }
    }

    public class MEPConnectorElement
    {
        public MEPConnectorType ConnectorType { get; set; }
        public string ConnectorName { get; set; }
        /// <summary>The DisplayName (or part of it) of the geometry the connector sits on.</summary>
        public string ConnectorReferenceName { get; set; }
        public double[] Transformation { get; set; }
        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
    }

    public class ParameterValue
    {
        /// <summary>The JSON value: long, double, bool or string.</summary>
        public object Value { get; set; }
        /// <summary>A unit type id (e.g. "autodesk.unit.unit:millimeters-1.0.1"), or null.</summary>
        public string Unit { get; set; }
        public ParameterDataType DataType { get; set; }
    }

    /// <summary>A built-in parameter (TypeId names it); "userDefined": true in the JSON gives a <see cref="UserDefinedParameter"/>.</summary>
    [JsonConverter(typeof(UserDefinedConverter<Parameter, UserDefinedParameter>))]
    public class Parameter
    {
        public string TypeId { get; set; }
        public ParameterValue ParameterValue { get; set; } = new ParameterValue();
    }

    public class UserDefinedParameter : Parameter
    {
        public string Name { get; set; }
        public ParameterAssociation Association { get; set; }
        /// <summary>A parameter group type id; empty for General.</summary>
        public string GroupId { get; set; }
    }

    /// <summary>A subcategory; "userDefined" in the JSON picks <see cref="UserDefinedSubcategory"/> or <see cref="BuiltInSubcategory"/>.</summary>
    [JsonConverter(typeof(UserDefinedConverter<BuiltInSubcategory, UserDefinedSubcategory>))]
    public class Subcategory
    {
        public bool UserDefined { get; set; }
    }

    public class UserDefinedSubcategory : Subcategory
    {
        public string Name { get; set; }
    }

    public class BuiltInSubcategory : Subcategory
    {
        /// <summary>e.g. "autodesk.revit.category.local:genericModelHiddenLines-1.0.0".</summary>
        public string TypeId { get; set; }
    }
}
