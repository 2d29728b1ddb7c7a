using System;
using Autodesk.Extensions;
using Microsoft.Extensions.Logging;

namespace Autodesk.InformedDesign.Client.Logging;

/// <summary>
/// Extends the <see cref="ILogger"/> interface to use the <see cref="LogId"/>  for logging purposes.
/// </summary>
public static class LoggerExtensions
{
	/// <summary>
	/// This is a convenience function to do a LogDebug call, but uses the <see cref="LogId"/> for the event id value
	/// </summary>
	/// <param name="logger">Logger</param>
	/// <param name="id">Value passed in for the EventId</param>
	/// <param name="message">The message template for the log message</param>
	/// <param name="args">Arguments for creating the message</param>
	/// <exception cref="ArgumentNullException"/>
	public static void LogDebug(this ILogger logger, LogId id, string message, params object[] args)
	{
		Check.IsNotNull(logger,nameof(logger));
		// The id and name come from the LogId's event-id attribute, so every entry from this
		// client carries the shared InformedDesignId-based EventId.
		logger.LogDebug(new EventId(EventIdEnum<LogId>.GetId(id), EventIdEnum<LogId>.GetName(id)), message, args);
	}
}
