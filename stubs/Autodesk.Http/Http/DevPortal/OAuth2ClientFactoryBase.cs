// Replacement for Autodesk.Http.DevPortal's client factory base and AddOAuth2ClientWithDefaults: builds a client on the default pipeline.
using Autodesk.Http.Pipeline;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Autodesk.Http.DevPortal;

public interface IOAuth2ClientFactory<TClient>
{
	/// <summary>Creates a client on the default pipeline built from <paramref name="defaults"/>.</summary>
	TClient Create(ClientDefaultsOptions defaults);
}

public abstract class OAuth2ClientFactoryBase<TClient> : IOAuth2ClientFactory<TClient>
{
	// The flag's meaning is not known from the callers (they pass false); nothing here depends on it.
	protected OAuth2ClientFactoryBase(IServiceProvider services, bool flag)
	{
	}

	public abstract TClient CreateBare(RestClientOptions options, IRestClientPipelineBuilder builder);

	public TClient Create(ClientDefaultsOptions defaults)
		=> CreateBare(defaults.RestClientOptions, new RestClientPipelineBuilder());
}

public static class OAuth2ServiceCollectionExtensions
{
	/// <summary>Registers <typeparamref name="TClient"/> as a singleton made by <typeparamref name="TFactory"/> from the defaults the getter gives.</summary>
	public static IServiceCollection AddOAuth2ClientWithDefaults<TClient, TFactory>(this IServiceCollection services, Func<IServiceProvider, ClientDefaultsOptions> optionsGetter)
		where TClient : class
		where TFactory : IOAuth2ClientFactory<TClient>
	{
		services.TryAddSingleton<TClient>(sp => sp.GetRequiredService<TFactory>().Create(optionsGetter(sp)));
		return services;
	}
}
