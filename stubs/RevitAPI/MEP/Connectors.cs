// Stand-in for Revit's MEP connectors in families (ConnectorElement) and the MEP system-type enums of the
// Plumbing, Mechanical and Electrical namespaces; and Structure's StructuralType.
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    public enum Domain { DomainUndefined, DomainHvac, DomainElectrical, DomainPiping, DomainCableTrayConduit }
    public enum ConnectorProfileType { Invalid = -1, Round = 0, Rectangular = 1 }

    /// <summary>A connector placed on a face (or circular edge) of a family's geometry.</summary>
    public partial class ConnectorElement : Element
    {
        internal ConnectorElement() { }

        public Domain Domain { get; internal set; }
        public ConnectorProfileType Shape { get; internal set; } = ConnectorProfileType.Round;
        /// <summary>The system type (PipeSystemType, DuctSystemType or ElectricalSystemType), when the domain has one.</summary>
        internal object SystemType { get; set; }
        public Reference HostReference { get; internal set; }
        public XYZ Origin { get; internal set; } = XYZ.Zero;

        public static ConnectorElement CreatePipeConnector(Document document, PipeSystemType pipeSystemType, Reference planarFace) =>
            Create(document, Domain.DomainPiping, pipeSystemType, ConnectorProfileType.Round, planarFace, null);
        public static ConnectorElement CreatePipeConnector(Document document, PipeSystemType pipeSystemType, Reference planarFace, Edge edge) =>
            Create(document, Domain.DomainPiping, pipeSystemType, ConnectorProfileType.Round, planarFace, edge);
        public static ConnectorElement CreateDuctConnector(Document document, DuctSystemType ductSystemType, ConnectorProfileType profileShape, Reference planarFace) =>
            Create(document, Domain.DomainHvac, ductSystemType, profileShape, planarFace, null);
        public static ConnectorElement CreateDuctConnector(Document document, DuctSystemType ductSystemType, ConnectorProfileType profileShape, Reference planarFace, Edge edge) =>
            Create(document, Domain.DomainHvac, ductSystemType, profileShape, planarFace, edge);
        public static ConnectorElement CreateElectricalConnector(Document document, ElectricalSystemType electricalSystemType, Reference planarFace) =>
            Create(document, Domain.DomainElectrical, electricalSystemType, ConnectorProfileType.Invalid, planarFace, null);
        public static ConnectorElement CreateElectricalConnector(Document document, ElectricalSystemType electricalSystemType, Reference planarFace, Edge edge) =>
            Create(document, Domain.DomainElectrical, electricalSystemType, ConnectorProfileType.Invalid, planarFace, edge);
        public static ConnectorElement CreateConduitConnector(Document document, Reference planarFace) =>
            Create(document, Domain.DomainCableTrayConduit, null, ConnectorProfileType.Round, planarFace, null);
        public static ConnectorElement CreateConduitConnector(Document document, Reference planarFace, Edge edge) =>
            Create(document, Domain.DomainCableTrayConduit, null, ConnectorProfileType.Round, planarFace, edge);
        public static ConnectorElement CreateCableTrayConnector(Document document, Reference planarFace) =>
            Create(document, Domain.DomainCableTrayConduit, null, ConnectorProfileType.Rectangular, planarFace, null);
        public static ConnectorElement CreateCableTrayConnector(Document document, Reference planarFace, Edge edge) =>
            Create(document, Domain.DomainCableTrayConduit, null, ConnectorProfileType.Rectangular, planarFace, edge);

        /// <summary>Places the connector at the centre of the referenced face (or of the circular edge).</summary>
        private static ConnectorElement Create(Document document, Domain domain, object systemType, ConnectorProfileType shape, Reference planarFace, Edge edge)
        {
            if (!document.IsFamilyDocument)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Connectors can only be created in a family document.");
            // Any face with this index is accepted here, not only a planar one as Revit requires.
            var face = planarFace == null ? null : (document.GetElement(planarFace.ElementId)?.get_Geometry(new Options())?
                .SelectMany(o => o is GeometryInstance gi ? gi.GetInstanceGeometry() : (IEnumerable<GeometryObject>)new[] { o })
                .OfType<Solid>().SelectMany(s => s.Faces.Cast<Face>()).FirstOrDefault(f => f.Id == planarFace.FaceIndex));
            if (face == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The reference is not a planar face of an element in the document.");
            var box = face.GetBoundingBox();
            var origin = edge?.AsCurve() is Arc arc ? arc.Center : face.Evaluate((box.Min + box.Max) * 0.5);
            var connector = new ConnectorElement { Domain = domain, SystemType = systemType, Shape = shape, HostReference = planarFace, Origin = origin };
            // Only a few of the parameters a Revit connector carries are added here.
            connector.AddParameter(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION, "Connector Description", StorageType.String, string.Empty, SpecTypeId.String.Text);
            if (shape == ConnectorProfileType.Round)
            {
                connector.AddParameter(BuiltInParameter.CONNECTOR_DIAMETER, "Diameter", StorageType.Double, 0.0, domain == Domain.DomainPiping ? SpecTypeId.PipeSize : SpecTypeId.DuctSize);
                connector.AddParameter(BuiltInParameter.CONNECTOR_RADIUS, "Radius", StorageType.Double, 0.0, domain == Domain.DomainPiping ? SpecTypeId.PipeSize : SpecTypeId.DuctSize);
            }
            if (domain == Domain.DomainElectrical)
                connector.AddParameter(BuiltInParameter.RBS_ELEC_LOAD_CLASSIFICATION, "Load Classification", StorageType.ElementId, ElementId.InvalidElementId, SpecTypeId.Reference.LoadClassification);
            if (domain == Domain.DomainPiping)
                connector.AddParameter(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, "Flow Direction", StorageType.Integer, 0);
            return document.AddElement(connector);
        }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public enum PipeSystemType { UndefinedSystemType = 0, OtherPipe }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public enum DuctSystemType { UndefinedSystemType = 0, OtherAir }
}

namespace Autodesk.Revit.DB.Electrical
{
    public enum ElectricalSystemType { UndefinedSystemType = 0, PowerBalanced }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural }
}
