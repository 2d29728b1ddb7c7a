// Stand-in for Revit's Autodesk.Revit.Creation factories: the application's (geometry options), a family document's
// (reference planes, alignments) and a project document's (family instances).
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public partial class Application
    {
        public Options NewGeometryOptions() => new Options();
    }

    public partial class ItemFactoryBase
    {
        internal ItemFactoryBase(Autodesk.Revit.DB.Document document) { Document = document; }
        internal Autodesk.Revit.DB.Document Document { get; }

        /// <summary>A reference plane through bubbleEnd and freeEnd, containing cutVec.</summary>
        public ReferencePlane NewReferencePlane(XYZ bubbleEnd, XYZ freeEnd, XYZ cutVec, View pView)
        {
            if (bubbleEnd.IsAlmostEqualTo(freeEnd) || (freeEnd - bubbleEnd).CrossProduct(cutVec).GetLength() < 1e-9)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The reference plane's line and cut vector do not span a plane.");
            return Document.AddElement(new ReferencePlane { BubbleEnd = bubbleEnd, FreeEnd = freeEnd, CutVector = cutVec });
        }

        /// <summary>An alignment constraint between two references (recorded, not solved).</summary>
        public Dimension NewAlignment(View view, Reference reference1, Reference reference2)
        {
            if (reference1 == null || reference2 == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("Both references are required.");
            var alignment = new Dimension { View = view };
            alignment.References.Append(reference1);
            alignment.References.Append(reference2);
            return Document.AddElement(alignment);
        }
    }

    public partial class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(Autodesk.Revit.DB.Document document) : base(document) { }
    }

    public partial class Document : ItemFactoryBase
    {
        internal Document(Autodesk.Revit.DB.Document document) : base(document) { }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType) =>
            NewFamilyInstance(location, symbol, (Level)null, structuralType);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            if (symbol == null || symbol.Document != Document)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not in this document.");
            if (!symbol.IsActive)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not active.");
            return Document.AddElement(new FamilyInstance(symbol, location) { LevelId = level?.Id ?? ElementId.InvalidElementId });
        }
    }
}
