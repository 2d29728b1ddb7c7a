// Stand-in for Revit's TaskDialog icon (RevitAPIUI): the icon is recorded, nothing is drawn.
namespace Autodesk.Revit.UI
{
    public enum TaskDialogIcon { TaskDialogIconNone = 0, TaskDialogIconWarning = 1, TaskDialogIconError = 2, TaskDialogIconInformation = 3, TaskDialogIconShield = 4 }

    public partial class TaskDialog
    {
        public TaskDialogIcon MainIcon { get; set; }
    }
}
