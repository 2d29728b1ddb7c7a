// Replacement for Autodesk.Http's client options: RestClientOptions (base address, authorization), the request signer hook, PipelineOptions.
namespace Autodesk.Http;

public class RestClientOptions
{
	/// <summary>The service address that request path fragments are joined to.</summary>
	public Uri BaseAddress { get; set; }

	public AuthorizationOptions Authorization { get; } = new AuthorizationOptions();
}

public class AuthorizationOptions
{
	/// <summary>Signs every request before it is sent; told when the service answers 401.</summary>
	public IRequestSigner? CustomSigner { get; set; }
}

public interface IRequestSigner
{
	Task SignAsync(HttpRequestMessage request, CancellationToken ct);

	void OnUnauthorized();
}

/// <summary>OAuth2 (2-legged) settings, carried as given: nothing here signs in with them.</summary>
public class PipelineOptions
{
}
