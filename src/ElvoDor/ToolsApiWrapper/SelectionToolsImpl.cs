using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElvoDor.ToolsImpl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElvoDor.ToolsApiWrapper
{
    /// <summary>The selection tools' work in Revit: select Informed Design instances, list levels.</summary>
    public static class SelectionToolsImpl
    {
        /// <summary>
        /// First the parameter filter keeps instances where "MID/isMIDElement" applies. Then the
        /// Where keeps only those whose type has exactly one such parameter set to 1.
        /// </summary>
        public static string SelectIndElements(UIApplication app)
        {
            if (app.ActiveUIDocument == null)
                throw new InvalidOperationException("No active document!");

            List<ElementId> ids = new FilteredElementCollector(app.ActiveUIDocument.Document)
                .OfClass(typeof(FamilyInstance))
                .WherePasses(new ElementParameterFilter(new SharedParameterApplicableRule("MID/isMIDElement")))
                .ToElements()
                .OfType<FamilyInstance>()
                .Where(fi => fi.Symbol?.GetParameters("MID/isMIDElement") is { Count: 1 } param && param.First().AsInteger() == 1)
                .Select(fi => fi.Id)
                .ToList();
            return Select(app, ids, "No Informed Design instances found in the project.");
        }

        public static string SelectProducts(UIApplication app, string product)
        {
            List<ElementId> ids = SelectionUtils.SelectProductsInTheDocument(app, product);
            return Select(app, ids, $"No Informed Design instances of product '{product}' found in the project.");
        }

        public static string GetLevels(UIApplication app)
        {
            if (app.ActiveUIDocument == null)
                throw new InvalidOperationException("No active document!");

            JArray levels = new JArray();
            foreach (Level level in new FilteredElementCollector(app.ActiveUIDocument.Document).OfClass(typeof(Level)).ToElements().OfType<Level>())
            {
                // Ids are sent as strings, in the same form that Select returns them.
                levels.Add(new JObject { { "Id", level.Id.ToString() }, { "Name", level.Name } });
            }
            return JsonConvert.SerializeObject(levels);
        }

        public static string SelectIndInstancesInTheLevel(UIApplication app, string level, string productName)
        {
            List<ElementId> ids = SelectionUtils.SelectInstancesInTheLevel(app, level, productName);
            // An empty productName means every Informed Design instance on the level.
            string what = string.IsNullOrEmpty(productName) ? "Informed Design instances" : $"Informed Design instances of '{productName}'";
            return Select(app, ids, $"No {what} found on level '{level}'.");
        }

        /// <summary>Makes the ids Revit's selection and answers with what was selected; nothing found is an error.</summary>
        private static string Select(UIApplication app, List<ElementId> ids, string noneFoundMessage)
        {
            if (ids.Count == 0)
                throw new InvalidOperationException(noneFoundMessage);

            // This replaces the current selection rather than adding to it.
            app.ActiveUIDocument.Selection.SetElementIds(ids);
            JObject result = new JObject
            {
                { "SelectedCount", ids.Count },
                { "ElementIds", new JArray(ids.Select(id => id.ToString())) },
            };
            return JsonConvert.SerializeObject(result);
        }
    }
}
