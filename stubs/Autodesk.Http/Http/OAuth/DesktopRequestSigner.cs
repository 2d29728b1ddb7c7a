// Replacement for Autodesk.Http.OAuth.Implementation.DesktopRequestSigner: signs requests with the desktop (3-legged) token.
namespace Autodesk.Http.OAuth.Implementation;

public class DesktopRequestSigner : IRequestSigner
{
	private readonly Func<CancellationToken, Task<string>> _tokenProvider;
	private readonly Action _invalidate;

	public DesktopRequestSigner(Func<CancellationToken, Task<string>> tokenProvider, Action invalidate)
	{
		_tokenProvider = tokenProvider ?? throw new ArgumentNullException(nameof(tokenProvider));
		_invalidate = invalidate ?? throw new ArgumentNullException(nameof(invalidate));
	}

	public async Task SignAsync(HttpRequestMessage request, CancellationToken ct)
	{
		string token = await _tokenProvider(ct).ConfigureAwait(false);
		request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
	}

	/// <summary>The service refused the token: the provider must give a fresh one next time.</summary>
	public void OnUnauthorized() => _invalidate();
}
