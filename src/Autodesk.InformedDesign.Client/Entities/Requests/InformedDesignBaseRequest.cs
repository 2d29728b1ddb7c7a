using Newtonsoft.Json;

namespace Autodesk.InformedDesign.Client.Entities.Requests;

/// <summary>
/// Type to empty the requests.
/// </summary>
public class BaseRequest;

/// <summary>
/// Base class to share access for Informed Design
/// </summary>
public class AccessBaseRequest : BaseRequest
{
    /// <summary>
    /// The Access Type.
    /// </summary>
    [JsonIgnore]
    public string AccessType { get; set; }

    /// <summary>
    /// The Access Id.
    /// </summary>
    [JsonIgnore]
    public string AccessId { get; set; }
}

/// <summary>
/// Request parameters for the <see cref="IInformedDesignClient.GetUploadUrls(Autodesk.InformedDesign.Client.Entities.Requests.GetUploadUrlsRequest,System.Threading.CancellationToken)"/> method.
/// </summary>
public class GetUploadUrlsRequest : AccessBaseRequest
{
    /// <summary>
    /// Product ID collaboration asset will be associated with.
    /// </summary>
    [JsonIgnore]
    public string ProductId { get; set; }

    /// <summary>
    /// The filename for the file to be uploaded.
    /// </summary>
    [JsonProperty("fileName")]
    public string FileName { get; set; }

    /// <summary>
    /// Number of parts to break the file into.
    /// </summary>
    [JsonProperty("parts")]
    public int Parts { get; set; }
}

/// <summary>
/// Request parameters for the <see cref="IInformedDesignClient.PostCompleteUpload(Autodesk.InformedDesign.Client.Entities.Requests.PostCompleteUploadRequest,System.Threading.CancellationToken)"/> method.
/// </summary>
public class PostCompleteUploadRequest : AccessBaseRequest
{
    /// <summary>
    /// Product ID collaboration asset will be associated with.
    /// </summary>
    [JsonIgnore]
    public string ProductId { get; set; }

    /// <summary>
    /// Object key returned from the retrieval of the upload urls.
    /// </summary>
    [JsonProperty("objectKey")]
    public string ObjectKey { get; set; }

    /// <summary>
    /// Upload Key for the part.
    /// </summary>
    [JsonProperty("uploadKey")]
    public string UploadKey { get; set; }

    /// <summary>
    /// File name of the uploaded file.
    /// </summary>
    [JsonProperty("fileName")]
    public string FileName { get; set; }

    /// <summary>
    /// File size of the uploaded file in bytes.
    /// </summary>
    [JsonProperty("fileSize")]
    public int FileSize { get; set; }

    /// <summary>
    /// Content Type of the file.
    /// </summary>
    [JsonProperty("contentType")]
    public string ContentType { get; set; }

    /// <summary>
    /// Disposition of the file.
    /// </summary>
    [JsonProperty("disposition")]
    public string Disposition { get; set; }
}
