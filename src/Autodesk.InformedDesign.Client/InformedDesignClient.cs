/*
 * Sends the service's three calls through one injected fluent REST client. Each method logs a
 * debug message tagged with its LogId, builds the request, and turns a failed response into an
 * InformedDesignException through a new InformedDesignExceptionMarshaller. The upload methods post
 * to products/{ProductId}/..., with accessId and accessType as query items and the request object
 * as the JSON body; JsonIgnore keeps ProductId and the access fields out of that body. The
 * complete-upload request carries the ObjectKey and UploadKey fields that the upload-urls response
 * returns.
 */
using System.Net.Http;
using Autodesk.Extensions;
using Autodesk.Http.Fluent;
using Autodesk.Http.Fluent.Implementation;
using Autodesk.InformedDesign.Client;
using Autodesk.InformedDesign.Client.ExceptionHandling;
using Autodesk.Extensions.Logging;
using Autodesk.InformedDesign.Client.Entities.Requests;
using Autodesk.InformedDesign.Client.Entities.Responses;
using Autodesk.InformedDesign.Client.Logging;
using Microsoft.Extensions.Logging;

namespace Autodesk.InformedDesign.Client;

/// <summary>
/// InformedDesign IInformedDesignClient
/// </summary>
public sealed class InformedDesignClient : IInformedDesignClient
{
	/// <summary>
	/// Private field for accessing the rest client
	/// </summary>
	private readonly IFluentRestClient _client;
	/// <summary>
	/// Logger
	/// </summary>
	private readonly ILogger<InformedDesignClient> _logger;
	

	/// <summary>
	/// Main Constructor for class. Uses Dependency Injection (in this case, the <see cref="IFluentRestClient"/>)
	/// </summary>
	/// <param name="client">Rest client used to preform the method calls in the class.</param>
	/// <param name="logger">Logger to log messages to.</param>
	/// <exception cref="ArgumentNullException"/>
	public InformedDesignClient(IFluentRestClient client, ILogger<InformedDesignClient> logger)
	{
		// Null arguments fail here, at construction, rather than on the first call.
		Check.IsNotNull(client,nameof(client));
		Check.IsNotNull(logger,nameof(logger));
		_client = client;
		_logger = logger;
	}

	public void Dispose()
	{
		// Disposing this client also disposes the injected REST client, even for any other holder
		// of it.
		_client.Dispose();
	}

	public async Task<StringResponse> GetHealthCheck(CancellationToken ct = default)
	{
		// The health check sends no body and returns the raw response text rather than a
		// deserialized type.
		return await _client
			.BuildRequest(_logger, LogId.GetHealthCheck, CallerLocation.Current(), "Getting Health Check")
			.GET.SendingNoBody
			.WithExceptionOnFailure(new InformedDesignExceptionMarshaller())
			.GetResponseAsStringAsync(ct)
			.ConfigureAwait(false);
	}

	/// <inheritdoc />
	public async Task<JsonResponse<GetUploadUrlsResponse>> GetUploadUrls(GetUploadUrlsRequest request,
		CancellationToken ct = default)
	{
		// Checked first because ProductId and the access fields are read while the URL is built.
		Check.IsNotNull(request,nameof(request));
		// For example, ProductId "p1" gives the path products/p1/upload-urls, and the body holds
		// only fileName and parts.
		return await _client
			.BuildRequest(_logger, LogId.GetUploadUrls, CallerLocation.Current(), "Getting Upload Urls")
			.POST.AddPathFragment("products").AddPathFragment(request.ProductId).AddPathFragment("upload-urls")
			.QueryItem("accessId", request.AccessId)
			.QueryItem("accessType", request.AccessType)
			.SendingJsonBody(request)
			.WithExceptionOnFailure(new InformedDesignExceptionMarshaller())
			.GetResponseAsync<GetUploadUrlsResponse>(ct)
			.ConfigureAwait(false);
	}

	/// <inheritdoc />
	public async Task<JsonResponse<PostCompleteUploadResponse>> PostCompleteUpload(PostCompleteUploadRequest request,
		CancellationToken ct = default)
	{
		Check.IsNotNull(request,nameof(request));
		// Same shape as GetUploadUrls but ending in complete-upload; the body holds objectKey,
		// uploadKey, fileName, fileSize, contentType and disposition.
		return await _client
			.BuildRequest(_logger, LogId.PostCompleteUpload, CallerLocation.Current(), "Marking Upload Complete")
			.POST.AddPathFragment("products").AddPathFragment(request.ProductId).AddPathFragment("complete-upload")
			.QueryItem("accessId", request.AccessId)
			.QueryItem("accessType", request.AccessType)
			.SendingJsonBody(request)
			.WithExceptionOnFailure(new InformedDesignExceptionMarshaller())
			.GetResponseAsync<PostCompleteUploadResponse>(ct)
			.ConfigureAwait(false);
	}

}
