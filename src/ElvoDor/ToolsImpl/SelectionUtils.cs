using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoDor.ToolsImpl
{
    /// <summary>
    /// An element counts as Informed Design when its type has exactly one "MID/isMIDElement"
    /// parameter whose value is 1. Each method throws InvalidOperationException when there is no
    /// active document.
    /// </summary>
    class SelectionUtils
    {
        /// <summary>
        /// Returns the first qualifying element in the order the selection enumerates. Returns null
        /// when nothing is selected or nothing qualifies.
        /// </summary>
        public static Element? GetSelectedIndElement(UIApplication app)
        {
            if (app.ActiveUIDocument == null)
            {
                throw new InvalidOperationException("No active document!");
            }

            // Get the current selection from the document
            ICollection<ElementId> selectionIds = app.ActiveUIDocument.Selection.GetElementIds();

            if (selectionIds.Count == 0)
            {
                return null; // No selection
            }

            foreach (ElementId elementId in selectionIds)
            {
                Element element = app.ActiveUIDocument.Document.GetElement(elementId);
                if (element is FamilyInstance)
                {
                    // The null-conditional lets an instance without a Symbol be skipped instead of
                    // throwing.
                    var param = ((FamilyInstance)element).Symbol?.GetParameters("MID/isMIDElement");
                    // Count must be 1, so a type with two parameters of that name is rejected
                    // rather than read ambiguously.
                    if (param != null && param.Count == 1 && param.First().AsInteger() == 1)
                    {
                        return element;
                    }
                }

            }

            return null;
        }

        //returns a list of element ids of selected elements
        //if no elements are selected,returns an empty list
        //if no Informed Design products are selected,returns an empty list
        public static List<ElementId> GetSelectedIndElementIdsByProductId(UIApplication app, string productId)
        {
            if (app.ActiveUIDocument == null)
            {
                throw new InvalidOperationException("No active document!");
            }

            // Get the current selection from the document
            //If productId is not a Guid, we will assume a productName and search for the productName in the selected elements
            bool isProductGuid = true;
            // A productId that does not parse as a Guid is treated as a product name and matched
            // against "MID/productName".
            if (!(Guid.TryParse(productId, out _)))
            {
                isProductGuid = false;
            }
            ICollection<ElementId> selectionIds = app.ActiveUIDocument.Selection.GetElementIds();

            if (selectionIds.Count == 0)
            {
                return new List<ElementId>(); // No selection
            }

            List<ElementId> selectedIndElements = new List<ElementId>();

            foreach (ElementId elementId in selectionIds)
            {
                var element = app.ActiveUIDocument.Document.GetElement(elementId);
                if (element is FamilyInstance)
                {
                    var param = ((FamilyInstance)element).Symbol?.GetParameters("MID/isMIDElement");
                    if (param != null && param.Count == 1 && param.First().AsInteger() == 1)
                    {
                        var parameterName = isProductGuid ? "MID/productId" : "MID/productName";
                        var parameters = ((FamilyInstance)element).Symbol?.GetParameters(parameterName);

                        // This is an exact, case-sensitive match, unlike
                        // SelectProductsInTheDocument, which matches substrings.
                        if (parameters != null && parameters.Count == 1 && parameters.First().AsString() == productId)
                        {
                            selectedIndElements.Add(elementId); // Add the ElementId of the selected Informed Design element
                        }
                    }
                }
            }

            return selectedIndElements;
        }

        //returns a list of element ids of selected elements
        //if no elements are selected,returns an empty list
        //if no Informed Design products are selected,returns an empty list
        public static List<ElementId> GetSelectedIndElementIds(UIApplication app)
        {
            if (app.ActiveUIDocument == null)
            {
                throw new InvalidOperationException("No active document!");
            }
            // Get the current selection from the document
            ICollection<ElementId> selectionIds = app.ActiveUIDocument.Selection.GetElementIds();
            if (selectionIds.Count == 0)
            {
                return new List<ElementId>(); // No selection
            }

            List<ElementId> selectedIndElements = new List<ElementId>();

            foreach (ElementId elementId in selectionIds)
            {
                var element = app.ActiveUIDocument.Document.GetElement(elementId);
                if (element is FamilyInstance)
                {
                    var param = ((FamilyInstance)element).Symbol?.GetParameters("MID/isMIDElement");
                    if (param != null && param.Count == 1 && param.First().AsInteger() == 1)
                    {
                        selectedIndElements.Add(elementId); // Add the ElementId of the selected Informed Design element
                    }
                }
            }

            if (selectedIndElements.Count == 0)
            {
                return new List<ElementId>(); // No Informed Design elements selected
            }

            return selectedIndElements;
        }

        //returns a list of element ids of the Informed Design products in the document that match the product
        //if no Informed Design products are found,returns an empty list
        public static List<ElementId> SelectProductsInTheDocument(UIApplication app, string productId)
        {

            if (app.ActiveUIDocument == null)
            {
                throw new InvalidOperationException("No active document!");
            }
            //get all elements in the document
            //If productId is not a Guid, we will assume a productName and search for the productName in the document's elements
            bool isProductGuid = true;
            if (!(Guid.TryParse(productId, out Guid _)))
            {
                isProductGuid = false;
            }
            FilteredElementCollector collector = new FilteredElementCollector(app.ActiveUIDocument.Document);
            ElementParameterFilter filter = new ElementParameterFilter(new SharedParameterApplicableRule("MID/isMIDElement"));
            // Here membership only needs the parameter to apply. The value of "MID/isMIDElement"
            // is not read.
            IList<Element> instancesWithSharedParameter = collector.OfClass(typeof(FamilyInstance)).WherePasses(filter).ToElements();

            // Now get only the elements that match the product
            var selectedIndElements = new List<ElementId>();
            foreach (Element instance in instancesWithSharedParameter)
            {
                var familyInstance = instance as FamilyInstance;
                var parameterName = isProductGuid ? "MID/productId" : "MID/productName";
                var parameters = familyInstance?.Symbol?.GetParameters(parameterName);

                // This is a case-sensitive substring match: "Door" finds "Door Single" and
                // "Sliding Door" but not "door".
                if (parameters != null && parameters.Count == 1 && parameters.First().AsString()?.Contains(productId) == true)
                {

                    selectedIndElements.Add(instance.Id); // Add the ElementId of the matching Informed Design element


                }

            }

            return selectedIndElements;


        }

        //returns a list of element ids of all the Informed Design families in the specified room.
        //if no Informed Design products are found, returns an empty list
        public static List<ElementId> SelectInstancesInTheRoom(UIApplication app, string roomId)
        {
            if (app.ActiveUIDocument == null)
            {
                throw new InvalidOperationException("No active document!");
            }
            FilteredElementCollector collector = new FilteredElementCollector(app.ActiveUIDocument.Document);
            ElementParameterFilter filter = new ElementParameterFilter(new SharedParameterApplicableRule("MID/isMIDElement"));
            IList<Element> instancesWithSharedParameter = collector.OfClass(typeof(FamilyInstance)).WherePasses(filter).ToElements();

            // Now get only the elements that are in the room
            var elementsInTheRoom = new List<ElementId>();
            foreach (Element instance in instancesWithSharedParameter)
            {
                var familyInstance = instance as FamilyInstance;
                // For an instance with no room both sides are null, so a null roomId matches every
                // instance that has no room.
                if (familyInstance?.Room?.Id.ToString() != roomId && familyInstance?.Room?.Number.ToString() != roomId) continue;

                elementsInTheRoom.Add(instance.Id); // Add the ElementId of the Informed Design element in the room
            }

            return elementsInTheRoom;
        }

        //returns a list of element ids of all the Informed Design families on the specified level
        //If the level wasnt found, an ArgumentException is thrown
        public static List<ElementId> SelectInstancesInTheLevel(UIApplication app, string level, string productName)
        {
            if (app.ActiveUIDocument == null)
            {
                throw new InvalidOperationException("No active document!");
            }

            Document doc = app.ActiveUIDocument.Document;

            //If level is in English Local Revit Format like "Level 1" -> We need to change it to "L1" and uppercase
            var levelName = level.Replace("Level ", "L").Replace(" ", "").ToUpperInvariant();

            // Get the level element
            ElementId levelId = ElementId.InvalidElementId;

            FilteredElementCollector collector = new FilteredElementCollector(app.ActiveUIDocument.Document);

            foreach (Element element in collector.OfClass(typeof(Level)).ToElements())
            {
                Level foundLevel = element as Level;
                // The raw text is tried before the converted form, and the first level that
                // matches wins. The converted form is upper case, so it only finds upper-case
                // level names.
                if (foundLevel != null)
                    if (foundLevel.Name == level || foundLevel.Name == levelName)
                    {
                        levelId = foundLevel.Id;
                        break;
                    }
            }

            if (levelId == ElementId.InvalidElementId)
            {
                // Unlike the other lookups, an unknown level is an error rather than an empty
                // list.
                throw new ArgumentException($"Level '{level}' not found in the document. Use the 'getLevels' tool to see all available levels in the project.");
            }

            //initialize a FilteredElementCollector,
            //an ElementLevelFilter and a list to hold the elements that are on the specified level
            List<ElementId> selectedElements = new List<ElementId>();
            FilteredElementCollector instancesOnTheLevelCollector = new FilteredElementCollector(doc);
            ElementLevelFilter elementLevelFilter = new ElementLevelFilter(levelId);
            // No class filter is applied here, so every element on the level is scanned and the
            // cast below drops non-instances.
            var elementsOnTheLevel = instancesOnTheLevelCollector
                .WherePasses(elementLevelFilter)
                .ToList();

            foreach (Element element in elementsOnTheLevel)
            {
                var familyInstance = element as FamilyInstance;
                if (familyInstance != null)
                {
                    var param = familyInstance.Symbol.GetParameters("MID/isMIDElement");
                    if (param.Count == 1 && param.First().AsInteger() == 1)
                    {
                        // Any "MID/productName" on the type may contain productName as a
                        // case-sensitive substring. An empty productName keeps every instance on
                        // the level.
                        if (!string.IsNullOrEmpty(productName) && !familyInstance.Symbol.GetParameters("MID/productName").Any(p => p.AsString()?.Contains(productName) == true))
                            continue; // If productName parameter exists but does not match the provided productName, skip this element

                        selectedElements.Add(element.Id);
                    }
                }
            }

            return selectedElements;
        }

        //return a Level object that matches the specified level name.
        public static Level GetLevelByName(Document document, string levelName)
        {
            if (document == null)
            {
                throw new InvalidOperationException("No active document!");
            }

            //If level is in English Local Revit Format like "Level 1" -> We need to change it to "L1" and uppercase
            var levelNameConvert = levelName.Replace("Level ", "L").Replace(" ", "").ToUpperInvariant();

            // Get the level element

            FilteredElementCollector collector = new FilteredElementCollector(document);

            foreach (Element element in collector.OfClass(typeof(Level)).ToElements())
            {
                Level foundLevel = element as Level;
                if (foundLevel != null)
                    if (foundLevel.Name == levelName || foundLevel.Name == levelNameConvert)
                    {
                        return foundLevel;
                    }
            }

            return null;
        }

        /// <summary>
        /// Deselects a specific product from the current selection.
        /// </summary>
        /// <param name="app">The Revit application</param>
        /// <param name="productId">The product ID or name to deselect</param>
        /// <returns>Success or error message</returns>
        public static string DeselectProduct(UIApplication app, string productId)
        {
            if (app.ActiveUIDocument == null)
            {
                throw new InvalidOperationException("No active document!");
            }

            // Get the current selection - this contains ALL currently selected elements
            ICollection<ElementId> currentSelectionIds = app.ActiveUIDocument.Selection.GetElementIds();

            if (currentSelectionIds.Count == 0)
            {
                return "No elements are currently selected.";
            }

            // Find which selected elements match the specified productId
            var idsToDeselect = GetSelectedIndElementIdsByProductId(app, productId);

            // Create a new selection without the deselected elements
            var remainingIds = currentSelectionIds.Except(idsToDeselect).ToList();


            // Set the new selection (without the deselected elements)
            app.ActiveUIDocument.Selection.SetElementIds(remainingIds);

            return $"Deselected {idsToDeselect.Count} Informed Design product(s) with productId {productId}.";
        }

        /// <summary>
        /// Deselects all Informed Design products from the current selection.
        /// </summary>
        /// <param name="app">The Revit application</param>
        /// <returns>Success or error message</returns>
        public static string DeselectAllProducts(UIApplication app)
        {
            if (app.ActiveUIDocument == null)
            {
                throw new InvalidOperationException("No active document!");
            }

            // Get the current selection - this contains ALL currently selected elements
            ICollection<ElementId> currentSelectionIds = app.ActiveUIDocument.Selection.GetElementIds();

            if (currentSelectionIds.Count == 0)
            {
                return "No elements are currently selected.";
            }

            // Find which selected elements are Informed Design products
            var indElementIds = GetSelectedIndElementIds(app);

            if (indElementIds == null || indElementIds.Count == 0)
            {
                return "No Informed Design products are currently selected.";
            }

            // Create a new selection without the Informed Design products
            var remainingIds = currentSelectionIds.Except(indElementIds).ToList();

            // Set the new selection (without the Informed Design products)
            app.ActiveUIDocument.Selection.SetElementIds(remainingIds);

            return $"Deselected {indElementIds.Count} Informed Design product(s).";
        }
    }
}
