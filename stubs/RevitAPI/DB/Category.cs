// Stand-in for Revit's Category, Categories, CategoryNameMap and Settings: built-in categories by id, and subcategories.
using System.Collections;

namespace Autodesk.Revit.DB
{
    public enum CategoryType { Invalid = 0, Model = 1, Annotation = 2 }

    public partial class Category
    {
        /// <summary>Display name and Forge kind ("family" for loadable categories, "local" for system ones).</summary>
        private static readonly Dictionary<BuiltInCategory, (string Name, string Kind)> s_builtIns = new()
        {
            [BuiltInCategory.OST_Walls] = ("Walls", "local"),
            [BuiltInCategory.OST_Windows] = ("Windows", "family"),
            [BuiltInCategory.OST_Doors] = ("Doors", "family"),
            [BuiltInCategory.OST_Floors] = ("Floors", "local"),
            [BuiltInCategory.OST_Roofs] = ("Roofs", "local"),
            [BuiltInCategory.OST_Ceilings] = ("Ceilings", "local"),
            [BuiltInCategory.OST_Furniture] = ("Furniture", "family"),
            [BuiltInCategory.OST_Columns] = ("Columns", "family"),
            [BuiltInCategory.OST_Stairs] = ("Stairs", "local"),
            [BuiltInCategory.OST_StairsRailing] = ("Railings", "family"),
            [BuiltInCategory.OST_GenericAnnotation] = ("Generic Annotations", "family"),
            [BuiltInCategory.OST_GenericModel] = ("Generic Models", "family"),
            [BuiltInCategory.OST_Casework] = ("Casework", "family"),
            [BuiltInCategory.OST_ElectricalEquipment] = ("Electrical Equipment", "family"),
            [BuiltInCategory.OST_ElectricalFixtures] = ("Electrical Fixtures", "family"),
            [BuiltInCategory.OST_FurnitureSystems] = ("Furniture Systems", "family"),
            [BuiltInCategory.OST_LightingFixtures] = ("Lighting Fixtures", "family"),
            [BuiltInCategory.OST_MechanicalEquipment] = ("Mechanical Equipment", "family"),
            [BuiltInCategory.OST_PlumbingFixtures] = ("Plumbing Fixtures", "family"),
            [BuiltInCategory.OST_Parking] = ("Parking", "family"),
            [BuiltInCategory.OST_Site] = ("Site", "family"),
            [BuiltInCategory.OST_StructuralFraming] = ("Structural Framing", "family"),
            [BuiltInCategory.OST_StructuralColumns] = ("Structural Columns", "family"),
            [BuiltInCategory.OST_SpecialityEquipment] = ("Specialty Equipment", "family"),
            [BuiltInCategory.OST_Planting] = ("Planting", "family"),
            [BuiltInCategory.OST_Entourage] = ("Entourage", "family"),
            [BuiltInCategory.OST_Mass] = ("Mass", "family"),
            [BuiltInCategory.OST_DuctTerminal] = ("Air Terminals", "family"),
            [BuiltInCategory.OST_PipeAccessory] = ("Pipe Accessories", "family"),
            [BuiltInCategory.OST_CommunicationDevices] = ("Communication Devices", "family"),
            [BuiltInCategory.OST_DataDevices] = ("Data Devices", "family"),
            [BuiltInCategory.OST_FireAlarmDevices] = ("Fire Alarm Devices", "family"),
            [BuiltInCategory.OST_LightingDevices] = ("Lighting Devices", "family"),
            [BuiltInCategory.OST_Sprinklers] = ("Sprinklers", "family"),
        };

        internal Category(ElementId id, string name, BuiltInCategory builtInCategory, Category parent)
        {
            Id = id;
            Name = name;
            BuiltInCategory = builtInCategory;
            Parent = parent;
        }

        public ElementId Id { get; }
        public string Name { get; internal set; }
        public BuiltInCategory BuiltInCategory { get; }
        public Category Parent { get; }
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();
        public CategoryType CategoryType => BuiltInCategory == BuiltInCategory.OST_GenericAnnotation ? CategoryType.Annotation : CategoryType.Model;

        public static Category GetCategory(Document document, BuiltInCategory categoryId) =>
            document.Settings.Categories[categoryId];

        public static Category GetCategory(Document document, ElementId categoryId) =>
            document.Settings.Categories.Find(categoryId);

        /// <summary>"autodesk.revit.category.family:genericModel-1.0.0" from OST_GenericModel.</summary>
        public static ForgeTypeId GetBuiltInCategoryTypeId(BuiltInCategory categoryId)
        {
            if (!s_builtIns.TryGetValue(categoryId, out var info))
                return new ForgeTypeId();
            var name = categoryId.ToString().Substring("OST_".Length);
            return new ForgeTypeId($"autodesk.revit.category.{info.Kind}:{char.ToLowerInvariant(name[0])}{name.Substring(1)}-1.0.0");
        }

        public static bool IsBuiltInCategory(ForgeTypeId categoryTypeId) => GetBuiltInCategory(categoryTypeId) != BuiltInCategory.INVALID;

        public static BuiltInCategory GetBuiltInCategory(ForgeTypeId categoryTypeId) =>
            s_builtIns.Keys.FirstOrDefault(b => GetBuiltInCategoryTypeId(b).SameTypeIdsExceptVersion(categoryTypeId), BuiltInCategory.INVALID);

        internal static bool TryGetBuiltIn(BuiltInCategory categoryId, out string name)
        {
            var found = s_builtIns.TryGetValue(categoryId, out var info);
            name = info.Name;
            return found;
        }

        public override string ToString() => Name;
    }

    /// <summary>Subcategories by name.</summary>
    public partial class CategoryNameMap : IEnumerable
    {
        private readonly Dictionary<string, Category> m_map = new Dictionary<string, Category>(StringComparer.OrdinalIgnoreCase);
        public bool Contains(string name) => m_map.ContainsKey(name);
        internal void Insert(Category category) => m_map[category.Name] = category;
        public IEnumerator GetEnumerator() => m_map.Values.ToList().GetEnumerator();
    }

    /// <summary>The document's categories: built-in ones on demand, and the subcategories made in it.</summary>
    public partial class Categories : IEnumerable
    {
        private readonly Document m_document;
        private readonly Dictionary<ElementId, Category> m_byId = new Dictionary<ElementId, Category>();

        internal Categories(Document document) { m_document = document; }

        public Category this[BuiltInCategory categoryId] => Get(categoryId);

        private Category Get(BuiltInCategory categoryId)
        {
            var id = new ElementId(categoryId);
            if (m_byId.TryGetValue(id, out var category))
                return category;
            if (!Category.TryGetBuiltIn(categoryId, out var name))
                return null;
            return m_byId[id] = new Category(id, name, categoryId, null);
        }

        public Category this[string name] =>
            this.Cast<Category>().FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>A category or subcategory by id (built-in ids included).</summary>
        internal Category Find(ElementId id)
        {
            if (id == null) return null;
            if (m_byId.TryGetValue(id, out var category)) return category;
            return Enum.IsDefined(typeof(BuiltInCategory), id.Value) ? this[(BuiltInCategory)id.Value] : null;
        }

        public Category NewSubcategory(Category parentCategory, string name)
        {
            if (parentCategory == null || string.IsNullOrWhiteSpace(name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("A parent category and a name are required.");
            if (parentCategory.Parent != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException($"'{parentCategory.Name}' cannot have subcategories.");
            if (parentCategory.SubCategories.Contains(name))
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The subcategory '{name}' already exists.");
            var sub = new Category(m_document.NewElementId(), name, BuiltInCategory.INVALID, parentCategory);
            parentCategory.SubCategories.Insert(sub);
            m_byId[sub.Id] = sub;
            return sub;
        }

        /// <summary>The categories and subcategories in use (built-in top-level categories on demand).</summary>
        public IEnumerator GetEnumerator()
        {
            foreach (BuiltInCategory b in Enum.GetValues(typeof(BuiltInCategory)))
                _ = this[b];
            return m_byId.Values.Where(c => c.Parent == null).ToList().GetEnumerator();
        }
    }

    public partial class Settings
    {
        internal Settings(Document document) { Categories = new Categories(document); }
        public Categories Categories { get; }
    }

    public partial class Document
    {
        private Settings m_settings;
        public Settings Settings => m_settings ??= new Settings(this);

        /// <summary>A new id from the document's counter, for things that are not elements (subcategories, parameters).</summary>
        internal ElementId NewElementId() => new ElementId(Interlocked.Increment(ref s_nextId));
    }
}
