/*
 * Queries variant data from a remote service and inspects the Revit family instances the user has
 * selected, returning each result as a JSON array string. GetVariants sends an authenticated GET
 * request to the variants endpoint. It takes the access id for the requested release from a shared
 * static dictionary when one is recorded, and reshapes each result into a flat object.
 * GetDetailsOfSelectedInstances reads the current selection, keeps only family instances and
 * flattens their stored data, decoding the base64 inputs into embedded JSON. The static properties
 * and dictionaries are process-wide state shared by every caller.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElvoDor.Entities;
using ElvoDor.ToolsImpl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace ElvoDor.ToolsApiWrapper
{
    public static partial class QueryToolsImpl
    {
        // Global properties
        public static string AccessType { get; set; } = "PUBLIC";
        public static string Version { get; set; } = "2027";
        public static string OutputType { get; set; } = "RFA";
        public static string Category { get; set; } = "Generic Models";
        public static Dictionary<string, string> ProductAccessIdDict = new Dictionary<string, string>();
        /// <summary>
        /// Maps a release id to the access id that GetVariants sends for that release.
        /// </summary>
        public static Dictionary<string, string> ReleaseAccessIdDict = new Dictionary<string, string>();
        public static Dictionary<string, string> ProductIdNameDict = new Dictionary<string, string>();

        public static string GetVariants(UIApplication app, string releaseId)
        {
            if (app.ActiveUIDocument == null)
                throw new InvalidOperationException("No active document!");

            JArray outputArr = new JArray();

            // This overwrites the shared AccessId, so later calls also see the new value. For
            // example, with the entry {"r1": "a9"}, the release "r1" sets AccessId to "a9", while
            // "r2" keeps whatever AccessId already held.
            AccessId = ReleaseAccessIdDict.ContainsKey(releaseId)? ReleaseAccessIdDict[releaseId] : AccessId;
            var accessToken = Utils.GetAccessToken();
            // Query values are inserted into the URL as they are, without URL-encoding.
            var url = Utils.DcApiURL + $"variants?accessType={AccessType}&accessId={AccessId}&releaseId={releaseId}";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                // Blocks the calling thread on the request. EnsureSuccessStatusCode throws on a
                // non-success status before any parsing, and the ?? throw handles a null body
                // string.
                dynamic responseContent = JsonConvert.DeserializeObject<dynamic>(client.GetAsync(url).GetAwaiter().GetResult().EnsureSuccessStatusCode().Content.ReadAsStringAsync().GetAwaiter().GetResult() ?? throw new Exception("can't get variants"));
                if (responseContent == null)
                {
                    throw new Exception("Failed to deserialize response");
                }

                // Relies on the response having a results collection. Each item must expose id,
                // productId, releaseId and inputs.
                foreach( var item in responseContent.results )
                {
                    JObject objOutput = new JObject();
                    objOutput.Add(new JProperty("Id", item.id));  
                    objOutput.Add(new JProperty("ProductId", item.productId));  
                    objOutput.Add(new JProperty("ReleaseId", item.releaseId));
                    // Inputs is stored as its JSON text, not as a nested object, unlike the
                    // selection details below.
                    objOutput.Add(new JProperty("Inputs", item.inputs.ToString()));

                    outputArr.Add(objOutput);
                }               
            }
            return JsonConvert.SerializeObject(outputArr);
        }

        public static string GetDetailsOfSelectedInstances(UIApplication app)
        {
            JArray outputArr = new JArray();
            if (app.ActiveUIDocument == null)
                throw new InvalidOperationException("No active document!");
            List<ElementId> selectedIds = SelectionUtils.GetSelectedIndElementIds(app);

            // An empty selection throws instead of returning an empty array.
            if(selectedIds.Count == 0)
                throw new InvalidOperationException("No selected elements!");

            foreach (var id in selectedIds)
            {
                Element selectedElement = app.ActiveUIDocument.Document.GetElement(id);
                // Elements that are not family instances are skipped without notice. The output
                // can therefore have fewer entries than the selection, or none at all.
                if (selectedElement is FamilyInstance)
                {
                    IndInstanceData instData = new IndInstanceData(selectedElement);
                    JObject objOutput = new JObject();
                    objOutput.Add(new JProperty("ElementId", instData.ElementId));                    
                    objOutput.Add(new JProperty("TenancyId", instData.TenancyId));                    
                    objOutput.Add(new JProperty("ContentId", instData.ContentId));                    
                    objOutput.Add(new JProperty("VariantId", instData.VariantId));                    
                    objOutput.Add(new JProperty("ReleaseNumber", instData.ReleaseNumber));                    
                    objOutput.Add(new JProperty("FamilyName", instData.FamilyName));                    
                    objOutput.Add(new JProperty("FolderUrn", instData.FolderUrn));                    
                    objOutput.Add(new JProperty("TargetTenancyId", instData.TargetTenancyId));                    
                    objOutput.Add(new JProperty("AccessType", instData.AccessType));                    
                    objOutput.Add(new JProperty("AccessId", instData.AccessId));                    
                    objOutput.Add(new JProperty("PublisherAccessType", instData.PublisherAccessType));                    
                    objOutput.Add(new JProperty("PublisherAccessId", instData.PublisherAccessId));                    
                    objOutput.Add(new JProperty("ProductId", instData.ProductId));                    
                    objOutput.Add(new JProperty("ReleaseId", instData.ReleaseId));                    
                    objOutput.Add(new JProperty("ProductName", instData.ProductName));
                    objOutput.Add(new JProperty("Representation", instData.Representation));
                    // Decoding runs base64 to UTF-8 text to a parsed JSON token. Only a bad base64
                    // string is caught and replaced with placeholder text. A JSON parse failure is
                    // not caught here and propagates to the caller.
                    string? base64 = instData.InputsBase64Encoded;
                    if (!string.IsNullOrEmpty(base64))
                    {
                        try
                        {
                            byte[] bytes = Convert.FromBase64String(base64);
                            string jsonString = Encoding.UTF8.GetString(bytes);
                            objOutput.Add(new JProperty("Inputs", JsonConvert.DeserializeObject(jsonString)));
                        }
                        catch(FormatException)
                        {
                            objOutput.Add(new JProperty("Inputs", "Invalid base64 string"));
                        }
                    }
                    else
                    {
                        // When the inputs are null or empty, the output still has an Inputs key,
                        // holding JSON null, so every entry has the same set of keys.
                        objOutput.Add(new JProperty("Inputs", null));
                    }
                    outputArr.Add(objOutput);

                }
            }

            // Serializes the collected objects in selection order.
            return JsonConvert.SerializeObject(outputArr);
        }
    }
}
