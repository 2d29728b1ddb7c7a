// Replacement for Autodesk.Http.Pipeline: the builder of the HTTP handler a fluent client sends through.
using Autodesk.Http.DevPortal;

namespace Autodesk.Http.Pipeline;

public interface IRestClientPipelineBuilder
{
	HttpMessageHandler Build();
}

/// <summary>The default pipeline: carries the client defaults (retry, circuit breaker, Retry-After) as given and sends plainly.</summary>
public class RestClientPipelineBuilder : IRestClientPipelineBuilder
{
	public RestClientPipelineBuilder(ClientDefaultsOptions defaults)
	{
		Defaults = defaults;
	}

	public ClientDefaultsOptions Defaults { get; }

	public HttpMessageHandler Build() => new HttpClientHandler();
}
