// Stand-in for Revit's geometry: Transform, UV, bounding boxes, curves, and a placeholder box Solid with planar faces and edges.
using System.Collections;

namespace Autodesk.Revit.DB
{
    public enum ViewDetailLevel { Undefined, Medium, Fine }

    public partial class UV
    {
        public UV() : this(0, 0) { }
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
        public static UV operator +(UV a, UV b) => new UV(a.U + b.U, a.V + b.V);
        public static UV operator *(UV a, double d) => new UV(a.U * d, a.V * d);
        public override string ToString() => $"({U}, {V})";
    }

    public partial class BoundingBoxUV
    {
        public BoundingBoxUV(double minU, double minV, double maxU, double maxV) { Min = new UV(minU, minV); Max = new UV(maxU, maxV); }
        public UV Min { get; set; } = new UV();
        public UV Max { get; set; } = new UV();
    }

    public partial class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;

        /// <summary>The axis-aligned box around points (null for none).</summary>
        internal static BoundingBoxXYZ Around(IEnumerable<XYZ> points)
        {
            var list = points.ToList();
            if (list.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)),
                Max = new XYZ(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z)),
            };
        }
    }

    /// <summary>An affine transform: basis vectors (columns) and origin.</summary>
    public partial class Transform
    {
        public Transform(Transform source) { BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ; Origin = source.Origin; }
        private Transform() { }

        public static Transform Identity => new Transform { BasisX = XYZ.BasisX, BasisY = XYZ.BasisY, BasisZ = XYZ.BasisZ, Origin = XYZ.Zero };

        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public XYZ Origin { get; set; }

        public double Determinant => BasisX.DotProduct(BasisY.CrossProduct(BasisZ));

        public static Transform CreateTranslation(XYZ vector) { var t = Identity; t.Origin = vector; return t; }

        /// <summary>Rotation by angle (radians, right-handed) about an axis through a point.</summary>
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            var a = axis.Normalize();
            XYZ Rotate(XYZ v) => v * Math.Cos(angle) + a.CrossProduct(v) * Math.Sin(angle) + a * (a.DotProduct(v) * (1 - Math.Cos(angle)));
            var t = new Transform { BasisX = Rotate(XYZ.BasisX), BasisY = Rotate(XYZ.BasisY), BasisZ = Rotate(XYZ.BasisZ) };
            t.Origin = origin - t.OfVector(origin);
            return t;
        }

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);

        /// <summary>This transform after <paramref name="right"/> (this × right).</summary>
        public Transform Multiply(Transform right) =>
            new Transform { BasisX = OfVector(right.BasisX), BasisY = OfVector(right.BasisY), BasisZ = OfVector(right.BasisZ), Origin = OfPoint(right.Origin) };

        public static Transform operator *(Transform left, Transform right) => left.Multiply(right);
    }

    public partial class Options
    {
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
        public bool ComputeReferences { get; set; }
    }

    public abstract partial class GeometryObject
    {
        internal abstract GeometryObject Transformed(Transform transform);
        internal abstract IEnumerable<XYZ> Points { get; }
    }

    /// <summary>A collection of geometry objects.</summary>
    public partial class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> m_objects;
        internal GeometryElement(IEnumerable<GeometryObject> objects) { m_objects = objects.ToList(); }

        public IEnumerator<GeometryObject> GetEnumerator() => m_objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public GeometryElement GetTransformed(Transform transform) => new GeometryElement(m_objects.Select(o => o.Transformed(transform)));
        public BoundingBoxXYZ GetBoundingBox() => BoundingBoxXYZ.Around(Points);

        internal override GeometryObject Transformed(Transform transform) => GetTransformed(transform);
        internal override IEnumerable<XYZ> Points => m_objects.SelectMany(o => o.Points);
    }

    public partial class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement m_symbol;
        internal GeometryInstance(GeometryElement symbolGeometry, Transform transform) { m_symbol = symbolGeometry; Transform = transform; }

        public Transform Transform { get; }
        public GeometryElement GetSymbolGeometry() => m_symbol;
        public GeometryElement GetInstanceGeometry() => m_symbol.GetTransformed(Transform);

        internal override GeometryObject Transformed(Transform transform) => new GeometryInstance(m_symbol, transform * Transform);
        internal override IEnumerable<XYZ> Points => GetInstanceGeometry().Points;
    }

    public abstract partial class Curve : GeometryObject
    {
        public abstract IList<XYZ> Tessellate();
        internal override IEnumerable<XYZ> Points => Tessellate();
    }

    public partial class Line : Curve
    {
        private readonly XYZ m_start, m_end;
        private Line(XYZ start, XYZ end) { m_start = start; m_end = end; }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1.IsAlmostEqualTo(endpoint2))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The end points are too close together.");
            return new Line(endpoint1, endpoint2);
        }

        public XYZ Origin => m_start;
        public XYZ Direction => (m_end - m_start).Normalize();
        public override IList<XYZ> Tessellate() => new List<XYZ> { m_start, m_end };
        internal override GeometryObject Transformed(Transform t) => new Line(t.OfPoint(m_start), t.OfPoint(m_end));
    }

    /// <summary>A circular arc (the placeholder geometry makes none; edges are lines).</summary>
    public abstract partial class Arc : Curve
    {
        public abstract XYZ Center { get; }
    }

    public partial class Mesh : GeometryObject
    {
        internal Mesh(IList<XYZ> vertices) { Vertices = vertices; }
        public IList<XYZ> Vertices { get; }
        internal override GeometryObject Transformed(Transform t) => new Mesh(Vertices.Select(t.OfPoint).ToList());
        internal override IEnumerable<XYZ> Points => Vertices;
    }

    /// <summary>A reference to an element, or to one face of its geometry.</summary>
    public partial class Reference
    {
        public Reference(Element element) : this(element.Id, -1) { }
        internal Reference(ElementId elementId, int faceIndex) { ElementId = elementId; FaceIndex = faceIndex; }

        public ElementId ElementId { get; }
        internal int FaceIndex { get; }
    }

    /// <summary>
    /// The stand-in's solid: a box (local Min..Max) placed by a transform — the placeholder for imported and
    /// hand-made geometry. Faces are planar, edges are lines.
    /// </summary>
    public partial class Solid : GeometryObject
    {
        // Box corners are indexed by bits: 1 = max X, 2 = max Y, 4 = max Z. Each face: 4 corners in loop order and its local normal.
        private static readonly (int[] Corners, XYZ Normal)[] s_faces =
        {
            (new[] { 0, 2, 3, 1 }, new XYZ(0, 0, -1)), (new[] { 4, 5, 7, 6 }, new XYZ(0, 0, 1)),
            (new[] { 0, 1, 5, 4 }, new XYZ(0, -1, 0)), (new[] { 2, 6, 7, 3 }, new XYZ(0, 1, 0)),
            (new[] { 0, 4, 6, 2 }, new XYZ(-1, 0, 0)), (new[] { 1, 3, 7, 5 }, new XYZ(1, 0, 0)),
        };

        internal Solid(XYZ min, XYZ max, Transform transform, ElementId materialId = null, ElementId ownerId = null)
        {
            LocalMin = min; LocalMax = max; Transform = transform ?? Transform.Identity;
            MaterialId = materialId ?? ElementId.InvalidElementId; OwnerId = ownerId;
        }

        internal XYZ LocalMin { get; }
        internal XYZ LocalMax { get; }
        internal Transform Transform { get; }
        internal ElementId MaterialId { get; }
        /// <summary>The element whose geometry this is (for references to its faces).</summary>
        internal ElementId OwnerId { get; }

        internal Solid WithOwner(ElementId ownerId) => new Solid(LocalMin, LocalMax, Transform, MaterialId, ownerId);
        internal Solid TransformedBy(Transform t) => new Solid(LocalMin, LocalMax, t * Transform, MaterialId, OwnerId);
        internal override GeometryObject Transformed(Transform t) => TransformedBy(t);

        internal XYZ Corner(int i) => Transform.OfPoint(new XYZ((i & 1) != 0 ? LocalMax.X : LocalMin.X, (i & 2) != 0 ? LocalMax.Y : LocalMin.Y, (i & 4) != 0 ? LocalMax.Z : LocalMin.Z));
        internal override IEnumerable<XYZ> Points => Enumerable.Range(0, 8).Select(Corner);

        private static readonly List<(int A, int B)> s_edges =
            s_faces.SelectMany(f => f.Corners.Select((c, k) => (Math.Min(c, f.Corners[(k + 1) % 4]), Math.Max(c, f.Corners[(k + 1) % 4])))).Distinct().ToList();

        internal Edge MakeEdge(int a, int b) => new Edge(s_edges.IndexOf((Math.Min(a, b), Math.Max(a, b))), Line.CreateBound(Corner(a), Corner(b)));

        public FaceArray Faces => new FaceArray(s_faces.Select((f, i) => (Face)new PlanarFace(this, i, f.Corners, Transform.OfVector(f.Normal).Normalize())));
        public EdgeArray Edges => new EdgeArray(s_edges.Select(e => MakeEdge(e.A, e.B)));

        public double Volume => Math.Abs((LocalMax.X - LocalMin.X) * (LocalMax.Y - LocalMin.Y) * (LocalMax.Z - LocalMin.Z) * Transform.Determinant);

        /// <summary>The box in the solid's own frame: Transform's origin is the box's centre.</summary>
        public BoundingBoxXYZ GetBoundingBox()
        {
            var half = (LocalMax - LocalMin) / 2;
            var frame = new Transform(Transform) { Origin = Transform.OfPoint((LocalMin + LocalMax) / 2) };
            return new BoundingBoxXYZ { Min = -half, Max = half, Transform = frame };
        }
    }

    public abstract partial class Face : GeometryObject
    {
        public abstract int Id { get; }
        public abstract Reference Reference { get; }
        public abstract ElementId MaterialElementId { get; }
        public abstract EdgeArrayArray EdgeLoops { get; }
        public abstract XYZ Evaluate(UV params_);
        public abstract BoundingBoxUV GetBoundingBox();
    }

    public partial class PlanarFace : Face
    {
        private readonly Solid m_solid;
        private readonly int m_index;
        private readonly int[] m_corners;
        private readonly double m_width, m_height;

        internal PlanarFace(Solid solid, int index, int[] corners, XYZ normal)
        {
            m_solid = solid; m_index = index; m_corners = corners; FaceNormal = normal;
            Origin = solid.Corner(corners[0]);
            var u = solid.Corner(corners[1]) - Origin;
            var v = solid.Corner(corners[3]) - Origin;
            m_width = u.GetLength(); m_height = v.GetLength();
            XVector = u.Normalize(); YVector = v.Normalize();
        }

        public XYZ FaceNormal { get; }
        public XYZ Origin { get; }
        public XYZ XVector { get; }
        public XYZ YVector { get; }

        public override int Id => m_index;
        public override Reference Reference => m_solid.OwnerId == null ? null : new Reference(m_solid.OwnerId, m_index);
        public override ElementId MaterialElementId => m_solid.MaterialId;
        public override XYZ Evaluate(UV p) => Origin + XVector * p.U + YVector * p.V;
        public override BoundingBoxUV GetBoundingBox() => new BoundingBoxUV(0, 0, m_width, m_height);
        public override EdgeArrayArray EdgeLoops =>
            new EdgeArrayArray(new[] { new EdgeArray(m_corners.Select((c, k) => m_solid.MakeEdge(c, m_corners[(k + 1) % 4]))) });

        internal override GeometryObject Transformed(Transform t) => null;
        internal override IEnumerable<XYZ> Points => m_corners.Select(m_solid.Corner);
    }

    public partial class Edge : GeometryObject
    {
        private readonly Curve m_curve;
        internal Edge(int id, Curve curve) { Id = id; m_curve = curve; }
        public int Id { get; }
        public Curve AsCurve() => m_curve;
        public IList<XYZ> Tessellate() => m_curve.Tessellate();
        internal override GeometryObject Transformed(Transform t) => new Edge(Id, (Curve)m_curve.Transformed(t));
        internal override IEnumerable<XYZ> Points => Tessellate();
    }

    public partial class FaceArray : IEnumerable
    {
        private readonly List<Face> m_items;
        internal FaceArray(IEnumerable<Face> items) { m_items = items.ToList(); }
        public IEnumerator GetEnumerator() => m_items.GetEnumerator();
    }

    public partial class EdgeArray : IEnumerable
    {
        private readonly List<Edge> m_items;
        internal EdgeArray(IEnumerable<Edge> items) { m_items = items.ToList(); }
        public IEnumerator GetEnumerator() => m_items.GetEnumerator();
    }

    public partial class EdgeArrayArray : IEnumerable
    {
        private readonly List<EdgeArray> m_items;
        internal EdgeArrayArray(IEnumerable<EdgeArray> items) { m_items = items.ToList(); }
        public IEnumerator GetEnumerator() => m_items.GetEnumerator();
    }

    public static partial class SolidUtils
    {
        public static Solid CreateTransformed(Solid solid, Transform transform) => solid.TransformedBy(transform);
    }
}
