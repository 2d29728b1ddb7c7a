// Stand-in for Revit's Element geometry members: get_Geometry, get_BoundingBox; and the stand-in's own copy/transform hooks.
namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        /// <summary>The element's body, if it has one (a placeholder box solid; see <see cref="Solid"/>).</summary>
        internal Solid Body { get; set; }

        /// <summary>The geometry objects of the element in model coordinates (null when it has none).</summary>
        internal virtual IEnumerable<GeometryObject> GeometryObjects() => Body == null ? null : new GeometryObject[] { Body.WithOwner(Id) };

        public GeometryElement get_Geometry(Options options)
        {
            var objects = GeometryObjects();
            return objects == null ? null : new GeometryElement(objects);
        }

        public BoundingBoxXYZ get_BoundingBox(View view) => get_Geometry(new Options())?.GetBoundingBox();

        /// <summary>Moves/rotates the element (ElementTransformUtils).</summary>
        internal virtual void TransformBy(Transform transform)
        {
            if (Body != null) Body = Body.TransformedBy(transform);
            if (Location is LocationPoint point) point.Point = transform.OfPoint(point.Point);
        }

        /// <summary>A copy of the element, not yet in a document (ElementTransformUtils.CopyElement).</summary>
        internal virtual Element CloneElement()
        {
            var copy = (Element)MemberwiseClone();
            copy.Id = ElementId.InvalidElementId;
            copy.UniqueId = Guid.NewGuid().ToString();
            copy.m_parameters = new List<Parameter>();
            foreach (var p in m_parameters)
                copy.AddParameter(new Parameter(p.Definition, p.StorageType, p.RawValue, p.IsReadOnly) { GUID = p.GUID });
            if (Location is LocationPoint lp) copy.Location = new LocationPoint(lp.Point, lp.Rotation);
            copy.m_entities = m_entities.ToDictionary(e => e.Key, e => e.Value.Clone());
            return copy;
        }
    }

    public static partial class ElementTransformUtils
    {
        public static ICollection<ElementId> CopyElement(Document document, ElementId elementToCopy, XYZ translation)
        {
            var source = document.GetElement(elementToCopy)
                         ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The element to copy is not in the document.");
            var copy = document.AddElement(source.CloneElement());
            copy.TransformBy(Transform.CreateTranslation(translation));
            return new List<ElementId> { copy.Id };
        }

        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation) =>
            Get(document, elementToMove).TransformBy(Transform.CreateTranslation(translation));

        public static void MoveElements(Document document, ICollection<ElementId> elementsToMove, XYZ translation)
        {
            foreach (var id in elementsToMove)
                MoveElement(document, id, translation);
        }

        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle) =>
            Get(document, elementToRotate).TransformBy(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));

        private static Element Get(Document document, ElementId id) =>
            document.GetElement(id) ?? throw new Autodesk.Revit.Exceptions.ArgumentException($"Element {id} is not in the document.");
    }
}
