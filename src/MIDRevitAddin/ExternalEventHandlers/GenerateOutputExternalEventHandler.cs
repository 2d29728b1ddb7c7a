/*
 * When Revit runs this handler on its API thread, it asks the application singleton to show the
 * generate-outputs host window, and does nothing if no instance exists.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace MIDRevitAddin.ExternalEventHandlers
{
    [Transaction(TransactionMode.Manual)]
    public class GenerateOutputExternalEventHandler : IExternalEventHandler
    {
        public void Execute(UIApplication uiapp)
        {
            MidApplication.Instance?.ShowGenerateOutputsHostWindow();
        }

        public string GetName()
        {
            return "GenerateOutputExternalEventHandler";
        }
    }
}
