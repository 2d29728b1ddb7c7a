// Stand-in for Revit's TaskDialog icon (RevitAPIUI): the icon is recorded, nothing is drawn.
namespace Autodesk.Revit.UI
{
    public enum TaskDialogIcon { TaskDialogIconNone = 0 }

    public partial class TaskDialog
    {
        public TaskDialogIcon MainIcon { get; set; }
    }
}
