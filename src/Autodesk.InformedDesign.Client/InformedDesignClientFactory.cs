using Autodesk.Http;
using Autodesk.Http.DevPortal;
using Autodesk.Http.Fluent;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using Autodesk.Http.Pipeline;
using Autodesk.Extensions;

namespace Autodesk.InformedDesign.Client;

/// <summary>
/// InformedDesign Client Factory
/// </summary>
public class InformedDesignClientFactory : OAuth2ClientFactoryBase<IInformedDesignClient>, IInformedDesignClientFactory
{
	private readonly IFluentRestClientFactory _fluentRestClientFactory;
	private readonly ILoggerFactory _loggerFactory;

	/// <summary>
	/// InformedDesign Client Factory Constructor.
	/// </summary>
	/// <param name="services">Passed in injected Service Provider</param>
	/// <param name="fluentRestClientFactory">Passed in injected Fluent Rest Client Factory</param>
	/// <param name="loggerFactory">Logger factory (cannot pass in a specific logger because of DI container handling.)</param>
	public InformedDesignClientFactory(IServiceProvider services, IFluentRestClientFactory fluentRestClientFactory, ILoggerFactory loggerFactory) : base(services,false)
	{
		// Both dependencies are checked here so CreateBare never runs with a null factory.
		Check.IsNotNull(fluentRestClientFactory,nameof(fluentRestClientFactory));
		Check.IsNotNull(loggerFactory,nameof(loggerFactory));
		_fluentRestClientFactory = fluentRestClientFactory;
		_loggerFactory = loggerFactory;
	}

	/// <inheritdoc />
	public override IInformedDesignClient CreateBare(RestClientOptions options, IRestClientPipelineBuilder builder)
	{
		// Each call builds a new rest client from the given builder and options, plus a new
		// logger; the returned client owns that rest client and disposes it.
		return new InformedDesignClient(_fluentRestClientFactory.Create(builder, options), _loggerFactory.CreateLogger<InformedDesignClient>());
	}
}
