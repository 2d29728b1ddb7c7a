// Stand-in for Revit's ExternalEvent.CreateJournalable: as Create (the stand-in keeps no journal).
namespace Autodesk.Revit.UI
{
    public partial class ExternalEvent
    {
        public static ExternalEvent CreateJournalable(IExternalEventHandler handler) => new ExternalEvent(handler);
    }
}
