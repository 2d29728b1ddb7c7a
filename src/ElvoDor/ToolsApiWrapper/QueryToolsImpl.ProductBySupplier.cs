/*
 * Fetches the products published under one supplier from the content API and records each
 * product's supplier, default release and name in the class's shared static dictionaries. It
 * returns the products as a JSON array of Id, Name and DefaultReleaseId. An optional name filter
 * narrows the list by case-insensitive substring match. Each HTTP step blocks synchronously, and
 * an active Revit document is required.
 */
using ElvoDor.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;

namespace ElvoDor.ToolsApiWrapper
{
    public static partial class QueryToolsImpl
    {
        #region impl for MCP Tools

        public static String FindProductBySupplier(UIApplication app, String publisherId, String productName)
        {
            // Fails before any token or network call is made when no document is open.
            if (app.ActiveUIDocument == null) throw new InvalidOperationException("No active document!");
            string token = Utils.GetAccessToken();


            List<Product> products = new List<Product>();


            string url = Utils.DcApiURL + "products?accessType=" + AccessType + "&accessId=" + publisherId;

            JArray jarray = new JArray();

            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);


                // EnsureSuccessStatusCode throws on any non-success status, so a failed request
                // leaves the shared dictionaries unchanged.
                HttpResponseMessage response = httpClient.GetAsync(url).GetAwaiter().GetResult().EnsureSuccessStatusCode();

                // Read the response content and store it in a string.
                var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                // The result is dynamic, so a response lacking results, id, name or defaultRelease
                // fails only when those members are read in the loop.
                var responseObj = JsonConvert.DeserializeObject<dynamic>(content ?? throw new Exception("can't get products")) ?? throw new Exception("Failed to deserialize response");

                foreach (var item in responseObj.results)
                {
                    // The first mapping wins, so a product id already recorded keeps its earlier
                    // supplier even if another supplier lists it now.
                    if (!ProductAccessIdDict.ContainsKey(item.id.ToString()))
                    {
                        ProductAccessIdDict.Add(item.id.ToString(), publisherId);
                    }
                    if (!ReleaseAccessIdDict.ContainsKey(item.defaultRelease.ToString()))
                    {
                        ReleaseAccessIdDict.Add(item.defaultRelease.ToString(), publisherId);
                    }
                    if (!ProductIdNameDict.ContainsKey(item.id.ToString()))
                    {
                        // The guard keeps an existing name in place even though the indexer would
                        // overwrite it.
                        ProductIdNameDict[item.id.ToString()] = item.name.ToString();
                    }
                    Product p = new Product()
                    {
                        Id = item.id.ToString(),
                        Name = item.name.ToString(),
                        DefaultReleaseId = item.defaultRelease.ToString(),
                    };
                    products.Add(p);
                }

                // Filter products if productName is provided
                if (!string.IsNullOrEmpty(productName))
                {
                    // Get matching products first
                    var matchingProducts = products
                        .Where(p => p.Name.IndexOf(productName, StringComparison.OrdinalIgnoreCase) >= 0);

                    // For example, productName "door" matches "Entry Door" and "DOORSET" but not
                    // "Window".
                    jarray = matchingProducts
                        .Select(p => new JObject
                        {
                            { "Id", p.Id },
                            { "Name", p.Name },
                            { "DefaultReleaseId", p.DefaultReleaseId }
                        })
                        .Aggregate(new JArray(), (jArray, item) => { jArray.Add(item); return jArray; });

                    // No match returns a plain sentence instead of JSON, so callers cannot assume
                    // an array.
                    if (jarray.Count == 0)
                    {
                        return "No " + productName + " products found from this supplier";
                    }
                }
                else
                {
                    // Original behavior when no filter is provided
                    jarray = new JArray(products.Select(p => new JObject
                    {
                        { "Id", p.Id },
                        { "Name", p.Name },
                        { "DefaultReleaseId", p.DefaultReleaseId }
                    }));
                }
            }


            // With an empty results list and no filter, this returns "[]".
            return JsonConvert.SerializeObject(jarray);
        }
        #endregion
    }
}
