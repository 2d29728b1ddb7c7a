using Autodesk.Extensions;
using Autodesk.Http;
using Autodesk.Http.DevPortal;
using Autodesk.Http.OAuth.Implementation;
using Autodesk.InformedDesign.Client;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection; // VERY IMPORTANT: so this can be found when connecting all the services

/// <summary>
/// Provides extension methods for registering InformedDesign services in an <see cref="IServiceCollection"/> using Microsoft.Extensions.DependencyInjection.<br/>
/// These extensions simplify configuration of InformedDesign API clients, factories, and related infrastructure services in ASP.NET and .NET applications.<br/>
/// Inject <see cref="IInformedDesignClient"/> and <see cref="IInformedDesignClientFactory"/> from the container for consuming the InformedDesignClient in your application
/// </summary>
public static class ServiceCollectionExtensions
{
	/// <summary>
	/// Adds shared services to insert the InformedDesign client: <see cref="IInformedDesignClient"/>.
	/// </summary>
	/// <param name="services">The service collection.</param>
	/// <returns>The <see cref="IServiceCollection"/>.</returns>
	/// <exception cref="ArgumentNullException"/>
	public static IServiceCollection AddInformedDesignClient(this IServiceCollection services)
	{
		Check.IsNotNull(services,nameof(services));
		services.AddRestClient();
		// TryAdd keeps any factory already registered, so calling this more than once, or
		// registering a custom factory first, does not replace it.
		services.TryAddSingleton<IInformedDesignClientFactory, InformedDesignClientFactory>();

		return services;
	}


	/// <summary>
	/// This sets up the necessary services in the <see cref="IServiceCollection"/> provided
	///  to allow for the consumption of the non-default constructor for the <see cref="IInformedDesignClient"/>
	/// </summary>
	/// <param name="services">The service collection.</param>
	/// <returns>The <see cref="IServiceCollection"/>.</returns>
	/// <exception cref="ArgumentNullException"/>
	public static IServiceCollection AddInformedDesignClientCustomBuilt(this IServiceCollection services)
	{
		Check.IsNotNull(services, nameof(services));
		// The client is built on first resolve from the bound InformedDesignBareOptions; a missing
		// RestClientOptions or Builder fails then, not at registration.
		services.TryAddSingleton(sp =>
			{
				InformedDesignBareOptions options = sp.GetRequiredService<IOptions<InformedDesignBareOptions>>().Value;
				Check.IsNotNull(options.RestClientOptions, nameof(options.RestClientOptions));
				Check.IsNotNull(options.Builder, nameof(options.Builder));
				return sp.GetRequiredService<IInformedDesignClientFactory>().CreateBare(options.RestClientOptions, options.Builder);
			});
		// Registering the factory after the client delegate is fine, because the factory is only
		// looked up when the client is first resolved.
		return services.AddInformedDesignClient();
	}

	#region Two Legged Methods

	/// <summary>
	/// This sets up all the necessary services in the <see cref="IServiceCollection"/> provided for 2-Legged authentication.
	/// </summary>
	/// <param name="services">The service collection.</param>
	/// <returns>The <see cref="IServiceCollection"/>.</returns>
	/// <exception cref="ArgumentNullException"/>
	public static IServiceCollection AddInformedDesignClientTwoLegged(this IServiceCollection services)
	{
		Check.IsNotNull(services,nameof(services));
		return services.AddInformedDesignClientDefault(sp =>
			{
				InformedDesignTwoLeggedOptions options = sp.GetRequiredService<IOptions<InformedDesignTwoLeggedOptions>>().Value;
				Check.IsNotNull(options.RestClientOptions,nameof(options.RestClientOptions));
				// Two-legged setup requires OAuth2Options; these checks run whenever the delegate
				// is invoked, not when this method is called.
				Check.IsNotNull(options.OAuth2Options,nameof(options.OAuth2Options));

				return GetDefaultOptions(
					options.RestClientOptions, 
					options.OAuth2Options, 
					options.Retries, 
					options.CircuitBreaker,
					retryAfter: options.RetryAfter);
			});
	}
	#endregion

	#region Three Legged Methods

	/// <summary>
	/// This sets up all the necessary services in the <see cref="IServiceCollection"/> provided for 3-Legged authentication.
	/// </summary>
	/// <param name="services">The service collection.</param>
	/// <returns>The <see cref="IServiceCollection"/>.</returns>
	/// <exception cref="ArgumentNullException"/>
	public static IServiceCollection AddInformedDesignClientThreeLegged(this IServiceCollection services)
	{
		Check.IsNotNull(services,nameof(services));
		return services.AddInformedDesignClientDefault(sp =>
			{
				InformedDesignThreeLeggedOptions options = sp.GetRequiredService<IOptions<InformedDesignThreeLeggedOptions>>().Value;
				Check.IsNotNull(options.RestClientOptions,nameof(options.RestClientOptions));
				Check.IsNotNull(options.DesktopTokenProvider,nameof(options.DesktopTokenProvider));
				Check.IsNotNull(options.DesktopTokenInvalidate,nameof(options.DesktopTokenInvalidate));
				// This sets the desktop signer on the bound RestClientOptions instance itself,
				// replacing any custom signer already set there.
				options.RestClientOptions.Authorization.CustomSigner = new DesktopRequestSigner(options.DesktopTokenProvider,options.DesktopTokenInvalidate) ;

				// There are no OAuth2 pipeline options here, because authorization goes through
				// the custom signer set above.
				return GetDefaultOptions(
					options.RestClientOptions, 
					null, 
					options.Retries, 
					options.CircuitBreaker,
					retryAfter: options.RetryAfter);
			});
	}
	#endregion
	
	/// <summary>
	/// This creates a the shared OAuth2Client Defaults.
	/// The interface of options access is changed at the time of calling the service.
	/// </summary>
	/// <param name="services">The service collection.</param>
	/// <param name="optionsGetter">A a accessor for client options of the default options</param>
	/// <returns>The service collection.</returns>
	private static IServiceCollection AddInformedDesignClientDefault(this IServiceCollection services, Func<IServiceProvider,ClientDefaultsOptions> optionsGetter)
	{
		Check.IsNotNull(services,nameof(services));
		// Shared client services are registered before the OAuth2 defaults are attached.
		return services
			.AddInformedDesignClient()
			.AddOAuth2ClientWithDefaults<IInformedDesignClient, IInformedDesignClientFactory>(optionsGetter);
	}

	/// <summary>
	/// This creates a new default clients options.
	/// </summary>
	/// <param name="restClientOptions">The rest configuration options</param>
	/// <param name="oauthOptions">The OAuth2 authentication configuration</param>
	/// <param name="retries">Total number of retries</param>
	/// <param name="breakerConfig">The Circuit Breaker configuration.</param>
	/// <returns>A new <see cref="ClientDefaultsOptions"/> instance.</returns>
	private static ClientDefaultsOptions GetDefaultOptions(
		RestClientOptions restClientOptions, 
		PipelineOptions? oauthOptions, 
		int retries, 
		Autodesk.Http.CircuitBreaker.CircuitBreakerConfig? breakerConfig,
		bool retryAfter)
	{
		// Retries of zero or less pass false for addCircuitBreakerOptions and leave the default
		// retry count untouched, so the breaker is tied to retries being enabled.
		var options = ClientDefaultsOptions.GetDefaultOptions(nameof(IInformedDesignClient), breakerConfig, addCircuitBreakerOptions: retries > 0 , addRetryAfterSupport: retryAfter);
		if (retries > 0)
		{
			options.Retry.Retries = retries;
		}
		options.RestClientOptions = restClientOptions;
		// This is null for three-legged clients.
		options.OAuth2Options = oauthOptions;
		return options;
	}
}
