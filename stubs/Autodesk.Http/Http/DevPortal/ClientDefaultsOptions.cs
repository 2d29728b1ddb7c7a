// Replacement for Autodesk.Http.DevPortal.ClientDefaultsOptions: a client's default pipeline settings (no retry or circuit breaker runs here).
using Autodesk.Http.CircuitBreaker;

namespace Autodesk.Http.DevPortal;

public class ClientDefaultsOptions
{
	public RetryOptions Retry { get; } = new RetryOptions();
	public RestClientOptions RestClientOptions { get; set; }
	public PipelineOptions? OAuth2Options { get; set; }

	public static ClientDefaultsOptions GetDefaultOptions(string name, CircuitBreakerConfig? circuitBreaker, bool addCircuitBreakerOptions, bool addRetryAfterSupport)
		=> new ClientDefaultsOptions();
}

public class RetryOptions
{
	public int Retries { get; set; }
}
