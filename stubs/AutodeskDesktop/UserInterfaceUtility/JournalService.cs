// Stand-in for Revit's UIFrameworkServices.JournalService: journal comments go to a list the host can read.
namespace UIFrameworkServices
{
    public static class JournalService
    {
        public static List<string> Comments { get; } = new List<string>();

        public static void outputComment(string comment)
        {
            lock (Comments) Comments.Add(comment);
        }
    }
}
