// Stand-in for the Informed Design cloud service: the DC content endpoints the MCP tools (004) call
// (GET publishers, products, releases, variants), answered from the data file's arrays of the same names:
//   publishers: [{id, name}], products: [{id, name, accessId, defaultRelease, tags?, "Geo.*"?}],
//   releases: [{id, productId, releaseNumber}], variants: [{id, productId, releaseId, inputs}].
// A product is under the access of its publisher (accessId); its releases and variants under the product's.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace InformedDesignApi;

public static class ContentEndpoints
{
	public static IEndpointRouteBuilder MapContentEndpoints(this IEndpointRouteBuilder app)
	{
		app.MapGet("/publishers", (HttpRequest http, ApiState state) =>
			UploadEndpoints.Refuse(http) ?? ResultsOf(Items(state, "publishers")));

		app.MapGet("/products", (HttpRequest http, ApiState state, string? accessType, string? accessId) =>
			UploadEndpoints.Refuse(http, accessId, accessType)
			?? ResultsOf(Items(state, "products").Where(p => Str(p, "accessId") == accessId)));

		app.MapGet("/releases", (HttpRequest http, ApiState state, string? accessType, string? accessId, string? productId) =>
			UploadEndpoints.Refuse(http, accessId, accessType)
			?? ResultsOf(Items(state, "releases").Where(r => Str(r, "productId") == productId && ProductAccessId(state, productId) == accessId)));

		app.MapGet("/variants", (HttpRequest http, ApiState state, string? accessType, string? accessId, string? releaseId) =>
			UploadEndpoints.Refuse(http, accessId, accessType)
			?? ResultsOf(Items(state, "variants").Where(v => Str(v, "releaseId") == releaseId && ProductAccessId(state, Str(v, "productId")) == accessId)));

		return app;
	}

	private static IEnumerable<JsonObject> Items(ApiState state, string name) =>
		(state.Data[name] as JsonArray ?? new JsonArray()).OfType<JsonObject>();

	private static string? Str(JsonObject item, string key) => item[key]?.ToString();

	private static string? ProductAccessId(ApiState state, string? productId) =>
		Items(state, "products").Where(p => Str(p, "id") == productId).Select(p => Str(p, "accessId")).FirstOrDefault();

	private static IResult ResultsOf(IEnumerable<JsonObject> items) =>
		Results.Json(new JsonObject { ["results"] = new JsonArray(items.Select(i => i.DeepClone()).ToArray()) });
}
