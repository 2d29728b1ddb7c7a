// Replacement for Autodesk.Extensions.Logging: ILogger.WithScope(CallerLocation), a logger that writes each entry inside a scope naming the caller.
using Microsoft.Extensions.Logging;

namespace Autodesk.Extensions.Logging;

public static class LoggerScopeExtensions
{
	public static ILogger WithScope(this ILogger logger, CallerLocation location)
	{
		Check.IsNotNull(logger, nameof(logger));
		return new ScopedLogger(logger, location);
	}

	private sealed class ScopedLogger(ILogger inner, CallerLocation location) : ILogger
	{
		public IDisposable? BeginScope<TState>(TState state) where TState : notnull => inner.BeginScope(state);

		public bool IsEnabled(LogLevel logLevel) => inner.IsEnabled(logLevel);

		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
		{
			using (inner.BeginScope(location.ToString()))
				inner.Log(logLevel, eventId, state, exception, formatter);
		}
	}
}
