using Autodesk.Http;
using Autodesk.Http.CircuitBreaker;

namespace Autodesk.InformedDesign.Client;

/// <summary>
/// Base InformedDesign options for shared configuration.
/// </summary>
public abstract class InformedDesignSharedOptions
{
	/// <summary>
	/// The circuit breaker name for InformedDesign client default pipeline.
	/// </summary>
	public static readonly string InformedDesignCircuitBreakerName = "DefaultInformedDesignCircuitBreaker";

	/// <summary>
	/// Total number of retries considered by IInformedDesignClient.
	/// </summary>
	public int Retries { get; set; } = 3;
	/// <summary>
	/// False to opt out of honoring server-provided Retry-After headers in the retry policy. Default is true.
	/// </summary>
	public bool RetryAfter { get; set; } = true;
	/// <summary>
	/// Constructor
	/// </summary>
	protected InformedDesignSharedOptions()
	{
		// Default breaker settings, which callers may replace or set to null after construction.
		// With these values it breaks for 15 seconds, sampling over 13 seconds with a minimum
		// throughput of 16 calls.
		CircuitBreaker = new CircuitBreakerConfig
		{
			DurationOfBreak = TimeSpan.FromSeconds(15),
			FailureThreshold = 0.6,
			MinimumThroughput = 16,
			Name = InformedDesignCircuitBreakerName,
			SamplingWindow = TimeSpan.FromSeconds(13)
		};
	}

	/// <summary>
	/// The configuration for the rest client.
	/// </summary>
	public RestClientOptions? RestClientOptions { get; set; }

	/// <summary>
	/// The configuration for the Circuit Breakers.
	/// </summary>
	public CircuitBreakerConfig? CircuitBreaker { get; set; }
}
