/*
 * Fetches a publisher's products from the products API and returns a JSON array of distinct
 * geo-location records built from their Geo tags. GetPublisherGeoLocation sets the static
 * AccessType and AccessId members, gets a bearer token from Utils and calls the API synchronously.
 * It then builds one JObject per matching product and drops records whose compact JSON text was
 * already emitted.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElvoDor.ToolsApiWrapper
{
    public static partial class QueryToolsImpl
    {
        public static string GetPublisherGeoLocation(Autodesk.Revit.UI.UIApplication app, string publisherId,
        string productName = null)
        {
            UIDocument uiDoc = app.ActiveUIDocument;
            // The active document is only checked here, so the call fails when no project is open.
            if (uiDoc == null)
                throw new InvalidOperationException("No active document!");
            // These static members stay set after the method returns.
            AccessType = "PUBLIC";
            AccessId = publisherId;
            string accessToken = Utils.GetAccessToken();
            // Step 1: Call the Products API for the publisher id
            string url = $"{Utils.DcApiURL}products?accessType={AccessType}&accessId={AccessId}";
            var json = "";
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                // Result blocks the calling thread; EnsureSuccessStatusCode throws on any
                // non-success status.
                var response = client.GetAsync(url).Result.EnsureSuccessStatusCode();
                json = response.Content.ReadAsStringAsync().Result ?? throw new Exception("can't get products");
            }
            dynamic dynObj =
                JsonConvert.DeserializeObject(json) ??
                  throw new Exception("Failed to deserialize response");

            JArray jsonArray = new JArray();
            // Holds the compact text of each emitted record, so products sharing identical geo
            // values yield one entry in first-seen order.
            HashSet<string> seenGeoData = new HashSet<string>();
            foreach (var item in dynObj.results)
            {
               // A null or empty productName disables filtering; the name match ignores case.
               if (!string.IsNullOrEmpty(productName)
                    && !item.name.ToString().Equals(productName, StringComparison.OrdinalIgnoreCase)){
                    continue;
                }
                if (item.tags == null)
                {
                    continue;
                }

                var itemGeoData = new JObject();
                foreach (var tag in item.tags)
                {
                    string tagKey = tag.ToString();
                    // The tag's full text is also the product property read for its value.
                    if (tagKey.StartsWith("Geo"))
                    {
                        // The five known tags map to fixed keys only when their property exists.
                        if (tagKey == "Geo.Latitude" && item["Geo.Latitude"] != null)
                        {
                            itemGeoData["Latitude"] = item["Geo.Latitude"].ToString();
                        }
                        else if (tagKey == "Geo.Longitude" && item["Geo.Longitude"] != null)
                        {
                            itemGeoData["Longitude"] = item["Geo.Longitude"].ToString();
                        }
                        else if (tagKey == "Geo.Country" && item["Geo.Country"] != null)
                        {
                            itemGeoData["Country"] = item["Geo.Country"].ToString();
                        }
                        else if (tagKey == "Geo.State" && item["Geo.State"] != null)
                        {
                            itemGeoData["State"] = item["Geo.State"].ToString();
                        }
                        else if (tagKey == "Geo.Zip" && item["Geo.Zip"] != null)
                        {
                            itemGeoData["Zip"] = item["Geo.Zip"].ToString();
                        }
                        else
                        {
                            // A known tag whose property is missing lands here too: "Geo.Zip" with
                            // no property stores "Zip": null. "GeoX" keeps its whole name as the
                            // key.
                            string key = tagKey.StartsWith("Geo.") ? tagKey.Substring(4) : tagKey;
                            itemGeoData[key] = item[tagKey] != null ? item[tagKey].ToString() : null;
                        }
                    }
                }

                // A record of only null values still counts as non-empty.
                if (itemGeoData.Count > 0)
                {
                    // Key order follows tag order, so equal values in a different tag order are
                    // not treated as duplicates.
                    string jsonString = itemGeoData.ToString(Formatting.None);
                    if (!seenGeoData.Contains(jsonString))
                    {
                        seenGeoData.Add(jsonString);
                        jsonArray.Add(itemGeoData);
                    }
                }
            }

            // Yields "[]" when no product qualifies.
            return JsonConvert.SerializeObject(jsonArray);
        }
    }
}
