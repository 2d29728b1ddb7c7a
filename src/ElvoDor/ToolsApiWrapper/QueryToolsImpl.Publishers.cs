/*
 * Fetches publishers from a remote API with a bearer token and reshapes each returned result into
 * an Id/Name object, returning them as a JSON array string. The HTTP call is blocked on
 * synchronously, so the calling thread waits for the response.
 */
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ElvoDor.ToolsApiWrapper
{
    public static partial class QueryToolsImpl
    {
        /// <summary>
        /// Static, so one value is shared by every caller of the class.
        /// </summary>
        public static string AccessId { get; set; }
        public static string ProductName { get; set; }
        public static string[] Representations { get; set; }
        public static string FamilyName { get; set; }
        public static string Name { get; set; }

        public static string GetPublishers(UIApplication app)
        {
            // Requires an open document before any network request is made.
            if (app.ActiveUIDocument == null)
                throw new InvalidOperationException("No active document!");

            var jArray = new JArray();
            string token = Utils.GetAccessToken();
            string url = Utils.DcApiURL + "publishers";

            using var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", token);

            // A non-success status throws from EnsureSuccessStatusCode before the body is read.
            var json = client.GetAsync(url).GetAwaiter()
                   .GetResult().EnsureSuccessStatusCode().Content.ReadAsStringAsync().GetAwaiter().GetResult()
                   ?? throw new Exception("can't get publishers");
            dynamic jsonResults = JsonConvert.DeserializeObject<object>(json)

                    ?? throw new Exception("Failed to deserialize response");

            // Expects a top-level results array whose items carry id and name; for example
            // {"results":[{"id":7,"name":"A"}]} yields [{"Id":"7","Name":"A"}].
            foreach (var item in jsonResults.results)
            {
                var jObj = new JObject
                {
                    new JProperty("Id", item.id.ToString()),
                    new JProperty("Name", item.name.ToString())
                };
                jArray.Add(jObj);
            }
            // An empty results array gives "[]".
            return JsonConvert.SerializeObject(jArray);
        }
    }
}
