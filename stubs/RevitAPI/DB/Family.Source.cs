// Stand-in for two rules of Revit's loaded and edited families: Revit remembers the file a loaded family came from
// (EditFamily opens a document of that file, so the family editor's Save writes back to it), and a family document's
// family (its category) changes only inside a transaction of that document.
namespace Autodesk.Revit.DB
{
    public partial class Family
    {
        /// <summary>In a project: the family file it was loaded from (or last saved to), if any.</summary>
        internal string SourcePath { get; set; }

        /// <summary>The owner family of a family document is modified only while that document has an open transaction.</summary>
        private void CheckModifiable()
        {
            // Checks family documents only; Revit needs an open transaction in projects too.
            if (Document != null && Document.IsFamilyDocument && !Document.IsModifiable)
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException(
                    "Attempt to modify the family document outside of a transaction.");
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException(string message) : base(message) { }
    }
}
