// Stand-in for Revit's FamilyManager, FamilyType(Set) and FamilyParameter(Set): a family document's types, parameters, values and formulas.
using System.Collections;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public partial class FamilyParameter
    {
        internal FamilyParameter(ElementId id, Definition definition, StorageType storageType, bool isInstance, bool isReadOnly = false)
        {
            Id = id;
            Definition = definition;
            StorageType = storageType;
            IsInstance = isInstance;
            IsReadOnly = isReadOnly;
        }

        public ElementId Id { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsInstance { get; internal set; }
        public bool IsReadOnly { get; }
        public Guid GUID { get; internal set; } = Guid.Empty;
        public string Formula { get; internal set; }
        public bool IsDeterminedByFormula => !string.IsNullOrEmpty(Formula);
        public bool CanAssignFormula => !IsReadOnly && StorageType != StorageType.ElementId;

        public ForgeTypeId GetUnitTypeId() => UnitUtils.GetDefaultUnit(Definition?.GetDataType());

        internal BuiltInParameter BuiltInParameter => (Definition as InternalDefinition)?.BuiltInParameter ?? BuiltInParameter.INVALID;
    }

    public partial class FamilyType
    {
        internal FamilyType(string name) { Name = name; }

        internal readonly Dictionary<FamilyParameter, object> Values = new Dictionary<FamilyParameter, object>();

        public string Name { get; internal set; }

        public bool HasValue(FamilyParameter parameter) => parameter != null && Values.TryGetValue(parameter, out var v) && v != null;
        public string AsString(FamilyParameter parameter) => parameter?.StorageType == StorageType.String ? Get(parameter) as string : null;
        public int? AsInteger(FamilyParameter parameter) => parameter?.StorageType == StorageType.Integer && Get(parameter) is object v ? Convert.ToInt32(v) : null;
        public double? AsDouble(FamilyParameter parameter) => parameter?.StorageType == StorageType.Double && Get(parameter) is object v ? Convert.ToDouble(v) : null;
        public ElementId AsElementId(FamilyParameter parameter) => parameter?.StorageType == StorageType.ElementId ? Get(parameter) as ElementId : null;

        private object Get(FamilyParameter parameter) => parameter != null && Values.TryGetValue(parameter, out var v) ? v : null;
    }

    public partial class FamilyTypeSet : IEnumerable
    {
        private readonly List<FamilyType> m_types;
        internal FamilyTypeSet(IEnumerable<FamilyType> types) { m_types = types.ToList(); }
        public int Size => m_types.Count;
        public IEnumerator GetEnumerator() => m_types.GetEnumerator();
    }

    public partial class FamilyParameterSet : IEnumerable
    {
        private readonly List<FamilyParameter> m_parameters;
        internal FamilyParameterSet(IEnumerable<FamilyParameter> parameters) { m_parameters = parameters.ToList(); }
        public IEnumerator GetEnumerator() => m_parameters.GetEnumerator();
    }

    public partial class FamilyManager
    {
        private readonly Document m_document;
        internal readonly List<FamilyParameter> ParameterList = new List<FamilyParameter>();
        internal readonly List<FamilyType> TypeList = new List<FamilyType>();
        private FamilyType m_currentType;

        internal FamilyManager(Document document) { m_document = document; }

        public FamilyTypeSet Types => new FamilyTypeSet(TypeList);
        public FamilyParameterSet Parameters => new FamilyParameterSet(ParameterList);
        public IList<FamilyParameter> GetParameters() => ParameterList.ToList();

        public FamilyType CurrentType
        {
            get => m_currentType;
            set
            {
                if (value == null || !TypeList.Contains(value))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The type is not a type of this family.");
                m_currentType = value;
            }
        }

        public FamilyType NewType(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName) || TypeList.Any(t => t.Name == typeName))
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The type name '{typeName}' is empty or already in use.");
            var type = new FamilyType(typeName);
            if (m_currentType != null)
                foreach (var pair in m_currentType.Values)
                    type.Values[pair.Key] = pair.Value;
            TypeList.Add(type);
            return m_currentType = type;
        }

        public void DeleteCurrentType()
        {
            if (m_currentType == null) return;
            TypeList.Remove(m_currentType);
            m_currentType = TypeList.FirstOrDefault();
        }

        public FamilyParameter get_Parameter(string name) => ParameterList.FirstOrDefault(p => p.Definition.Name == name);
        public FamilyParameter get_Parameter(BuiltInParameter parameterId) =>
            parameterId == BuiltInParameter.INVALID ? null : ParameterList.FirstOrDefault(p => p.BuiltInParameter == parameterId);

        /// <summary>The storage type Revit gives a parameter of a spec.</summary>
        public static StorageType StorageTypeOf(ForgeTypeId spec)
        {
            if (spec == SpecTypeId.Boolean.YesNo || spec == SpecTypeId.Int.Integer || spec == SpecTypeId.Int.NumberOfPoles)
                return StorageType.Integer;
            if (spec == SpecTypeId.String.Text || spec == SpecTypeId.String.MultilineText || spec == SpecTypeId.String.Url || spec == SpecTypeId.Custom)
                return StorageType.String;
            if (spec != null && (spec.TypeId.StartsWith("autodesk.spec.reference:") || Category.IsBuiltInCategory(spec)))
                return StorageType.ElementId;
            return StorageType.Double;
        }

        public FamilyParameter AddParameter(string parameterName, ForgeTypeId groupTypeId, ForgeTypeId specTypeId, bool isInstance)
            => Add(new InternalDefinition(parameterName, specTypeId, groupTypeId), StorageTypeOf(specTypeId), isInstance);

        /// <summary>
        /// No open transaction is checked here, unlike Revit, which throws outside one.
        /// </summary>
        internal FamilyParameter Add(Definition definition, StorageType storageType, bool isInstance, bool isReadOnly = false, ElementId id = null)
        {
            if (string.IsNullOrWhiteSpace(definition.Name) || get_Parameter(definition.Name) != null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException($"The parameter name '{definition.Name}' is empty or already in use.");
            var parameter = new FamilyParameter(id ?? m_document.NewElementId(), definition, storageType, isInstance, isReadOnly);
            ParameterList.Add(parameter);
            return parameter;
        }

        public void Set(FamilyParameter parameter, int value) => SetValue(parameter, StorageType.Integer, value);
        public void Set(FamilyParameter parameter, double value) => SetValue(parameter, StorageType.Double, value);
        public void Set(FamilyParameter parameter, string value) => SetValue(parameter, StorageType.String, value);
        public void Set(FamilyParameter parameter, ElementId value) => SetValue(parameter, StorageType.ElementId, value);

        private void SetValue(FamilyParameter parameter, StorageType storageType, object value)
        {
            if (parameter == null || !ParameterList.Contains(parameter))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The parameter is not a parameter of this family.");
            if (m_currentType == null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The family has no current type.");
            if (parameter.IsReadOnly || parameter.IsDeterminedByFormula)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException($"The parameter '{parameter.Definition.Name}' is read-only or driven by a formula.");
            if (parameter.StorageType != storageType)
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The parameter '{parameter.Definition.Name}' does not store {storageType} values.");
            m_currentType.Values[parameter] = value;
        }

        /// <summary>Sets (or with null/empty clears) a formula; its value is computed into every type.</summary>
        public void SetFormula(FamilyParameter parameter, string formula)
        {
            if (parameter == null || !ParameterList.Contains(parameter))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The parameter is not a parameter of this family.");
            if (string.IsNullOrEmpty(formula)) { parameter.Formula = null; return; }
            if (!parameter.CanAssignFormula)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException($"The parameter '{parameter.Definition.Name}' cannot have a formula.");
            var value = FormulaEvaluator.Evaluate(formula, parameter.StorageType, name => get_Parameter(name), m_currentType);
            // A number written as the formula is read in the parameter's display unit.
            if (value is double number && double.TryParse(formula, NumberStyles.Float, CultureInfo.InvariantCulture, out _) && UnitUtils.IsMeasurableSpec(parameter.Definition.GetDataType()))
                value = UnitUtils.ConvertToInternalUnits(number, parameter.GetUnitTypeId());
            parameter.Formula = formula;
            foreach (var type in TypeList)
                type.Values[parameter] = value;
        }
    }

    /// <summary>
    /// Evaluates family formulas as far as the project writes them: quoted strings, numbers, a parameter's name,
    /// simple comparisons ("1 > 0"), and not/and/or over those.
    /// </summary>
    internal static class FormulaEvaluator
    {
        /// <summary>
        /// Arithmetic and if() make this throw, though Revit formulas accept them.
        /// </summary>
        public static object Evaluate(string formula, StorageType storageType, Func<string, FamilyParameter> lookup, FamilyType type)
        {
            var value = Value(formula.Trim(), lookup, type);
            switch (storageType)
            {
                case StorageType.String:
                    return value as string ?? throw Invalid(formula);
                case StorageType.Integer:
                    return value is bool b ? (b ? 1 : 0) : value is double d ? (int)Math.Round(d) : throw Invalid(formula);
                case StorageType.Double:
                    return value is double x ? x : value is bool y ? (y ? 1.0 : 0.0) : throw Invalid(formula);
            }
            throw Invalid(formula);
        }

        private static Exception Invalid(string formula) =>
            new Autodesk.Revit.Exceptions.ArgumentException($"The formula '{formula}' is not valid for this parameter.");

        private static object Value(string text, Func<string, FamilyParameter> lookup, FamilyType type)
        {
            text = text.Trim();
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' && text.IndexOf('"', 1) == text.Length - 1)
                return text.Substring(1, text.Length - 2);
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                return number;
            foreach (var (fn, all) in new[] { ("and(", true), ("or(", false) })
                if (text.StartsWith(fn, StringComparison.OrdinalIgnoreCase) && text.EndsWith(")"))
                {
                    var parts = text.Substring(fn.Length, text.Length - fn.Length - 1).Split(',').Select(p => Truth(Value(p, lookup, type))).ToList();
                    return all ? parts.All(p => p) : parts.Any(p => p);
                }
            if (text.StartsWith("not(", StringComparison.OrdinalIgnoreCase) && text.EndsWith(")"))
                return !Truth(Value(text.Substring(4, text.Length - 5), lookup, type));
            foreach (var op in new[] { ">=", "<=", "<>", ">", "<", "=" })
            {
                var at = text.IndexOf(op, StringComparison.Ordinal);
                if (at <= 0) continue;
                var left = Value(text.Substring(0, at), lookup, type);
                var right = Value(text.Substring(at + op.Length), lookup, type);
                if (left is string || right is string)
                    return op == "=" ? Equals(left, right) : op == "<>" ? !Equals(left, right) : throw Invalid(text);
                var l = Number(left); var r = Number(right);
                switch (op)
                {
                    case ">=": return l >= r;
                    case "<=": return l <= r;
                    case "<>": return l != r;
                    case ">": return l > r;
                    case "<": return l < r;
                    default: return l == r;
                }
            }
            var parameter = lookup(text);
            if (parameter != null && type != null && type.Values.TryGetValue(parameter, out var stored) && stored != null)
                return stored is string s ? s : parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo ? Convert.ToInt32(stored) != 0 : (object)Convert.ToDouble(stored);
            throw Invalid(text);
        }

        private static bool Truth(object value) => value is bool b ? b : throw Invalid(Convert.ToString(value));
        private static double Number(object value) => value is double d ? d : value is bool b ? (b ? 1 : 0) : throw Invalid(Convert.ToString(value));
    }
}
