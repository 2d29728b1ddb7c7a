using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElvoDor.ToolsApiWrapper
{
    public static partial class QueryToolsImpl
    {
        public static string GetReleases(UIApplication app, string productId)
        {
            if (app.ActiveUIDocument == null)
                throw new InvalidOperationException("No active document!");

            JArray outputArr = new JArray();

            // the product's access id is known once its publisher's products were listed (GetProducts)
            AccessId = ProductAccessIdDict.ContainsKey(productId) ? ProductAccessIdDict[productId] : AccessId;
            var accessToken = Utils.GetAccessToken();
            // AccessType comes from an earlier call; only AccessId is resolved for this product.
            var url = Utils.DcApiURL + $"releases?accessType={AccessType}&accessId={AccessId}&productId={productId}";
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                var body = client.GetAsync(url).GetAwaiter().GetResult().EnsureSuccessStatusCode().Content.ReadAsStringAsync().GetAwaiter().GetResult() ?? throw new Exception("can't get releases");
                dynamic responseContent = JsonConvert.DeserializeObject<dynamic>(body) ?? throw new Exception("Failed to deserialize response");

                foreach (var item in responseContent.results)
                {
                    // remember the release's access id for GetVariants
                    ReleaseAccessIdDict[item.id.ToString()] = AccessId;

                    JObject objOutput = new JObject();
                    objOutput.Add(new JProperty("Id", item.id.ToString()));
                    // productId and releaseNumber keep their JSON token type (a number stays a
                    // number), while Id is converted to a string.
                    objOutput.Add(new JProperty("ProductId", item.productId));
                    objOutput.Add(new JProperty("ReleaseNumber", item.releaseNumber));
                    outputArr.Add(objOutput);
                }
            }
            return JsonConvert.SerializeObject(outputArr);
        }
    }
}
