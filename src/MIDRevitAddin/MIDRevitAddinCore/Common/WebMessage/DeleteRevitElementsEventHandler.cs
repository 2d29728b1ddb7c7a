/*
 * Deletes Revit elements requested by the web page, and runs inside Revit's API context when its
 * external event fires. Callers append string IDs to DeleteElementIds and then raise the event.
 * Execute takes a snapshot of the list and empties it. It then deletes every ID that parses as a
 * long and resolves to an element in the active document, all in one transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MID.AddIn.Common.Logger;

using System.Collections.Generic;
using System.Linq;

namespace MIDRevitAddinCore.Common.WebMessage
{
    public class DeleteRevitElementsEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Deletes elements from the Revit document based on the provided element IDs.
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="elementIds"></param>
        private void DeleteRevitElements(UIApplication uiApp, List<string> elementIds)
        {
            Logger.Info($"Start DeleteRevitInstances -- {elementIds.Count} elements");

            var elementsToBeDeleted = new List<ElementId>();
            var doc = uiApp.ActiveUIDocument.Document;

            foreach (string elementId in elementIds)
            {
                // Entries that are not numeric or no longer exist are skipped without logging. For
                // example, ["101", "abc", "202"] with 202 already gone deletes only 101.
                if (long.TryParse(elementId, out var instanceId))
                {
                    var elementIdObject = new ElementId(instanceId);
                    var elementToDelete = doc.GetElement(elementIdObject);
                    if (elementToDelete != null)
                    {
                        elementsToBeDeleted.Add(elementIdObject);
                    }
                }
            }

            using (var transaction = new Transaction(doc, "Delete Elements"))
            {
                transaction.Start();
                // Revit also removes dependent elements, so the logged count can be larger than
                // the number of IDs passed in.
                var deletedElementIds = doc.Delete(elementsToBeDeleted);
                Logger.Info($"{deletedElementIds.Count} elements Deleted");
                transaction.Commit();
            }
            Logger.Info("End DeleteRevitInstances");
        }

        public void Execute(UIApplication app)
        {
            // Process the collected element IDs 
            var elementIds = this.DeleteElementIds.ToList();
            // Clearing before deleting means IDs added by several Raise calls before Execute runs
            // are handled together, and the next run starts from an empty list.
            this.DeleteElementIds.Clear();

            this.DeleteRevitElements(app, elementIds);
        }

        public string GetName()
        {
            return "DELETE_REVIT_ELEMENTS";
        }

        public List<string> DeleteElementIds { get; set; } = new List<string>();
    }
}
