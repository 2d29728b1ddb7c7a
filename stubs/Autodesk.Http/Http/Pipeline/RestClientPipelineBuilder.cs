// Replacement for Autodesk.Http.Pipeline: the builder of the HTTP handler a fluent client sends through.
namespace Autodesk.Http.Pipeline;

public interface IRestClientPipelineBuilder
{
	HttpMessageHandler Build();
}

/// <summary>The default pipeline: sends plainly (no retry, circuit breaker or Retry-After handling).</summary>
public class RestClientPipelineBuilder : IRestClientPipelineBuilder
{
	public HttpMessageHandler Build() => new HttpClientHandler();
}
