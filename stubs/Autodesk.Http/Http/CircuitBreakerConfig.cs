// Replacement for Autodesk.Http.CircuitBreaker.CircuitBreakerConfig: the circuit breaker settings, carried as given (no breaker runs here).
namespace Autodesk.Http.CircuitBreaker;

public class CircuitBreakerConfig
{
	public TimeSpan DurationOfBreak { get; set; }
	public double FailureThreshold { get; set; }
	public int MinimumThroughput { get; set; }
	public string Name { get; set; }
	public TimeSpan SamplingWindow { get; set; }
}
