/*
 * Connects the active Revit selection to MID instances. SelectMidInstance turns an element id
 * string into a checked single-element selection. GetId and GetIds read the current selection, or
 * ask the user to pick when it is empty and prompting is requested; they return null on cancel or
 * when the selection does not qualify. GetData and GetCategoryAndFamily call GetIds without
 * prompting and serialize the first returned element to a JSON string, or return null.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using MID.AddIn.Common.Logger;
using MIDRevitAddin.Properties;
using MIDRevitAddinCore.Common.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIDRevitAddin.Utils
{
    public static class SelectedMidInstance
    {
        /// <summary>
        /// Checks in order: non-empty string, parseable long, existing element, MID instance. Each
        /// failure throws, and like any other exception here it is logged and rethrown. Only on
        /// success is the selection replaced with this one element and the view refreshed.
        /// </summary>
        public static void SelectMidInstance(string elementId, UIDocument activeUIDocument)
        {
            try
            {
                Logger.Info($"Start SelectAndEditMidInstance");
                if (string.IsNullOrEmpty(elementId))
                {
                    throw new ArgumentNullException("Element Id cannot be null or empty.");
                }
                // Example: "12345" becomes ElementId 12345, while "12a" fails TryParse and throws
                // here.
                if (!long.TryParse(elementId, out long elementIdParsed))
                {
                    throw new ArgumentException("Invalid element Id: cannot convert string into long.");
                }

                var elementIdCasted = new ElementId(elementIdParsed);
                var element = activeUIDocument.Document.GetElement(elementIdCasted) ?? throw new ArgumentException($"Element with Id={elementId} not found.");

                if (!MidInstanceSelectionFilter.IsValidMidInstance(element))
                {
                    throw new ArgumentException($"The target element with Id={elementId} is not an Mid element.");
                }
                activeUIDocument.Selection.SetElementIds(new List<ElementId> { elementIdCasted });
                activeUIDocument.RefreshActiveView();
                Logger.Info($"Successfully selected Mid elementId={elementId}.");
                Logger.Info($"End SelectAndEditMidInstance");
            }
            catch (Exception e)
            {
                Logger.Error($"Error in SelectAndEditMidInstance:", e);
                throw;
            }
        }

        /// <summary>
        /// Returns one MID element id or null. With an empty selection and prompting on, the user
        /// picks through MidInstanceSelectionFilter and the pick becomes the document selection.
        /// Cancelling the pick raises OperationCanceledException, which is logged and turned into
        /// null. With exactly one selected element, its id is returned only if it passes the
        /// filter; an empty selection without prompting, or two or more elements, give null.
        /// </summary>
        public static ElementId GetId(UIDocument uiDoc, bool shouldPromptUserForMidInstanceSelection)
        {
            var filter = new MidInstanceSelectionFilter();
            var selectedIds = uiDoc.Selection.GetElementIds();
            if (selectedIds.Count == 0 && shouldPromptUserForMidInstanceSelection)
            {
                try
                {
                    var reference = uiDoc.Selection.PickObject(ObjectType.Element, filter, Resources.InformedDesignEditSelectionText);
                    // selectedIds is empty at this point, so afterwards the document selection
                    // holds just the picked element.
                    selectedIds.Add(reference.ElementId);
                    uiDoc.Selection.SetElementIds(selectedIds);
                    return reference.ElementId;
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    Logger.Info("GetId: The operation has been canceled");
                    return null;
                }
            }
            if (selectedIds.Count == 1)
            {
                var element = uiDoc.Document.GetElement(selectedIds.First());
                return filter.AllowElement(element) ? element.Id : null;
            }
            return null;
        }

        /// <summary>
        /// Unlike GetId, this copies the selection into a list and can return several ids, all from
        /// one prompt sequence or from the existing selection.
        /// </summary>
        public static IEnumerable<ElementId> GetIds(UIDocument uiDoc, bool shouldPromptUserForMidInstanceSelection)
        {
            var selectedIds = uiDoc.Selection.GetElementIds().ToList();

            if (selectedIds.Count == 0 && shouldPromptUserForMidInstanceSelection)
            {
                try
                {
                    var filter = new MidInstanceSelectionFilter();
                    var reference = uiDoc.Selection.PickObject(ObjectType.Element, filter, Resources.InformedDesignEditSelectionText);

                    // The first pick seeds a second, multi-element pick. Its filter is built from
                    // the instance's variant id and its model state, or its representation when
                    // the type has no model state parameter.
                    if (uiDoc.Document.GetElement(reference.ElementId) is FamilyInstance fi)
                    {
                        var value = fi.Symbol.LookupParameter("MID/modelState")?.AsValueString()
                            ?? fi.Symbol.LookupParameter("MID/representation")?.AsValueString();
                        var multipleFilter = new MidMultipleInstancesSelectionFilter(fi.Symbol.LookupParameter("MID/variantId")?.AsValueString(), value);
                        // The first reference is passed as preselected, so the multi-pick starts
                        // with it already chosen.
                        var refs = uiDoc.Selection
                            .PickObjects(
                                ObjectType.Element,
                                multipleFilter,
                                Resources.InformedDesignEditMultipleSelectionsText,
                                new List<Reference> { reference });
                        // selectedIds started empty, so the returned list is made of the ids from
                        // refs.
                        selectedIds.AddRange(refs.Select(x => x.ElementId));

                        uiDoc.Selection.SetElementIds(selectedIds);
                    }

                    // If the picked element is not a FamilyInstance, the list comes back empty
                    // rather than null.
                    return selectedIds;
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    Logger.Info("GetIds: The operation has been canceled");
                    return null;
                }
            }

            // An existing selection, or an empty one when prompting is off, is returned only when
            // MidMultipleInstancesSelectionFilter.AllowElements accepts its elements; otherwise
            // the result is null.
            if (MidMultipleInstancesSelectionFilter.AllowElements(selectedIds.Select(id => uiDoc.Document.GetElement(id))))
            {
                return selectedIds;
            }

            return null;
        }

        /// <summary>
        /// Reads only the current selection and never prompts. The first id is used even when
        /// several are selected. Null comes back when nothing qualifies, the element cannot be
        /// found, or MidInstanceData fails its validity check.
        /// </summary>
        public static string GetData(UIDocument uiDoc)
        {
            Logger.Info("Start GetData");
            string jsonString = null;
            var id = GetIds(uiDoc: uiDoc, shouldPromptUserForMidInstanceSelection: false)?.FirstOrDefault();
            // ElementId is a class, so default is null; this guards against GetIds returning null
            // or an empty sequence, where FirstOrDefault gives null.
            if (id != default)
            {
                var element = uiDoc.Document.GetElement(id);
                if (element != null)
                {
                    var elementData = new MidInstanceData(element);
                    jsonString = elementData.GetJsonString();
                }
            }
            Logger.Info("End GetData");
            return jsonString;
        }

        /// <summary>
        /// Serializes an anonymous object whose member names are already lower camel case, giving
        /// keys familyName and categoryName. categoryName is null when the instance has no
        /// category. Beyond what GetIds checks, it needs only a FamilyInstance, not a valid
        /// MidInstanceData.
        /// </summary>
        public static string GetCategoryAndFamily(UIDocument uiDoc)
        {
            Logger.Info("Start GetCategoryAndFamily");
            string jsonString = null;
            var id = GetIds(uiDoc: uiDoc, shouldPromptUserForMidInstanceSelection: false)?.FirstOrDefault();
            if (id != default)
            {
                var element = uiDoc.Document.GetElement(id);
                if (element is FamilyInstance familyInstance)
                {
                    var familyName = familyInstance.Symbol.FamilyName;
                    var categoryName = familyInstance.Category?.Name;
                    jsonString = JsonConvert.SerializeObject(new { familyName, categoryName });
                }
            }
            Logger.Info("End GetCategoryAndFamily");
            return jsonString;
        }
    }
}
