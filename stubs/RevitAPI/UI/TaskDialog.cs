// Stand-in for Revit's TaskDialog: no window; it records what was shown, for the host to print.
namespace Autodesk.Revit.UI
{
    public enum TaskDialogResult { None = 0, Close = 8 }

    public partial class TaskDialog
    {
        /// <summary>Every (title, message) shown in this session, oldest first.</summary>
        public static List<(string Title, string Message)> Shown { get; } = new List<(string, string)>();

        public TaskDialog(string title) { Title = title; }

        public string Title { get; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            lock (Shown) Shown.Add((title, mainInstruction));
            Console.WriteLine($"[TaskDialog] {title}: {mainInstruction}");
            return TaskDialogResult.Close;
        }

        public TaskDialogResult Show() => Show(Title, string.IsNullOrEmpty(MainContent) ? MainInstruction : $"{MainInstruction}\n{MainContent}");
    }
}
