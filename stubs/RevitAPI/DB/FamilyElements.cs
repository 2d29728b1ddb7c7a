// Stand-in for the elements of Revit family documents: reference planes, alignments, imports, free forms, extrusions,
// host elements (walls, floors, ceilings, roofs), direct shapes and data storage.
namespace Autodesk.Revit.DB
{
    public partial class ReferencePlane : Element
    {
        public XYZ BubbleEnd { get; internal set; } = XYZ.Zero;
        public XYZ FreeEnd { get; internal set; } = XYZ.BasisX;
        /// <summary>The vector the plane contains besides its line (Revit's cutVec).</summary>
        internal XYZ CutVector { get; set; } = XYZ.BasisZ;
        public XYZ Direction => (FreeEnd - BubbleEnd).Normalize();
        public XYZ Normal => Direction.CrossProduct(CutVector).Normalize();
        public Reference GetReference() => new Reference(this);

        internal override void TransformBy(Transform transform)
        {
            BubbleEnd = transform.OfPoint(BubbleEnd);
            FreeEnd = transform.OfPoint(FreeEnd);
            CutVector = transform.OfVector(CutVector);
        }
    }

    /// <summary>A dimension or alignment between references (a constraint; the stand-in records the references).</summary>
    public partial class Dimension : Element
    {
        public ReferenceArray References { get; internal set; } = new ReferenceArray();
        public View View { get; internal set; }
    }

    public partial class ReferenceArray : System.Collections.IEnumerable
    {
        private readonly List<Reference> m_items = new List<Reference>();
        public void Append(Reference reference) => m_items.Add(reference);
        public System.Collections.IEnumerator GetEnumerator() => m_items.GetEnumerator();
    }

    /// <summary>An imported CAD file: its placeholder geometry (a box for STEP, a square of lines for DWG) under the instance transform.</summary>
    public partial class ImportInstance : Instance
    {
        internal ImportInstance() { }

        internal string SourcePath { get; set; }
        internal bool IsSketch { get; set; }
        internal Transform Transform { get; set; } = Transform.Identity;


        internal GeometryElement SymbolGeometry()
        {
            if (!IsSketch)
                return new GeometryElement(new GeometryObject[] { new Solid(XYZ.Zero, new XYZ(1, 1, 1), Transform.Identity, null, Id) });
            var corners = new[] { XYZ.Zero, XYZ.BasisX, new XYZ(1, 1, 0), XYZ.BasisY };
            return new GeometryElement(corners.Select((c, i) => (GeometryObject)Line.CreateBound(c, corners[(i + 1) % 4])));
        }

        internal override IEnumerable<GeometryObject> GeometryObjects() => new GeometryObject[] { new GeometryInstance(SymbolGeometry(), Transform) };

        internal override void TransformBy(Transform transform) => Transform = transform * Transform;

        internal override Element CloneElement()
        {
            var copy = (ImportInstance)base.CloneElement();
            copy.Transform = new Transform(Transform);
            return copy;
        }
    }

    public partial class CombinableElement : Element { }

    public partial class GenericForm : CombinableElement
    {
        public bool IsSolid
        {
            get => get_Parameter(BuiltInParameter.IS_VOID_IN_PLACE_FORM)?.AsInteger() != 1;
            set => SetParameterValue(BuiltInParameter.IS_VOID_IN_PLACE_FORM, "Solid/Void", StorageType.Integer, value ? 0 : 1);
        }


        /// <summary>The parameters every form in a family has (solid/void, material, subcategory, host).</summary>
        internal void AddFormParameters()
        {
            AddParameter(BuiltInParameter.IS_VOID_IN_PLACE_FORM, "Solid/Void", StorageType.Integer, 0);
            AddParameter(BuiltInParameter.MATERIAL_ID_PARAM, "Material", StorageType.ElementId, ElementId.InvalidElementId, SpecTypeId.Reference.Material);
            AddFamilyGeometryParameters(this);
        }

        /// <summary>The stand-in's value rules: a subcategory must be a subcategory of the family's category.</summary>
        internal static bool AcceptsValue(Parameter parameter, object value)
        {
            if (!(parameter.Definition is InternalDefinition d) || d.BuiltInParameter != BuiltInParameter.FAMILY_ELEM_SUBCATEGORY)
                return true;
            var document = parameter.Element?.Document;
            return value is ElementId id && (id == ElementId.InvalidElementId ||
                   document != null && Category.GetCategory(document, id) is Category c && c.Parent?.Id == document.OwnerFamily?.FamilyCategoryId);
        }

        /// <summary>Subcategory (a subcategory of the family's category) and host face parameters.</summary>
        internal static void AddFamilyGeometryParameters(Element element)
        {
            element.AddParameter(BuiltInParameter.FAMILY_ELEM_SUBCATEGORY, "Subcategory", StorageType.ElementId, ElementId.InvalidElementId);
            element.AddParameter(BuiltInParameter.FACEHOST_PARAM, "Host", StorageType.ElementId, ElementId.InvalidElementId);
        }
    }

    public partial class FreeFormElement : GenericForm
    {
        internal FreeFormElement() { }

        public static FreeFormElement Create(Document document, Solid solid)
        {
            if (!document.IsFamilyDocument)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Free form elements can only be created in a family document.");
            var form = new FreeFormElement { Body = solid.WithOwner(null) };
            form.AddFormParameters();
            return document.AddElement(form);
        }
    }

    public partial class Extrusion : GenericForm { }

    public partial class GeomCombination : CombinableElement
    {
        /// <summary>
        /// Always empty here; in Revit it lists the combined forms.
        /// </summary>
        public CombinableElementArray AllMembers { get; } = new CombinableElementArray();
    }

    public partial class CombinableElementArray : IEnumerable<CombinableElement>
    {
        private readonly List<CombinableElement> m_items = new List<CombinableElement>();
        public IEnumerator<CombinableElement> GetEnumerator() => m_items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class DirectShape : Element { }

    public partial class Wall : Element { }
    public partial class Floor : Element { }
    public partial class Ceiling : Element { }
    public partial class RoofBase : Element { }
}
