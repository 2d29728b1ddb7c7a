// Stand-in for Revit's family-document members of Document: OwnerFamily and FamilyManager.
namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        private FamilyManager m_familyManager;
        private Family m_ownerFamily;

        /// <summary>The family a family document defines (an element of the document); null in a project.</summary>
        public Family OwnerFamily => IsFamilyDocument ? m_ownerFamily ??= AddElement(new Family { Name = System.IO.Path.GetFileNameWithoutExtension(Title) }) : null;

        public FamilyManager FamilyManager => IsFamilyDocument ? m_familyManager ??= new FamilyManager(this) : null;
    }
}
