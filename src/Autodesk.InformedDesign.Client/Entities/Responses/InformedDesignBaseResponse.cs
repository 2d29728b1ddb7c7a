using Newtonsoft.Json;

namespace Autodesk.InformedDesign.Client.Entities.Responses;

/// <summary>
/// Type to empty the responses.
/// </summary>
public class BaseResponse;

/// <summary>
/// Shared response fields
/// </summary>
public class AccessBaseResponse : BaseResponse
{
    /// <summary>
    /// The Access type.
    /// </summary>
    [JsonProperty("accessType")]
    public string AccessType { get; set; }

    /// <summary>
    /// The AccessId.
    /// </summary>
    [JsonProperty("accessId")]
    public string AccessId { get; set; }
}

/// <summary>
/// Response for the <see cref="IInformedDesignClient.GetUploadUrls(Autodesk.InformedDesign.Client.Entities.Requests.GetUploadUrlsRequest,System.Threading.CancellationToken)"/> method.
/// </summary>
public class GetUploadUrlsResponse : AccessBaseResponse
{
    /// <summary>
    /// Product ID collaboration asset will be associated with.
    /// </summary>
    [JsonProperty("productId")]
    public string ProductId { get; set; }

    /// <summary>
    /// Signed upload urls for the file to be uploaded to the server.
    /// </summary>
    [JsonProperty("urls")]
    public string[] Urls { get; set; }

    /// <summary>
    /// Upload key to validate the signed url was used.
    /// </summary>
    [JsonProperty("uploadKey")]
    public string UploadKey { get; set; }

    /// <summary>
    /// Upload Expiration
    /// </summary>
    [JsonProperty("uploadExpiration")]
    public string UploadExpiration { get; set; }

    /// <summary>
    /// URL Expiration.
    /// </summary>
    [JsonProperty("urlExpiration")]
    public string UrlExpiration { get; set; }

    /// <summary>
    /// This is the unique key that will refer to the file on the server while uploading.
    /// </summary>
    [JsonProperty("objectKey")]
    public string ObjectKey { get; set; }
}

/// <summary>
/// Response for the <see cref="IInformedDesignClient.PostCompleteUpload(Autodesk.InformedDesign.Client.Entities.Requests.PostCompleteUploadRequest,System.Threading.CancellationToken)"/> method.
/// </summary>
public class PostCompleteUploadResponse : AccessBaseResponse
{
    /// <summary>
    /// Product ID collaboration asset will be associated with.
    /// </summary>
    [JsonProperty("productId")]
    public string ProductId { get; set; }

    /// <summary>
    /// The object key by which the file is referenced on the server.
    /// </summary>
    [JsonProperty("objectKey")]
    public string ObjectKey { get; set; }

    /// <summary>
    /// Content type of the uploaded file.
    /// </summary>
    [JsonProperty("contentType")]
    public string ContentType { get; set; }

    /// <summary>
    /// File name of the uploaded file.
    /// </summary>
    [JsonProperty("fileName")]
    public string FileName { get; set; }

    /// <summary>
    /// Size of the uploaded file in bytes.
    /// </summary>
    [JsonProperty("fileSize")]
    public int FileSize { get; set; }
}
