using Autodesk.Http.Fluent;
using Autodesk.InformedDesign.Client.Entities.Requests;
using Autodesk.InformedDesign.Client.Entities.Responses;
using Autodesk.InformedDesign.Client.ExceptionHandling;
using Autodesk.Extensions;
using Microsoft.Extensions.Logging;


namespace Autodesk.InformedDesign.Client;

/// <summary>
/// The InformedDesign Client IF
/// </summary>
public interface IInformedDesignClient : IDisposable
{
    ///<summary>Operation to call the health check.</summary>
	/// <param name="ct">Cancellation token.</param>
	Task<StringResponse> GetHealthCheck(CancellationToken ct = default);

	/// <summary>
	/// Retrieve the informed design upload urls
	/// </summary>
	/// <param name="request">Three legged and two legged parameter request. See parameters in the properties with JsonProperty Attributes.</param>
	/// <param name="ct">Cancellation token for the operation.</param>
	/// <returns>A Json response mapped to the Collaboration AssetUpload Collection Response type.</returns>
	Task<JsonResponse<GetUploadUrlsResponse>> GetUploadUrls(GetUploadUrlsRequest request, CancellationToken ct = default);

    /// <summary>
    /// Marks the Upload Complete
    /// </summary>
    /// <param name="request">Three legged and two legged parameter request. See parameters in the properties with JsonProperty Attributes.</param>
    /// <param name="ct">Cancellation token for the operation.</param>
    /// <returns>A Json response mapped to the Collaboration Assets Response type.</returns>
    Task<JsonResponse<PostCompleteUploadResponse>> PostCompleteUpload(PostCompleteUploadRequest request, CancellationToken ct = default);
}
