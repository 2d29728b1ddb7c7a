// Stand-in for Revit's family files (.rfa/.rft): the stand-in's own plain JSON of a family document - category,
// subcategories, family parameters, types with values and formulas, elements with their parameters, geometry and
// extensible-storage entities. Templates, saved families and families loaded into projects all use it.
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    internal class FamilyFile
    {
        public const string FormatName = "Revit stand-in family 1";

        public string Format { get; set; } = FormatName;
        public string Category { get; set; }
        public DisplayUnit DisplayUnits { get; set; } = DisplayUnit.METRIC;
        public List<SubcategoryData> Subcategories { get; set; } = new List<SubcategoryData>();
        public List<FamilyParameterData> FamilyParameters { get; set; } = new List<FamilyParameterData>();
        public List<TypeData> Types { get; set; } = new List<TypeData>();
        public string CurrentType { get; set; }
        public List<SchemaData> Schemas { get; set; } = new List<SchemaData>();
        public List<ElementData> Elements { get; set; } = new List<ElementData>();

        public class SubcategoryData { public long Id { get; set; } public string Name { get; set; } }

        public class FamilyParameterData
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public string BuiltIn { get; set; }
            public string Spec { get; set; }
            public string Group { get; set; }
            public StorageType Storage { get; set; }
            public bool Instance { get; set; }
            public bool ReadOnly { get; set; }
            public string Formula { get; set; }
            public Guid? Guid { get; set; }
        }

        public class TypeData
        {
            public string Name { get; set; }
            /// <summary>Family parameter id to value.</summary>
            public Dictionary<long, JToken> Values { get; set; } = new Dictionary<long, JToken>();
        }

        public class SchemaData
        {
            public Guid Guid { get; set; }
            public string Name { get; set; }
            public string Documentation { get; set; }
            public Dictionary<string, string> Fields { get; set; } = new Dictionary<string, string>();
        }

        public class ParameterData
        {
            public string BuiltIn { get; set; }
            public string Name { get; set; }
            public string Spec { get; set; }
            public StorageType Storage { get; set; }
            public bool ReadOnly { get; set; }
            public JToken Value { get; set; }
        }

        public class ElementData
        {
            public string Class { get; set; }
            public long Id { get; set; }
            public string Name { get; set; }
            public bool Pinned { get; set; }
            public long? LevelId { get; set; }
            public List<ParameterData> Parameters { get; set; } = new List<ParameterData>();
            /// <summary>Schema GUID to field values.</summary>
            public Dictionary<Guid, Dictionary<string, JToken>> Entities { get; set; } = new Dictionary<Guid, Dictionary<string, JToken>>();
            /// <summary>What the element's class keeps besides (geometry, view type, ...).</summary>
            public JObject Data { get; set; } = new JObject();
        }

        /// <summary>
        /// Only this JSON format is accepted, so a real binary .rfa file is refused, unlike Revit.
        /// </summary>
        public static FamilyFile Read(string path)
        {
            FamilyFile file = null;
            try { file = JsonConvert.DeserializeObject<FamilyFile>(System.IO.File.ReadAllText(path)); }
            catch (JsonException) { }
            if (file?.Format != FormatName)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException($"'{path}' is not a family file.");
            return file;
        }

        public void Write(string path) => System.IO.File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));

        public FamilyFile Clone() => JsonConvert.DeserializeObject<FamilyFile>(JsonConvert.SerializeObject(this));

        internal static JToken ToToken(object value) => value switch
        {
            null => JValue.CreateNull(),
            ElementId id => new JValue(id.Value),
            XYZ p => new JArray(p.X, p.Y, p.Z),
            _ => JToken.FromObject(value),
        };

        /// <summary>A stored value as the storage type (or field type) holds it; element ids go through the id map.</summary>
        internal static object FromToken(JToken token, Type type, Func<long, ElementId> mapId)
        {
            if (token == null || token.Type == JTokenType.Null) return null;
            if (type == typeof(ElementId)) return mapId(token.Value<long>());
            if (type == typeof(XYZ)) return ToXYZ(token);
            return token.ToObject(type);
        }

        internal static Type TypeOf(StorageType storage) => storage switch
        {
            StorageType.Integer => typeof(int),
            StorageType.Double => typeof(double),
            StorageType.String => typeof(string),
            StorageType.ElementId => typeof(ElementId),
            _ => typeof(object),
        };

        internal static XYZ ToXYZ(JToken token) => token is JArray a ? new XYZ((double)a[0], (double)a[1], (double)a[2]) : null;

        internal static JObject FromTransform(Transform t) =>
            new JObject { ["x"] = ToToken(t.BasisX), ["y"] = ToToken(t.BasisY), ["z"] = ToToken(t.BasisZ), ["o"] = ToToken(t.Origin) };

        internal static Transform ToTransform(JToken token)
        {
            var t = Transform.Identity;
            if (token is JObject o)
            {
                t.BasisX = ToXYZ(o["x"]); t.BasisY = ToXYZ(o["y"]); t.BasisZ = ToXYZ(o["z"]); t.Origin = ToXYZ(o["o"]);
            }
            return t;
        }

        internal static string Name(BuiltInParameter p) => p == BuiltInParameter.INVALID ? null : p.ToString();
        internal static BuiltInParameter BuiltInOf(string name) =>
            name != null && Enum.TryParse(name, out BuiltInParameter p) ? p : BuiltInParameter.INVALID;
        internal static ForgeTypeId Id(string typeId) => string.IsNullOrEmpty(typeId) ? null : new ForgeTypeId(typeId);
    }

    public partial class Element
    {
        /// <summary>Writes what the element's class keeps besides name and parameters.</summary>
        internal virtual void WriteData(JObject data)
        {
            if (Body != null)
                data["body"] = new JObject
                {
                    ["min"] = FamilyFile.ToToken(Body.LocalMin), ["max"] = FamilyFile.ToToken(Body.LocalMax),
                    ["transform"] = FamilyFile.FromTransform(Body.Transform), ["material"] = Body.MaterialId.Value,
                };
            if (Location is LocationPoint point)
                data["point"] = FamilyFile.ToToken(point.Point);
        }

        internal virtual void ReadData(JObject data, Func<long, ElementId> mapId)
        {
            if (data["body"] is JObject body)
                Body = new Solid(FamilyFile.ToXYZ(body["min"]), FamilyFile.ToXYZ(body["max"]), FamilyFile.ToTransform(body["transform"]),
                                 mapId(body.Value<long?>("material") ?? -1));
            if (data["point"] != null)
                Location = new LocationPoint(FamilyFile.ToXYZ(data["point"]));
        }
    }

    public partial class Level
    {
        internal override void WriteData(JObject data) { base.WriteData(data); data["elevation"] = Elevation; }
        internal override void ReadData(JObject data, Func<long, ElementId> mapId) { base.ReadData(data, mapId); Elevation = data.Value<double?>("elevation") ?? 0; }
    }

    public partial class View
    {
        internal override void WriteData(JObject data) { base.WriteData(data); data["viewType"] = ViewType.ToString(); data["isTemplate"] = IsTemplate; }

        internal override void ReadData(JObject data, Func<long, ElementId> mapId)
        {
            base.ReadData(data, mapId);
            if (Enum.TryParse(data.Value<string>("viewType"), out ViewType type)) ViewType = type;
            IsTemplate = data.Value<bool?>("isTemplate") ?? false;
        }
    }

    public partial class ViewFamilyType
    {
        internal override void WriteData(JObject data) { base.WriteData(data); data["viewFamily"] = ViewFamily.ToString(); }

        internal override void ReadData(JObject data, Func<long, ElementId> mapId)
        {
            base.ReadData(data, mapId);
            if (Enum.TryParse(data.Value<string>("viewFamily"), out ViewFamily family)) ViewFamily = family;
        }
    }

    public partial class ReferencePlane
    {
        internal override void WriteData(JObject data)
        {
            base.WriteData(data);
            data["bubbleEnd"] = FamilyFile.ToToken(BubbleEnd); data["freeEnd"] = FamilyFile.ToToken(FreeEnd); data["cutVector"] = FamilyFile.ToToken(CutVector);
        }

        internal override void ReadData(JObject data, Func<long, ElementId> mapId)
        {
            base.ReadData(data, mapId);
            BubbleEnd = FamilyFile.ToXYZ(data["bubbleEnd"]) ?? BubbleEnd;
            FreeEnd = FamilyFile.ToXYZ(data["freeEnd"]) ?? FreeEnd;
            CutVector = FamilyFile.ToXYZ(data["cutVector"]) ?? CutVector;
        }
    }

    public partial class ImportInstance
    {
        internal override void WriteData(JObject data)
        {
            base.WriteData(data);
            data["source"] = SourcePath; data["sketch"] = IsSketch; data["transform"] = FamilyFile.FromTransform(Transform);
        }

        internal override void ReadData(JObject data, Func<long, ElementId> mapId)
        {
            base.ReadData(data, mapId);
            SourcePath = data.Value<string>("source"); IsSketch = data.Value<bool?>("sketch") ?? false; Transform = FamilyFile.ToTransform(data["transform"]);
        }
    }

    public partial class ConnectorElement
    {
        internal override void WriteData(JObject data)
        {
            base.WriteData(data);
            data["domain"] = Domain.ToString();
            data["shape"] = Shape.ToString();
            data["systemType"] = SystemType == null ? null : $"{SystemType.GetType().FullName}:{SystemType}";
            data["origin"] = FamilyFile.ToToken(Origin);
            if (HostReference != null)
                data["host"] = new JObject { ["element"] = HostReference.ElementId.Value, ["face"] = HostReference.FaceIndex };
        }

        internal override void ReadData(JObject data, Func<long, ElementId> mapId)
        {
            base.ReadData(data, mapId);
            Domain = Enum.Parse<Domain>(data.Value<string>("domain"));
            Shape = Enum.Parse<ConnectorProfileType>(data.Value<string>("shape"));
            var system = data.Value<string>("systemType")?.Split(':');
            if (system != null) SystemType = Enum.Parse(typeof(ConnectorElement).Assembly.GetType(system[0]), system[1]);
            Origin = FamilyFile.ToXYZ(data["origin"]) ?? XYZ.Zero;
            if (data["host"] is JObject host)
                HostReference = new Reference(mapId(host.Value<long>("element")), host.Value<int>("face"));
        }
    }
}
