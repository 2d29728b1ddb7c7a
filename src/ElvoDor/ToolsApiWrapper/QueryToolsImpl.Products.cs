/*
 * Fetches a publisher's public products from a web API and returns them as a JSON array string of
 * Id, Name, defaultRelease and optional tags. As a side effect, it sets the shared static
 * AccessType and AccessId fields and adds entries to three shared lookup dictionaries: product id
 * to access id, default release id to access id, and product id to name.
 */
using System;
using System.Net.Http.Headers;

using Autodesk.Revit.UI;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElvoDor.ToolsApiWrapper
{
    public static partial class QueryToolsImpl
    {
        public static string GetProducts(UIApplication app, string publisherId)
        {
            // Throws before any network request when no document is active.
            var doc = app.ActiveUIDocument ?? throw new InvalidOperationException("No active document!");

            JArray products = new JArray();

            // These are shared static fields, not locals, so their values persist after the call.
            AccessType = "PUBLIC";
            AccessId = publisherId;

            string accessToken = Utils.GetAccessToken();

            string url = Utils.DcApiURL + $"products?accessType={AccessType}&accessId={AccessId}";

            using (var http = new System.Net.Http.HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                // The request blocks synchronously, and a non-success status throws
                // HttpRequestException.
                var response = http.GetAsync(url).GetAwaiter().GetResult().EnsureSuccessStatusCode();
                var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult() ?? throw new Exception("can't get products");
                dynamic result = JsonConvert.DeserializeObject(body) ?? throw new Exception("Failed to deserialize response");
                foreach (var r in result.results)
                {
                    JObject product = new JObject();
                    product.Add(new JProperty("Id", r.id.ToString()));
                    product.Add(new JProperty("Name", r.name.ToString()));
                    product.Add(new JProperty("defaultRelease", r.defaultRelease.ToString()));
                    // Tags are optional in the response, so the property is added only when
                    // present.
                    if (r.tags != null)
                    {
                        product.Add(new JProperty("tags", r.tags.ToString()));
                    }

                    // fill up dictionary between productName <=> id, releaseId
                    products.Add(product);

                    // The first value seen for a key is kept and later duplicates are skipped, so
                    // entries build up across calls.
                    if (ProductAccessIdDict.ContainsKey(r.id.ToString()) == false)
                    {
                        ProductAccessIdDict.Add(r.id.ToString(), r.accessId.ToString());
                    }

                    if (ReleaseAccessIdDict.ContainsKey(r.defaultRelease.ToString()) == false)
                    {
                        ReleaseAccessIdDict.Add(r.defaultRelease.ToString(), r.accessId.ToString());
                    }

                    if (ProductIdNameDict.ContainsKey(r.id.ToString()) == false)
                    {
                        ProductIdNameDict.Add(r.id.ToString(), r.name.ToString());
                    }
                }
                // An empty results array gives "[]".
                return JsonConvert.SerializeObject(products);
            }
        }
    }
}
