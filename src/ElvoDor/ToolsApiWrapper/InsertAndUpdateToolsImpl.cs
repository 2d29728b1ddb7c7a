using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElvoDor.Entities;
using ElvoDor.ToolsImpl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElvoDor.ToolsApiWrapper
{
    /// <summary>The update tool's work in Revit: new input values for the selected Informed Design instances.</summary>
    public static class InsertAndUpdateToolsImpl
    {
        /// <summary>
        /// Writes the given input values into the inputs (MID/inputsBase64Encoded: base64 of the inputs JSON, either
        /// [{"name":..,"value":..}] or {"name": value}) of the family types of the selected instances.
        /// </summary>
        public static string UpdateSelectedInstances(UIApplication app, List<InputParam> inputs)
        {
            // Both checks run before the transaction opens, so a missing document or an empty
            // input list never starts an edit.
            if (app.ActiveUIDocument == null)
                throw new InvalidOperationException("No active document!");
            if (inputs == null || inputs.Count == 0)
                throw new ArgumentException("No inputs to update!");

            Document doc = app.ActiveUIDocument.Document;
            List<ElementId> selectedIds = SelectionUtils.GetSelectedIndElementIds(app);
            if (selectedIds.Count == 0)
                throw new InvalidOperationException("No selected elements!");

            JArray outputArr = new JArray();
            using (Transaction transaction = new Transaction(doc, "Update Informed Design inputs"))
            {
                // Any exception inside the loop skips Commit, and disposing an uncommitted Revit
                // transaction rolls it back, so either every selected instance is updated or none
                // is.
                transaction.Start();
                foreach (ElementId id in selectedIds)
                {
                    // The inputs live on the family type, not the instance. Instances sharing one
                    // type rewrite the same parameter, and later passes read the earlier writes. A
                    // non-FamilyInstance selection throws InvalidCastException here.
                    FamilySymbol symbol = ((FamilyInstance)doc.GetElement(id)).Symbol;
                    Parameter parameter = symbol.LookupParameter("MID/inputsBase64Encoded") ?? symbol.LookupParameter("MID/inputParameters")
                        ?? throw new InvalidOperationException($"Element {id} has no Informed Design inputs.");

                    string base64 = parameter.AsString();
                    // An empty or null value becomes an empty array, so every input then fails in
                    // SetInput with "not an input".
                    JToken current = string.IsNullOrEmpty(base64) ? new JArray() : JToken.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(base64)));
                    foreach (InputParam input in inputs)
                    {
                        SetInput(current, input, id);
                    }

                    parameter.Set(Convert.ToBase64String(Encoding.UTF8.GetBytes(current.ToString(Formatting.None))));
                    outputArr.Add(new JObject { { "ElementId", id.ToString() }, { "Inputs", current } });
                }
                transaction.Commit();
            }

            return JsonConvert.SerializeObject(outputArr);
        }

        private static void SetInput(JToken inputsJson, InputParam input, ElementId id)
        {
            // A default (Undefined) JsonElement would throw in GetRawText, so it is written as
            // JSON null instead.
            JToken value = input.Value.ValueKind == JsonValueKind.Undefined ? JValue.CreateNull() : JToken.Parse(input.Value.GetRawText());
            // Array form: the first object whose "name" equals the input name, case-sensitively.
            JObject entry = (inputsJson as JArray)?.OfType<JObject>().FirstOrDefault(o => (string)o["name"] == input.Name);
            if (entry != null)
            {
                entry["value"] = value;
            }
            else if (inputsJson is JObject map && input.Name != null && map.ContainsKey(input.Name))
            {
                // Map form only replaces existing keys. Unknown names are rejected, never added.
                map[input.Name] = value;
            }
            else
            {
                throw new ArgumentException($"'{input.Name}' is not an input of the product of element {id}.");
            }
        }
    }
}
