using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using ElvoDor.Entities;
using Newtonsoft.Json;

namespace ElvoDor.ToolsApiWrapper
{
    public static partial class QueryToolsImpl
    {
        public static string FindsupplierByProduct(UIApplication app, string productName)
        {
            if (app.ActiveUIDocument == null)
                throw new InvalidOperationException("No active document!");

            // 添加Bearer Token作为请求认证头。
            var access_token = Utils.GetAccessToken();
            var publishers_api_call_url = Utils.DcApiURL + "publishers";
            dynamic publishers_result_dynamic;
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", access_token);
                var response = httpClient.GetAsync(publishers_api_call_url).GetAwaiter().GetResult().EnsureSuccessStatusCode();
                string json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult() ?? throw new Exception("can't get publishers");
                dynamic Servers_list = JsonConvert.DeserializeObject<dynamic>(json) ?? throw new Exception("Failed to deserialize response");
                publishers_result_dynamic = Servers_list?.results;
            }

            var result = new List<Product>();

            foreach (var publisher in publishers_result_dynamic)
            {
                var products_api_call_url = Utils.DcApiURL + "products?accessType=" + AccessType + "&accessId=" + publisher.id.ToString();
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", access_token);
                    var response = httpClient.GetAsync(products_api_call_url).GetAwaiter().GetResult().EnsureSuccessStatusCode();
                    string json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult() ?? throw new Exception("can't get products");
                    dynamic releases_list = JsonConvert.DeserializeObject<object>(json) ?? throw new Exception("Failed to deserialize response");
                    foreach (var temp_result in releases_list.results)
                    {
                        // Save <product_id, supplier_id>.
                        if (!ProductAccessIdDict.ContainsKey(temp_result.id.ToString())) {
                            ProductAccessIdDict.Add(temp_result.id.ToString(), publisher.id.ToString());
                        }

                        // Save <default_release, supplier_id>.
                        if (!ReleaseAccesssIdDict.ContainsKey(temp_result.defaultRelease.ToString()))
                        {
                            ReleaseAccesssIdDict.Add(temp_result.defaultRelease.ToString(), publisher.id.ToString());
                        }

                        var temp = new Product();
                        temp.Id = temp_result.id.ToString();
                        temp.Name = temp_result.name.ToString();
                        temp.DefaultReleaseId = temp_result.defaultRelease.ToString();
                        temp.PublisherName = publisher.name.ToString();
                        temp.PublisherId = publisher.id.ToString();
                        result.Add(temp);
                    }
                }
            }

            var filtered = result.Where(p => p.Name.IndexOf(productName, StringComparison.OrdinalIgnoreCase) >= 0)
                     .Select(p => new JObject
                     {
                         { nameof(p.PublisherName), p.PublisherName },
                         { nameof(p.PublisherId), p.PublisherId },
                         { nameof(p.Id), p.Id },
                         { nameof(p.Name), p.Name },
                         { nameof(p.DefaultReleaseId), p.DefaultReleaseId }
                     })
                     .ToArray();

            if (filtered.Length == 0)
            {
                return "No suppliers found for this product " + productName;
            }

            return JsonConvert.SerializeObject(filtered);
        }
    }
}
