/*
 * Searches every publisher's product list on the remote service for products whose names contain
 * the given text, and returns the matches as JSON. It fetches the publisher list once, then makes
 * one authenticated, synchronously awaited request per publisher for that publisher's products.
 * While reading the products, it records which publisher owns each product id and each default
 * release id in ProductAccessIdDict and ReleaseAccessIdDict. Only after every product has been
 * collected does it filter by name.
 */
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
        public static string FindSupplierByProduct(UIApplication app, string productName)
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
                // EnsureSuccessStatusCode throws on any non-success status, so a single failed
                // call aborts the whole search.
                var response = httpClient.GetAsync(publishers_api_call_url).GetAwaiter().GetResult().EnsureSuccessStatusCode();
                string json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult() ?? throw new Exception("can't get publishers");
                dynamic publishersResponse = JsonConvert.DeserializeObject<dynamic>(json) ?? throw new Exception("Failed to deserialize response");
                // Only the results array is kept; the loop below reads id and name from each of
                // its elements.
                publishers_result_dynamic = publishersResponse?.results;
            }

            var result = new List<Product>();

            foreach (var publisher in publishers_result_dynamic)
            {
                // Products are requested per publisher, using the AccessType value and the
                // publisher id as accessId.
                var products_api_call_url = Utils.DcApiURL + "products?accessType=" + AccessType + "&accessId=" + publisher.id.ToString();
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", access_token);
                    var response = httpClient.GetAsync(products_api_call_url).GetAwaiter().GetResult().EnsureSuccessStatusCode();
                    string json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult() ?? throw new Exception("can't get products");
                    dynamic productsResponse = JsonConvert.DeserializeObject<object>(json) ?? throw new Exception("Failed to deserialize response");
                    foreach (var productItem in productsResponse.results)
                    {
                        // Save <product_id, supplier_id>.
                        if (!ProductAccessIdDict.ContainsKey(productItem.id.ToString())) {
                            // The first publisher seen for a product id keeps the mapping, and
                            // later duplicates are ignored; entries remain in the dictionary from
                            // earlier calls.
                            ProductAccessIdDict.Add(productItem.id.ToString(), publisher.id.ToString());
                        }

                        // Save <default_release, supplier_id>.
                        if (!ReleaseAccessIdDict.ContainsKey(productItem.defaultRelease.ToString()))
                        {
                            // The same first-wins rule applies here, keyed by the product's
                            // default release id.
                            ReleaseAccessIdDict.Add(productItem.defaultRelease.ToString(), publisher.id.ToString());
                        }

                        var product = new Product();
                        product.Id = productItem.id.ToString();
                        product.Name = productItem.name.ToString();
                        product.DefaultReleaseId = productItem.defaultRelease.ToString();
                        product.PublisherName = publisher.name.ToString();
                        product.PublisherId = publisher.id.ToString();
                        result.Add(product);
                    }
                }
            }

            // Matching is a case-insensitive substring test: "door" matches "Fire Door 90". An
            // empty productName matches every product, because IndexOf returns 0 for it.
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
                // When nothing matches, a plain message is returned instead of JSON, so callers
                // cannot assume the result always parses.
                return "No suppliers found for this product " + productName;
            }

            // The result is a JSON array of objects whose property names come from the Product
            // members via nameof.
            return JsonConvert.SerializeObject(filtered);
        }
    }
}
