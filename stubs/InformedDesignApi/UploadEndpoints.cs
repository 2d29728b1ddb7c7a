// Stand-in for the Informed Design cloud service: the product upload endpoints of 002's client
// (POST products/{id}/upload-urls, PUT of each part to the signed URLs, POST products/{id}/complete-upload).
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace InformedDesignApi;

public static class UploadEndpoints
{
	private sealed record UploadUrlsBody(string? FileName, int Parts);

	private sealed record CompleteUploadBody(string? ObjectKey, string? UploadKey, string? FileName, int FileSize, string? ContentType, string? Disposition);

	private sealed class PendingUpload(string productId, string objectKey, int parts)
	{
		public string ProductId { get; } = productId;
		public string ObjectKey { get; } = objectKey;
		public byte[]?[] Parts { get; } = new byte[]?[parts];
	}

	public static IEndpointRouteBuilder MapUploadEndpoints(this IEndpointRouteBuilder app)
	{
		var uploads = new ConcurrentDictionary<string, PendingUpload>();

		app.MapPost("/products/{productId}/upload-urls", (HttpRequest http, string productId, string? accessId, string? accessType, UploadUrlsBody body) =>
		{
			if (Refuse(http, accessId, accessType) is { } refused)
				return refused;
			if (string.IsNullOrWhiteSpace(body.FileName))
				return Error("fileName is required");
			if (body.Parts < 1)
				return Error("parts must be at least 1");

			string uploadKey = Guid.NewGuid().ToString("N");
			string objectKey = $"{productId}/{Guid.NewGuid():N}/{body.FileName}";
			uploads[uploadKey] = new PendingUpload(productId, objectKey, body.Parts);
			string self = $"{http.Scheme}://{http.Host}";
			DateTime now = DateTime.UtcNow;
			return Results.Ok(new
			{
				accessType,
				accessId,
				productId,
				urls = Enumerable.Range(1, body.Parts).Select(part => $"{self}/uploads/{uploadKey}/parts/{part}").ToArray(),
				uploadKey,
				uploadExpiration = now.AddHours(1).ToString("o"),
				urlExpiration = now.AddMinutes(10).ToString("o"),
				objectKey,
			});
		});

		app.MapPut("/uploads/{uploadKey}/parts/{part:int}", async (HttpRequest http, string uploadKey, int part) =>
		{
			if (!uploads.TryGetValue(uploadKey, out PendingUpload? upload))
				return Error("Unknown upload key", StatusCodes.Status404NotFound);
			if (part < 1 || part > upload.Parts.Length)
				return Error($"part must be between 1 and {upload.Parts.Length}");
			using var bytes = new MemoryStream();
			await http.Body.CopyToAsync(bytes);
			upload.Parts[part - 1] = bytes.ToArray();
			return Results.Ok();
		});

		app.MapPost("/products/{productId}/complete-upload", (HttpRequest http, string productId, string? accessId, string? accessType, CompleteUploadBody body) =>
		{
			if (Refuse(http, accessId, accessType) is { } refused)
				return refused;
			if (body.UploadKey is null || !uploads.TryGetValue(body.UploadKey, out PendingUpload? upload))
				return Error("Unknown upload key");
			if (upload.ProductId != productId || upload.ObjectKey != body.ObjectKey)
				return Error("objectKey and productId do not match the upload key");
			int missing = Array.FindIndex(upload.Parts, p => p is null);
			if (missing >= 0)
				return Error($"Part {missing + 1} of {upload.Parts.Length} has not been uploaded");
			int size = upload.Parts.Sum(p => p!.Length);
			if (body.FileSize != size)
				return Error($"fileSize {body.FileSize} does not match the {size} bytes uploaded");

			uploads.TryRemove(body.UploadKey, out _);
			return Results.Ok(new
			{
				accessType,
				accessId,
				productId,
				objectKey = upload.ObjectKey,
				contentType = body.ContentType,
				fileName = body.FileName,
				fileSize = size,
			});
		});

		return app;
	}

	/// <summary>The service needs a signed-in user's token.</summary>
	internal static IResult? Refuse(HttpRequest http) =>
		http.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
			? null
			: Error("A bearer token is required", StatusCodes.Status401Unauthorized);

	/// <summary>Products and content also need the access (accessId, accessType) they are under.</summary>
	internal static IResult? Refuse(HttpRequest http, string? accessId, string? accessType)
	{
		if (Refuse(http) is { } refused)
			return refused;
		if (string.IsNullOrWhiteSpace(accessId) || string.IsNullOrWhiteSpace(accessType))
			return Error("accessId and accessType are required");
		return null;
	}

	private static IResult Error(string error, int status = StatusCodes.Status400BadRequest)
		=> Results.Json(new { error }, statusCode: status);
}
