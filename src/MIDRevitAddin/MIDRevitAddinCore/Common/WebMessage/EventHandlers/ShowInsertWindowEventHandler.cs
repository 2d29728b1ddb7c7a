/*
 * External-event handler that opens the insert host window from Revit's API context when the
 * insert-window event is raised; it carries no data of its own.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MIDRevitAddin;

namespace MIDRevitAddinCore.Common.WebMessage.EventHandlers
{
    internal class ShowInsertWindowEventHandler : IExternalEventHandler
    {
        public void Execute(UIApplication app)
        {
            MidApplication.Instance.ShowInsertHostWindow();
        }

        public string GetName()
        {
            return "SHOW_INSERT_WINDOW";
        }
    }
}
