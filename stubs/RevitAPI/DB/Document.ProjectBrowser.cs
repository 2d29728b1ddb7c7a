// Stand-in for the Revit Document members the Project Browser reads: whether it is a link and still valid (not closed).
namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>The stand-in opens no linked models.</summary>
        public bool IsLinked => false;

        /// <summary>False once the document has been closed.</summary>
        public bool IsValidObject => !IsClosed;

        internal bool IsClosed { get; set; }
    }
}
