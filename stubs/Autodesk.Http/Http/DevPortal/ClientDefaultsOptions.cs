// Replacement for Autodesk.Http.DevPortal.ClientDefaultsOptions: a client's default pipeline settings, carried as given.
using Autodesk.Http.CircuitBreaker;

namespace Autodesk.Http.DevPortal;

public class ClientDefaultsOptions
{
	private ClientDefaultsOptions(string name, CircuitBreakerConfig? circuitBreaker, bool retryAfterSupport)
	{
		Name = name;
		CircuitBreaker = circuitBreaker;
		RetryAfterSupport = retryAfterSupport;
	}

	public string Name { get; }
	public CircuitBreakerConfig? CircuitBreaker { get; }
	public bool RetryAfterSupport { get; }
	public RetryOptions Retry { get; } = new RetryOptions();
	public RestClientOptions RestClientOptions { get; set; }
	public PipelineOptions? OAuth2Options { get; set; }

	public static ClientDefaultsOptions GetDefaultOptions(string name, CircuitBreakerConfig? circuitBreaker, bool addCircuitBreakerOptions, bool addRetryAfterSupport)
		=> new ClientDefaultsOptions(name, addCircuitBreakerOptions ? circuitBreaker : null, addRetryAfterSupport);
}

public class RetryOptions
{
	public int Retries { get; set; }
}
