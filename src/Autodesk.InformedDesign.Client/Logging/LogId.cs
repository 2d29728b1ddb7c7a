using Autodesk.Extensions;

namespace Autodesk.InformedDesign.Client.Logging;
/// <summary>
/// Logging Id's and Messages
/// </summary>
public enum LogId
{
	/// <summary>
	/// Each entry gets the shared InformedDesignId through LoggingIdAttribute; a new value needs
	/// this attribute to get a request name.
	/// </summary>
	[LoggingId(nameof(GetHealthCheck))]
	GetHealthCheck,

    [LoggingId(nameof(GetUploadUrls))]
    GetUploadUrls,

    [LoggingId(nameof(PostCompleteUpload))]
    PostCompleteUpload
}


/// <summary>
/// This is an extended attribute that has an attribute defined in order to prefix all the id's with a unique identifier.
/// </summary>
public class LoggingIdAttribute : EventIdAttribute
{
	/// <summary>
	/// The Main unique identifier.
	/// </summary>
	public static readonly int InformedDesignId = 987320415;
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="value">The value of the event.</param>
    public LoggingIdAttribute(string value) : base(InformedDesignId, value)
	{
	}

}
