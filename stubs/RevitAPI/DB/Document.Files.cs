// Stand-in for Revit's document files and family loading: NewFamilyDocument/OpenDocumentFile, Save/SaveAs/Close,
// LoadFamily/EditFamily, all through the stand-in's family JSON (FamilyFile).
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public partial class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
    }

    public partial class ModelPath
    {
        internal ModelPath(string path) { Path = path; }
        internal string Path { get; }
    }

    public partial class FilePath : ModelPath
    {
        public FilePath(string path) : base(path) { }
    }

    public static partial class ModelPathUtils
    {
        public static ModelPath ConvertUserVisiblePathToModelPath(string strPath) => new FilePath(strPath);
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.Path;
    }

    public partial class Family
    {
        /// <summary>In a project: the family's content as loaded (for EditFamily and placing instances).</summary>
        internal FamilyFile Definition { get; set; }
    }

    public partial class FamilySymbol
    {
        /// <summary>The name of the family type this symbol was loaded from.</summary>
        internal string DefinitionTypeName { get; set; }
    }

    public partial class FamilyInstance
    {
        /// <summary>The family's instance parameters, with the values of the symbol's type.</summary>
        private void AddInstanceParameters()
        {
            var file = Symbol?.Family?.Definition;
            var type = file?.Types.FirstOrDefault(t => t.Name == Symbol.DefinitionTypeName);
            foreach (var p in file?.FamilyParameters.Where(p => p.Instance) ?? Enumerable.Empty<FamilyFile.FamilyParameterData>())
                AddParameter(Document.LoadedParameter(p, type));
        }
    }

    public partial class Document
    {
        private View m_activeView;

        public View ActiveView
        {
            get => m_activeView ?? AllElements.OfType<View>().FirstOrDefault(v => !v.IsTemplate);
            set => m_activeView = value;
        }

        public Autodesk.Revit.Creation.FamilyItemFactory FamilyCreate =>
            IsFamilyDocument ? new Autodesk.Revit.Creation.FamilyItemFactory(this) : null;

        public Autodesk.Revit.Creation.Document Create => new Autodesk.Revit.Creation.Document(this);

        public void Regenerate() { }

        public void Save()
        {
            if (string.IsNullOrEmpty(PathName))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document has never been saved; use SaveAs.");
            Write(PathName);
        }

        public void SaveAs(ModelPath path, SaveAsOptions options)
        {
            var file = ModelPathUtils.ConvertModelPathToUserVisiblePath(path);
            if (System.IO.File.Exists(file) && !(options?.OverwriteExistingFile ?? false))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException($"The file '{file}' already exists.");
            Write(file);
            SetFamilyFileName(file);
        }

        private void Write(string file)
        {
            if (!IsFamilyDocument)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The stand-in saves family documents only.");
            if (ActiveTransactions > 0)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document cannot be saved while a transaction is open.");
            ToFamilyFile().Write(file);
        }

        public bool Close() => Close(true);

        /// <summary>Closes the document, saving a family document that has a file first when asked.</summary>
        public bool Close(bool saveModified)
        {
            if (saveModified && IsFamilyDocument && !string.IsNullOrEmpty(PathName))
                Save();
            Application?.OpenDocuments.Remove(this);
            IsClosed = true;
            return true;
        }

        /// <summary>The family document of a family loaded in this project.</summary>
        public Document EditFamily(Family loadedFamily)
        {
            if (loadedFamily?.Definition == null || loadedFamily.Document != this)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The family is not an editable family of this document.");
            var document = FromFamilyFile(Application, loadedFamily.Definition.Clone());
            document.Title = loadedFamily.Name + ".rfa";
            document.OwnerFamily.Name = loadedFamily.Name;
            document.PathName = loadedFamily.SourcePath ?? string.Empty;
            return Application.Open(document);
        }

        public bool LoadFamily(string filename, out Family family) => LoadFamily(filename, null, out family);

        public bool LoadFamily(string filename, IFamilyLoadOptions familyLoadOptions, out Family family)
        {
            var loaded = Load(FamilyFile.Read(filename), System.IO.Path.GetFileNameWithoutExtension(filename), familyLoadOptions, out family);
            if (loaded) family.SourcePath = System.IO.Path.GetFullPath(filename);
            return loaded;
        }

        /// <summary>Loads this family document into another document.</summary>
        public Family LoadFamily(Document targetDocument, IFamilyLoadOptions familyLoadOptions)
        {
            if (!IsFamilyDocument)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Only a family document can be loaded into another document.");
            targetDocument.Load(ToFamilyFile(), System.IO.Path.GetFileNameWithoutExtension(Title), familyLoadOptions, out var family);
            if (family != null && !string.IsNullOrEmpty(PathName)) family.SourcePath = PathName;
            return family;
        }

        /// <summary>
        /// Puts a family into this document: a Family of the file's category (its subcategories created here) and one
        /// FamilySymbol per type holding the type parameters. An existing family of that name is reloaded only when the
        /// load options agree (then its types' values are overwritten if they ask so).
        /// </summary>
        private bool Load(FamilyFile file, string name, IFamilyLoadOptions options, out Family loaded)
        {
            loaded = null;
            var family = AllElements.OfType<Family>().FirstOrDefault(f => f.Name == name && f != m_ownerFamily);
            var overwrite = true;
            if (family != null)
            {
                var inUse = AllElements.OfType<FamilyInstance>().Any(i => i.Symbol?.Family == family);
                if (options == null || !options.OnFamilyFound(inUse, out overwrite))
                    return false;
                if (Enum.TryParse(file.Category, out BuiltInCategory category))
                    family.FamilyCategory = Settings.Categories[category]; // a reloaded family takes the file's category
            }
            else
            {
                Enum.TryParse(file.Category, out BuiltInCategory bic);
                family = AddElement(new Family { Name = name, FamilyCategory = Settings.Categories[bic] });
            }

            family.Definition = file;
            if (family.FamilyCategory != null)
                foreach (var sub in file.Subcategories.Where(s => !family.FamilyCategory.SubCategories.Contains(s.Name)))
                    Settings.Categories.NewSubcategory(family.FamilyCategory, sub.Name);

            var symbols = AllElements.OfType<FamilySymbol>().Where(s => s.Family == family).ToList();
            foreach (var type in file.Types)
            {
                var symbol = symbols.FirstOrDefault(s => s.DefinitionTypeName == type.Name);
                if (symbol != null && !overwrite)
                    continue;
                symbol ??= AddElement(new FamilySymbol(family) { Name = type.Name, DefinitionTypeName = type.Name });
                foreach (var p in symbol.GetOrderedParameters())
                    symbol.RemoveParameter(p);
                symbol.AddParameter(BuiltInParameter.SYMBOL_NAME_PARAM, "Type Name", StorageType.String, type.Name, SpecTypeId.String.Text, true);
                symbol.AddParameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM, "Family Name", StorageType.String, name, SpecTypeId.String.Text, true);
                foreach (var p in file.FamilyParameters.Where(p => !p.Instance))
                    symbol.AddParameter(LoadedParameter(p, type));
            }
            loaded = family;
            return true;
        }

        /// <summary>The file a family document is saved as also names its family.</summary>
        internal void SetFamilyFileName(string file)
        {
            PathName = file;
            Title = System.IO.Path.GetFileName(file);
            OwnerFamily.Name = System.IO.Path.GetFileNameWithoutExtension(file);
        }

        /// <summary>A family parameter as a project element carries it (formula-driven ones are read-only there).</summary>
        internal static Parameter LoadedParameter(FamilyFile.FamilyParameterData p, FamilyFile.TypeData type)
        {
            var value = type != null && type.Values.TryGetValue(p.Id, out var token)
                ? FamilyFile.FromToken(token, FamilyFile.TypeOf(p.Storage), id => id < 0 ? new ElementId(id) : ElementId.InvalidElementId) : null;
            var definition = new InternalDefinition(p.Name, FamilyFile.Id(p.Spec), FamilyFile.Id(p.Group), FamilyFile.BuiltInOf(p.BuiltIn));
            return new Parameter(definition, p.Storage, value, p.ReadOnly || !string.IsNullOrEmpty(p.Formula)) { GUID = p.Guid ?? Guid.Empty };
        }

        /// <summary>This family document as the stand-in's family file.</summary>
        internal FamilyFile ToFamilyFile()
        {
            var family = OwnerFamily;
            var file = new FamilyFile { Category = family.FamilyCategory?.BuiltInCategory.ToString(), DisplayUnits = DisplayUnitSystem, CurrentType = FamilyManager.CurrentType?.Name };
            foreach (Category sub in family.FamilyCategory?.SubCategories ?? new CategoryNameMap())
                file.Subcategories.Add(new FamilyFile.SubcategoryData { Id = sub.Id.Value, Name = sub.Name });
            foreach (var p in FamilyManager.ParameterList)
                file.FamilyParameters.Add(new FamilyFile.FamilyParameterData
                {
                    Id = p.Id.Value, Name = p.Definition.Name, BuiltIn = FamilyFile.Name(p.BuiltInParameter), Spec = p.Definition.GetDataType()?.TypeId,
                    Group = p.Definition.GetGroupTypeId()?.TypeId, Storage = p.StorageType, Instance = p.IsInstance, ReadOnly = p.IsReadOnly,
                    Formula = p.Formula, Guid = p.GUID == Guid.Empty ? null : p.GUID,
                });
            foreach (var t in FamilyManager.TypeList)
                file.Types.Add(new FamilyFile.TypeData { Name = t.Name, Values = t.Values.ToDictionary(v => v.Key.Id.Value, v => FamilyFile.ToToken(v.Value)) });

            foreach (var element in AllElements.OrderBy(e => e == family ? 0 : 1))
            {
                var data = new FamilyFile.ElementData
                {
                    Class = element.GetType().FullName, Id = element.Id.Value, Name = element.Name, Pinned = element.Pinned,
                    LevelId = element.LevelId == ElementId.InvalidElementId ? null : element.LevelId.Value,
                };
                foreach (var p in element.GetOrderedParameters())
                    data.Parameters.Add(new FamilyFile.ParameterData
                    {
                        BuiltIn = FamilyFile.Name((p.Definition as InternalDefinition)?.BuiltInParameter ?? BuiltInParameter.INVALID), Name = p.Definition.Name,
                        Spec = p.Definition.GetDataType()?.TypeId, Storage = p.StorageType, ReadOnly = p.IsReadOnly, Value = FamilyFile.ToToken(p.RawValue),
                    });
                foreach (var entity in element.Entities)
                {
                    data.Entities[entity.SchemaGUID] = entity.Values.ToDictionary(v => v.Key, v => FamilyFile.ToToken(v.Value));
                    if (file.Schemas.All(s => s.Guid != entity.SchemaGUID))
                        file.Schemas.Add(new FamilyFile.SchemaData
                        {
                            Guid = entity.SchemaGUID, Name = entity.Schema.SchemaName, Documentation = entity.Schema.Documentation,
                            Fields = entity.Schema.ListFields().ToDictionary(f => f.FieldName, f => f.ValueType.FullName),
                        });
                }
                element.WriteData(data.Data);
                file.Elements.Add(data);
            }
            return file;
        }

        /// <summary>A family document from the stand-in's family file; ids are given anew and references follow them.</summary>
        internal static Document FromFamilyFile(Autodesk.Revit.ApplicationServices.Application application, FamilyFile file)
        {
            var document = new Document(application, isFamilyDocument: true) { DisplayUnitSystem = file.DisplayUnits };
            var ids = new Dictionary<long, ElementId>();
            ElementId Map(long id) => ids.TryGetValue(id, out var mapped) ? mapped : new ElementId(id);

            var elements = new List<(Element Element, FamilyFile.ElementData Data)>();
            foreach (var data in file.Elements)
            {
                var type = typeof(Element).Assembly.GetType(data.Class)
                           ?? throw new Autodesk.Revit.Exceptions.InvalidOperationException($"Unknown element class '{data.Class}'.");
                var element = document.AddElement((Element)Activator.CreateInstance(type, nonPublic: true));
                element.Name = data.Name;
                element.Pinned = data.Pinned;
                ids[data.Id] = element.Id;
                if (element is Family family && document.m_ownerFamily == null)
                    document.m_ownerFamily = family;
                elements.Add((element, data));
            }

            if (Enum.TryParse(file.Category, out BuiltInCategory bic))
                document.OwnerFamily.Category = document.Settings.Categories[bic];
            foreach (var sub in file.Subcategories)
                ids[sub.Id] = document.Settings.Categories.NewSubcategory(document.OwnerFamily.FamilyCategory, sub.Name).Id;

            var manager = document.FamilyManager;
            foreach (var p in file.FamilyParameters)
            {
                var bip = FamilyFile.BuiltInOf(p.BuiltIn);
                var parameter = manager.Add(new InternalDefinition(p.Name, FamilyFile.Id(p.Spec), FamilyFile.Id(p.Group), bip), p.Storage, p.Instance, p.ReadOnly,
                                            bip == BuiltInParameter.INVALID ? null : new ElementId(bip));
                parameter.Formula = p.Formula;
                if (p.Guid.HasValue) parameter.GUID = p.Guid.Value;
                ids[p.Id] = parameter.Id;
            }
            foreach (var t in file.Types)
            {
                var type = new FamilyType(t.Name);
                foreach (var value in t.Values)
                {
                    var parameter = manager.ParameterList.FirstOrDefault(p => p.Id == Map(value.Key));
                    if (parameter != null)
                        type.Values[parameter] = FamilyFile.FromToken(value.Value, FamilyFile.TypeOf(parameter.StorageType), Map);
                }
                manager.TypeList.Add(type);
            }
            if (manager.TypeList.Count > 0)
                manager.CurrentType = manager.TypeList.FirstOrDefault(t => t.Name == file.CurrentType) ?? manager.TypeList[0];

            foreach (var s in file.Schemas)
                Schema.Register(new Schema(s.Guid, s.Name, s.Documentation, AccessLevel.Public, AccessLevel.Public,
                    s.Fields.Select(f => (f.Key, typeof(Element).Assembly.GetType(f.Value) ?? Type.GetType(f.Value), (string)null))));

            foreach (var (element, data) in elements)
            {
                if (data.LevelId.HasValue) element.LevelId = Map(data.LevelId.Value);
                foreach (var p in data.Parameters)
                    element.AddParameter(new Parameter(new InternalDefinition(p.Name, FamilyFile.Id(p.Spec), null, FamilyFile.BuiltInOf(p.BuiltIn)), p.Storage,
                        FamilyFile.FromToken(p.Value, FamilyFile.TypeOf(p.Storage), Map), p.ReadOnly));
                foreach (var pair in data.Entities)
                {
                    var entity = new Entity(Schema.Lookup(pair.Key));
                    foreach (var field in entity.Schema.ListFields())
                        if (pair.Value.TryGetValue(field.FieldName, out var token))
                            entity.Values[field.FieldName] = FamilyFile.FromToken(token, field.ValueType, Map);
                    element.SetEntity(entity);
                }
                element.ReadData(data.Data, Map);
            }
            return document;
        }
    }
}
