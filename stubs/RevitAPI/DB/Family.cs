// Stand-in for Revit's Family, ElementType, FamilySymbol, FamilyInstance, Level and Material elements.
namespace Autodesk.Revit.DB
{
    public partial class Family : Element
    {
        private Category m_familyCategory;

        /// <summary>The family's category (the Category property gives the same), taken by its id in the family's document.</summary>
        public Category FamilyCategory
        {
            get => m_familyCategory;
            set { CheckModifiable(); m_familyCategory = Document == null ? value : Category.GetCategory(Document, value?.Id); }
        }

        public ElementId FamilyCategoryId
        {
            get => m_familyCategory?.Id ?? ElementId.InvalidElementId;
            set
            {
                var category = Document == null ? null : Category.GetCategory(Document, value);
                if (category == null || category.Parent != null)
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The category id is not a valid family category.");
                CheckModifiable();
                m_familyCategory = category;
            }
        }

        public override Category Category { get => m_familyCategory; internal set => m_familyCategory = value; }


        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document?.AllElements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id)
                                   ?? Enumerable.Empty<ElementId>());

        public bool IsAppropriateCategoryId(ElementId categoryId)
        {
            var category = Document == null ? null : Category.GetCategory(Document, categoryId);
            return category != null && category.Parent == null && category.CategoryType == CategoryType.Model;
        }
    }

    public partial class ElementType : Element
    {
        public virtual string FamilyName => string.Empty;
    }

    public partial class FamilySymbol : ElementType
    {
        public FamilySymbol(Family family) { Family = family; }

        public Family Family { get; }
        public override string FamilyName => Family?.Name ?? string.Empty;
        public override Category Category { get => Family?.FamilyCategory; internal set { } }
        public bool IsActive { get; private set; }
        public void Activate() => IsActive = true;
    }

    public abstract partial class Location
    {
    }

    public partial class LocationPoint : Location
    {
        public LocationPoint(XYZ point, double rotation = 0) { Point = point; Rotation = rotation; }
        public XYZ Point { get; set; }
        public double Rotation { get; internal set; }
    }

    public partial class Instance : Element { }

    public partial class Element
    {
        /// <summary>Where the element stands (a point for family instances).</summary>
        public Location Location { get; protected internal set; }
    }

    public partial class FamilyInstance : Instance
    {
        public FamilyInstance(FamilySymbol symbol, XYZ point, Element host = null)
        {
            Symbol = symbol;
            Host = host;
            Location = new LocationPoint(point ?? XYZ.Zero);
            AddInstanceParameters();
        }

        public FamilySymbol Symbol { get; set; }
        public Element Host { get; }
        public override Category Category { get => Symbol?.Category; internal set { } }
        public override string Name { get => Symbol?.Name ?? base.Name; set => base.Name = value; }
    }

    public partial class Level : Element
    {
        public double Elevation { get; set; }
    }

    public partial class Material : Element { }
}
