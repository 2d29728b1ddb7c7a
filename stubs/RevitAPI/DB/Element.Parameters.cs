// Stand-in for Revit's Element members about parameters, category, type and level.
namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        private List<Parameter> m_parameters = new List<Parameter>();
        private Category m_category;

        /// <summary>The element's category (for elements in a family document: the family's category unless set).</summary>
        public virtual Category Category
        {
            get
            {
                if (m_category != null || !(get_Parameter(BuiltInParameter.FAMILY_ELEM_SUBCATEGORY) is Parameter subcategory))
                    return m_category;
                return Category.GetCategory(Document, subcategory.AsElementId()) ?? Document?.OwnerFamily?.FamilyCategory;
            }
            internal set => m_category = value;
        }

        public bool Pinned { get; set; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;

        /// <summary>Stand-in only: gives the element a parameter (what Revit's schema would give it).</summary>
        public Parameter AddParameter(Parameter parameter)
        {
            parameter.Element = this;
            m_parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Stand-in only: gives the element a built-in parameter with a name, storage type and value.</summary>
        public Parameter AddParameter(BuiltInParameter builtInParameter, string name, StorageType storageType, object value = null,
            ForgeTypeId spec = null, bool isReadOnly = false)
            => AddParameter(new Parameter(new InternalDefinition(name, spec, null, builtInParameter), storageType, value, isReadOnly));

        /// <summary>Stand-in only: gives the element a named (project/family/shared) parameter.</summary>
        public Parameter AddParameter(string name, StorageType storageType, object value = null, ForgeTypeId spec = null,
            ForgeTypeId group = null, bool isReadOnly = false)
            => AddParameter(new Parameter(new InternalDefinition(name, spec, group), storageType, value, isReadOnly));

        /// <summary>Stand-in only: removes a parameter from the element.</summary>
        public bool RemoveParameter(Parameter parameter) => m_parameters.Remove(parameter);

        /// <summary>The parameters this element holds itself (subclasses add the ones they pass through).</summary>
        protected virtual IEnumerable<Parameter> AllParameters => m_parameters;

        public ParameterSet Parameters => new ParameterSet(AllParameters);

        public IList<Parameter> GetOrderedParameters() => AllParameters.ToList();

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            parameterId == BuiltInParameter.INVALID ? null
                : AllParameters.FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == parameterId);

        public Parameter LookupParameter(string name) => AllParameters.FirstOrDefault(p => p.Definition?.Name == name);

        public IList<Parameter> GetParameters(string name) => AllParameters.Where(p => p.Definition?.Name == name).ToList();

        /// <summary>Stand-in only: sets a parameter's value whatever its read-only state, adding it when missing.</summary>
        public Parameter SetParameterValue(BuiltInParameter parameterId, string name, StorageType storageType, object value)
        {
            var parameter = get_Parameter(parameterId) ?? AddParameter(parameterId, name, storageType);
            parameter.SetInternal(value);
            return parameter;
        }
    }
}
