// Stand-in for Revit's extensible storage: schemas (a session-wide registry), entities with simple fields, DataStorage elements.
namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public }

    public partial class Field
    {
        internal Field(Schema schema, string name, Type valueType, string documentation)
        { Schema = schema; FieldName = name; ValueType = valueType; Documentation = documentation; }

        public Schema Schema { get; }
        public string FieldName { get; }
        public Type ValueType { get; }
        public string Documentation { get; }
    }

    public partial class Schema
    {
        private static readonly Dictionary<Guid, Schema> s_registry = new Dictionary<Guid, Schema>();
        private readonly List<Field> m_fields = new List<Field>();

        internal Schema(Guid guid, string name, string documentation, AccessLevel read, AccessLevel write, IEnumerable<(string Name, Type Type, string Doc)> fields)
        {
            GUID = guid; SchemaName = name; Documentation = documentation; ReadAccessLevel = read; WriteAccessLevel = write;
            foreach (var f in fields) m_fields.Add(new Field(this, f.Name, f.Type, f.Doc));
        }

        public Guid GUID { get; }
        public string SchemaName { get; }
        public string Documentation { get; }
        public AccessLevel ReadAccessLevel { get; }
        public AccessLevel WriteAccessLevel { get; }

        public IList<Field> ListFields() => m_fields.ToList();
        public Field GetField(string fieldName) => m_fields.FirstOrDefault(f => f.FieldName == fieldName);

        public static Schema Lookup(Guid guid) { lock (s_registry) return s_registry.TryGetValue(guid, out var s) ? s : null; }

        /// <summary>Registers a schema (SchemaBuilder.Finish, or a document being read that carries it); an existing one wins.</summary>
        internal static Schema Register(Schema schema)
        {
            lock (s_registry)
            {
                if (s_registry.TryGetValue(schema.GUID, out var existing)) return existing;
                return s_registry[schema.GUID] = schema;
            }
        }
    }

    public partial class FieldBuilder
    {
        internal FieldBuilder(string name, Type type) { Name = name; Type = type; }
        internal string Name { get; }
        internal Type Type { get; }
        internal string Doc { get; private set; }
        public FieldBuilder SetDocumentation(string documentation) { Doc = documentation; return this; }
    }

    public partial class SchemaBuilder
    {
        private static readonly Type[] s_simpleTypes = { typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(float), typeof(double), typeof(string), typeof(Guid), typeof(ElementId), typeof(XYZ), typeof(UV) };
        private readonly Guid m_guid;
        private readonly List<FieldBuilder> m_fields = new List<FieldBuilder>();
        private string m_name, m_doc;
        private AccessLevel m_read = AccessLevel.Public, m_write = AccessLevel.Public;

        public SchemaBuilder(Guid guid) { m_guid = guid; }

        public SchemaBuilder SetSchemaName(string schemaName) { m_name = schemaName; return this; }
        public SchemaBuilder SetDocumentation(string documentation) { m_doc = documentation; return this; }
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) { m_read = level; return this; }
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { m_write = level; return this; }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            if (!s_simpleTypes.Contains(fieldType))
                throw new Autodesk.Revit.Exceptions.ArgumentException($"'{fieldType}' is not a simple field type.");
            if (m_fields.Any(f => f.Name == fieldName))
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The field '{fieldName}' already exists.");
            var field = new FieldBuilder(fieldName, fieldType);
            m_fields.Add(field);
            return field;
        }

        public Schema Finish()
        {
            if (string.IsNullOrEmpty(m_name))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The schema has no name.");
            if (Schema.Lookup(m_guid) != null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException($"A schema with GUID {m_guid} already exists.");
            return Schema.Register(new Schema(m_guid, m_name, m_doc, m_read, m_write, m_fields.Select(f => (f.Name, f.Type, f.Doc))));
        }
    }

    /// <summary>Values of a schema's fields; an entity without a schema is not valid.</summary>
    public partial class Entity
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Entity() { }
        public Entity(Schema schema) { Schema = schema; }

        public Schema Schema { get; }
        public Guid SchemaGUID => Schema?.GUID ?? Guid.Empty;
        public bool IsValid() => Schema != null;

        public void Set<FieldType>(string fieldName, FieldType value) => Values[Check(fieldName, typeof(FieldType)).FieldName] = value;

        public FieldType Get<FieldType>(string fieldName)
        {
            var field = Check(fieldName, typeof(FieldType));
            return Values.TryGetValue(field.FieldName, out var value) ? (FieldType)value : default;
        }

        private Field Check(string fieldName, Type type)
        {
            if (Schema == null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The entity is not valid.");
            var field = Schema.GetField(fieldName) ?? throw new Autodesk.Revit.Exceptions.ArgumentException($"The schema has no field '{fieldName}'.");
            if (field.ValueType != type)
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The field '{fieldName}' holds {field.ValueType.Name}, not {type.Name}.");
            return field;
        }

        internal Entity Clone()
        {
            var copy = new Entity(Schema);
            foreach (var pair in Values) copy.Values[pair.Key] = pair.Value;
            return copy;
        }
    }

    public partial class DataStorage : Element
    {
        internal DataStorage() { }
        public static DataStorage Create(Document document) => document.AddElement(new DataStorage());
    }
}

namespace Autodesk.Revit.DB
{
    using Autodesk.Revit.DB.ExtensibleStorage;

    public partial class Element
    {
        private Dictionary<Guid, Entity> m_entities = new Dictionary<Guid, Entity>();

        internal IEnumerable<Entity> Entities => m_entities.Values;

        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid())
                throw new Autodesk.Revit.Exceptions.ArgumentException("The entity is not valid.");
            m_entities[entity.SchemaGUID] = entity.Clone();
        }

        /// <summary>The element's entity of a schema, or an invalid entity.</summary>
        public Entity GetEntity(Schema schema) => schema != null && m_entities.TryGetValue(schema.GUID, out var e) ? e.Clone() : new Entity();

    }
}
