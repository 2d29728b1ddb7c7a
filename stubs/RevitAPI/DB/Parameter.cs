// Stand-in for Revit's Parameter, Definition and ParameterSet: a named, typed value held on an element.
using System.Collections;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

    public abstract partial class Definition
    {
        protected Definition(string name, ForgeTypeId dataType, ForgeTypeId groupTypeId)
        {
            Name = name;
            DataType = dataType ?? new ForgeTypeId();
            GroupTypeId = groupTypeId ?? DB.GroupTypeId.General;
        }

        public string Name { get; internal set; }
        internal ForgeTypeId DataType { get; }
        internal ForgeTypeId GroupTypeId { get; set; }

        public ForgeTypeId GetDataType() => DataType;
        public ForgeTypeId GetGroupTypeId() => GroupTypeId;
    }

    /// <summary>The definition of a parameter that lives in a document (built-in or family/project parameter).</summary>
    public partial class InternalDefinition : Definition
    {
        public InternalDefinition(string name, ForgeTypeId dataType, ForgeTypeId groupTypeId = null,
            BuiltInParameter builtInParameter = BuiltInParameter.INVALID)
            : base(name, dataType, groupTypeId)
        {
            BuiltInParameter = builtInParameter;
        }

        public BuiltInParameter BuiltInParameter { get; }
    }

    public partial class Parameter : IDisposable
    {
        private static long s_nextId = 1_000_000_000;
        private object m_value;

        /// <summary>Creates a parameter; the stand-in's elements hold these in <see cref="Element.AddParameter"/>.</summary>
        public Parameter(Definition definition, StorageType storageType, object value = null, bool isReadOnly = false)
        {
            Definition = definition;
            StorageType = storageType;
            IsReadOnly = isReadOnly;
            var bip = (definition as InternalDefinition)?.BuiltInParameter ?? BuiltInParameter.INVALID;
            Id = bip != BuiltInParameter.INVALID ? new ElementId(bip) : new ElementId(Interlocked.Increment(ref s_nextId));
            m_value = value;
            HasValue = value != null;
        }

        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; internal set; }
        public bool HasValue { get; private set; }
        public ElementId Id { get; internal set; }
        public Element Element { get; internal set; }
        public Guid GUID { get; internal set; } = Guid.Empty;

        /// <summary>The raw stored value (int, double, string or ElementId).</summary>
        internal object RawValue => m_value;

        public string AsString() => StorageType == StorageType.String ? (string)m_value : null;
        public int AsInteger() => StorageType == StorageType.Integer && m_value != null ? Convert.ToInt32(m_value) : 0;
        public double AsDouble() => StorageType == StorageType.Double && m_value != null ? Convert.ToDouble(m_value) : 0.0;
        public ElementId AsElementId() => StorageType == StorageType.ElementId ? (m_value as ElementId ?? ElementId.InvalidElementId) : ElementId.InvalidElementId;

        public string AsValueString()
        {
            if (!HasValue) return null;
            var spec = Definition?.GetDataType();
            switch (StorageType)
            {
                case StorageType.String:
                    return AsString();
                case StorageType.Integer:
                    if (spec == SpecTypeId.Boolean.YesNo) return AsInteger() != 0 ? "Yes" : "No";
                    return AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.Double:
                    return UnitFormatUtils.Format(Element?.Document?.GetUnits() ?? new Units(UnitSystem.Metric), spec, AsDouble(), false, null);
                case StorageType.ElementId:
                    var id = AsElementId();
                    var doc = Element?.Document;
                    return doc?.GetElement(id)?.Name ?? (doc != null ? Category.GetCategory(doc, id)?.Name : null) ?? id.ToString();
            }
            return null;
        }

        public ForgeTypeId GetUnitTypeId() => UnitUtils.GetDefaultUnit(Definition?.GetDataType());

        public bool Set(int value) => Store(StorageType.Integer, value);
        public bool Set(double value) => Store(StorageType.Double, value);
        public bool Set(string value) => Store(StorageType.String, value);
        public bool Set(ElementId value) => Store(StorageType.ElementId, value);

        private bool Store(StorageType type, object value)
        {
            if (IsReadOnly)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException($"The parameter '{Definition?.Name}' is read-only.");
            if (type != StorageType)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException($"The parameter '{Definition?.Name}' does not store {type} values.");
            if (!GenericForm.AcceptsValue(this, value))
                return false;
            m_value = value;
            HasValue = value != null;
            return true;
        }

        /// <summary>Sets the value without the read-only check (the stand-in's own updates, e.g. formulas).</summary>
        internal void SetInternal(object value) { m_value = value; HasValue = value != null; }

        public void Dispose() { }
    }

    public partial class ParameterSet : IEnumerable
    {
        private readonly List<Parameter> m_parameters;
        internal ParameterSet(IEnumerable<Parameter> parameters) { m_parameters = parameters.ToList(); }
        public IEnumerator GetEnumerator() => m_parameters.GetEnumerator();
    }
}
