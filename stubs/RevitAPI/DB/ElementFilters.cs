// Stand-in for Revit's parameter filters (ElementFilter, ElementParameterFilter, FilterRule, SharedParameterApplicableRule,
// FilterStringRule with ParameterValueProvider and FilterStringEquals) and FilteredElementCollector.WherePasses: each
// filter is a test of one element in memory. A built-in parameter an element lacks is read the way Revit computes it
// where the project relies on it (SYMBOL_NAME_PARAM: the name of an instance's type).
namespace Autodesk.Revit.DB
{
    public abstract partial class ElementFilter
    {
        public bool Inverted { get; protected set; }

        /// <summary>True when the element passes the filter.</summary>
        public bool PassesFilter(Element element) => element != null && Passes(element) != Inverted;

        internal abstract bool Passes(Element element);
    }

    public partial class FilteredElementCollector
    {
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);
    }

    public abstract partial class FilterRule
    {
        internal abstract bool Passes(Element element);
    }

    public partial class ElementParameterFilter : ElementFilter
    {
        private readonly IList<FilterRule> m_rules;

        public ElementParameterFilter(FilterRule rule) : this(new List<FilterRule> { rule }, false) { }

        public ElementParameterFilter(IList<FilterRule> rules, bool inverted)
        {
            m_rules = rules.ToList();
            Inverted = inverted;
        }

        internal override bool Passes(Element element) => m_rules.All(rule => rule.Passes(element));
    }

    /// <summary>Passes the elements a parameter of that name applies to (on the element or, for an instance, its type).</summary>
    public partial class SharedParameterApplicableRule : FilterRule
    {
        public SharedParameterApplicableRule(string parameterName) { ParameterName = parameterName; }

        public string ParameterName { get; }

        internal override bool Passes(Element element) =>
            element.LookupParameter(ParameterName) != null
            || (element is FamilyInstance instance && instance.Symbol?.LookupParameter(ParameterName) != null);
    }

    public abstract partial class ValueProvider
    {
        internal abstract Parameter GetParameter(Element element);
        internal abstract string GetString(Element element);
    }

    public partial class ParameterValueProvider : ValueProvider
    {
        public ParameterValueProvider(ElementId parameter) { Parameter = parameter; }

        public ElementId Parameter { get; }

        private BuiltInParameter BuiltIn => (BuiltInParameter)Parameter.Value;

        internal override Parameter GetParameter(Element element) =>
            element.get_Parameter(BuiltIn) ?? element.Parameters.Cast<Parameter>().FirstOrDefault(p => p.Id == Parameter);

        internal override string GetString(Element element)
        {
            var parameter = GetParameter(element);
            if (parameter != null)
                return parameter.StorageType == StorageType.String ? parameter.AsString() : parameter.AsValueString();
            if (BuiltIn == BuiltInParameter.SYMBOL_NAME_PARAM)
                return element is FamilyInstance instance ? instance.Symbol?.Name : element is ElementType ? element.Name : null;
            return null;
        }
    }

    public abstract partial class FilterStringRuleEvaluator
    {
        internal abstract bool Evaluate(string value, string ruleString, bool caseSensitive);
    }

    public partial class FilterStringEquals : FilterStringRuleEvaluator
    {
        internal override bool Evaluate(string value, string ruleString, bool caseSensitive) =>
            string.Equals(value, ruleString, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    public partial class FilterStringRule : FilterRule
    {
        private readonly ValueProvider m_valueProvider;
        private readonly FilterStringRuleEvaluator m_evaluator;

        public FilterStringRule(ValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString)
        {
            m_valueProvider = valueProvider;
            m_evaluator = evaluator;
            RuleString = ruleString;
        }

        public string RuleString { get; }

        internal override bool Passes(Element element)
        {
            var value = m_valueProvider.GetString(element);
            return value != null && m_evaluator.Evaluate(value, RuleString, caseSensitive: false);
        }
    }
}
