using Autodesk.Http;
using Autodesk.Http.DevPortal;
using Autodesk.Http.Pipeline;

namespace Autodesk.InformedDesign.Client;

/// <summary>
/// Creates <see cref="IInformedDesignClient"/> instances: on the default (OAuth2, retry, circuit breaker) pipeline, or bare on a given pipeline.
/// </summary>
public interface IInformedDesignClientFactory : IOAuth2ClientFactory<IInformedDesignClient>
{
	/// <summary>
	/// Creates a client that sends through the pipeline <paramref name="builder"/> makes, to the service <paramref name="options"/> names.
	/// </summary>
	/// <param name="options">The configuration for the rest client.</param>
	/// <param name="builder">The pipeline builder.</param>
	IInformedDesignClient CreateBare(RestClientOptions options, IRestClientPipelineBuilder builder);
}
