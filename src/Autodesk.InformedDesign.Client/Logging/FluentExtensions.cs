using Autodesk.Extensions;
using Autodesk.Extensions.Logging;
using Autodesk.Http.Fluent;
using Microsoft.Extensions.Logging;


namespace Autodesk.InformedDesign.Client.Logging;
/// <summary>
/// Fluent Extensions
/// </summary>
public static class FluentExtensions
{
	/// <summary>
	/// This is a convenience extension method for building up a fluent rest call based on the passed in LogId, and to log the caller method's information. To be called as the start of building up the rest calls in the client code.
	/// </summary>
	/// <param name="client"></param>
	/// <param name="id">The logId for the start of the fluent rest call.</param>
	/// <returns>The <see cref="ISelectMethod"/> interface for selecting the methods to call using the fluent interface.</returns>
	/// <exception cref="ArgumentNullException"/>
	public static ISelectMethod BuildRequest(this IExtendableFluentRestClient client, LogId id)
	{
		Check.IsNotNull(client,nameof(client));
		// The request name is taken from the LogId through its LoggingIdAttribute, so that
		// attribute must be present on every LogId value.
		return client.BuildRequest(Enum<LogId>.ToString<LoggingIdAttribute>(id));
	}
	
	/// <summary>
	/// This is a convenience extension method for logging the caller and building up a fluent rest call based on the passed in LogId.
	/// </summary>
	/// <param name="client"/>
	/// <param name="logger"/>
	/// <param name="logId"/>
	/// <param name="location"></param>
	/// <param name="logMessageTemplate"/>
	/// <param name="logArgs"/>
	/// <returns>The <see cref="ISelectMethod"/> interface for selecting the methods to call using the fluent interface.</returns>
	/// <exception cref="ArgumentNullException"/>
	public static ISelectMethod BuildRequest(this IExtendableFluentRestClient client, ILogger logger, LogId logId, CallerLocation location, string logMessageTemplate, params object[] logArgs)
	{
		Check.IsNotNull(client,nameof(client));
		// The debug entry is written before the request is built, so it appears even if building
		// or sending later fails.
		logger.WithScope(location).LogDebug(logId, logMessageTemplate, logArgs);
		// This delegates to the LogId overload, which checks client again.
		return client.BuildRequest(logId);
	}
}
