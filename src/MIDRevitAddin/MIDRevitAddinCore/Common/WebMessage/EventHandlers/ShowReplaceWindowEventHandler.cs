/*
 * Opens the replace (edit-in-place) window for a set of Revit elements once its external event
 * fires. ExternalEventsService fills in the element IDs and the four optional action and anchor
 * values before it raises the event. Execute converts the IDs to ElementId and passes everything
 * on, using the product-browser launch method.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MID.AddIn.Common.Logger;
using MIDRevitAddin;
using MIDRevitAddin.Properties;
using System.Collections.Generic;

namespace MIDRevitAddinCore.Common.WebMessage.EventHandlers
{
    internal class ShowReplaceWindowEventHandler : IExternalEventHandler
    {
        public List<string> ElementIds { get; set; } = new List<string>();

        public int? PbActionLevel { get; set; }
        public string? PbActionScope { get; set; }
        public string? DetailsAnchorScope { get; set; }
        public int? DetailsAnchorLevel { get; set; }

        public void Execute(UIApplication app)
        {
            List<ElementId> instanceIds = new List<ElementId>();

            foreach( var item in ElementIds )
            {
               // One bad ID cancels the whole request. For ["12", "x"], the error for "x" is
               // logged and no window opens.
               if(long.TryParse(item,out var instanceId))
                {
                    instanceIds.Add(new ElementId(instanceId));
                }
                else
                {
                    Logger.Error("ShowReplaceWindowEventHandler - Invalid element Id: cannot convert string '" + item + "' into long.");
                    return;
                }
            }

            MidApplication.Instance.ShowEditInPlaceHostWindow(instanceIds, Resources.ReplaceLaunchMethodProductBrowser, PbActionLevel, PbActionScope, DetailsAnchorScope, DetailsAnchorLevel);
        }

        public string GetName()
        {
            return "SHOW_REPLACE_WINDOW";
        }
    }
}
