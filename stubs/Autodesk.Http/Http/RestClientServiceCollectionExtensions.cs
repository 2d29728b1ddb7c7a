// Replacement for Autodesk.Http's AddRestClient: registers the fluent REST client factory.
using Autodesk.Http.Fluent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Autodesk.Http;

public static class RestClientServiceCollectionExtensions
{
	public static IServiceCollection AddRestClient(this IServiceCollection services)
	{
		services.TryAddSingleton<IFluentRestClientFactory, FluentRestClientFactory>();
		return services;
	}
}
