// Replacement for Autodesk.Http.Fluent: the fluent REST client over HttpClient (build a request with path, query and JSON body; send; read the answer).
using System.Text;
using Autodesk.Http.Fluent.Implementation;
using Autodesk.Http.Pipeline;
using Newtonsoft.Json;

namespace Autodesk.Http.Fluent;

public interface IExtendableFluentRestClient
{
	ISelectMethod BuildRequest(string operationName);
}

public interface IFluentRestClient : IExtendableFluentRestClient, IDisposable
{
}

public interface IFluentRestClientFactory
{
	IFluentRestClient Create(IRestClientPipelineBuilder builder, RestClientOptions options);
}

public interface ISelectMethod
{
	FluentRequest GET { get; }
	FluentRequest POST { get; }
}

public class FluentRestClientFactory : IFluentRestClientFactory
{
	public IFluentRestClient Create(IRestClientPipelineBuilder builder, RestClientOptions options)
	{
		ArgumentNullException.ThrowIfNull(options);
		ArgumentNullException.ThrowIfNull(options.BaseAddress, nameof(options.BaseAddress));
		return new FluentRestClient(new HttpClient(builder?.Build() ?? new HttpClientHandler()), options);
	}
}

public sealed class FluentRestClient : IFluentRestClient
{
	private readonly HttpClient _http;
	private readonly RestClientOptions _options;

	public FluentRestClient(HttpClient http, RestClientOptions options)
	{
		_http = http;
		_options = options;
	}

	public ISelectMethod BuildRequest(string operationName) => new FluentRequest(this, operationName);

	public void Dispose() => _http.Dispose();

	internal async Task<HttpResponseMessage> SendAsync(FluentRequest request, CancellationToken ct)
	{
		// Fragments are joined to the base address with "/" (a base without a trailing "/" keeps its last segment).
		string baseAddress = _options.BaseAddress.AbsoluteUri;
		var uri = new Uri(new Uri(baseAddress.EndsWith('/') ? baseAddress : baseAddress + "/"), request.RelativeUri);
		using var message = new HttpRequestMessage(request.Method, uri) { Content = request.Content };
		IRequestSigner? signer = _options.Authorization.CustomSigner;
		if (signer != null)
			await signer.SignAsync(message, ct).ConfigureAwait(false);

		HttpResponseMessage response = await _http.SendAsync(message, ct).ConfigureAwait(false);
		if (response.IsSuccessStatusCode)
			return response;
		if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
			signer?.OnUnauthorized();
		if (request.Marshaller != null)
			throw await request.Marshaller.GetException(response).ConfigureAwait(false);
		throw new FluentRestException(response, $"{request.OperationName} failed: {(int)response.StatusCode} {response.ReasonPhrase}");
	}
}

/// <summary>One request being built: method, path fragments, query items, body, failure marshaller.</summary>
public sealed class FluentRequest : ISelectMethod
{
	private readonly FluentRestClient _client;
	private readonly List<string> _fragments = new List<string>();
	private readonly List<string> _query = new List<string>();

	internal FluentRequest(FluentRestClient client, string operationName)
	{
		_client = client;
		OperationName = operationName;
	}

	internal string OperationName { get; }
	internal HttpMethod Method { get; private set; } = HttpMethod.Get;
	internal HttpContent? Content { get; private set; }
	internal IExceptionMarshaller? Marshaller { get; private set; }
	internal string RelativeUri => string.Join("/", _fragments) + (_query.Count == 0 ? "" : "?" + string.Join("&", _query));

	public FluentRequest GET => WithMethod(HttpMethod.Get);
	public FluentRequest POST => WithMethod(HttpMethod.Post);

	public FluentRequest SendingNoBody
	{
		get
		{
			Content = null;
			return this;
		}
	}

	public FluentRequest AddPathFragment(string fragment)
	{
		_fragments.Add(Uri.EscapeDataString(fragment ?? ""));
		return this;
	}

	/// <summary>Adds <c>name=value</c>, URL-encoded; a null value adds nothing.</summary>
	public FluentRequest QueryItem(string name, string value)
	{
		if (value != null)
			_query.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value));
		return this;
	}

	/// <summary>The body as JSON written by Newtonsoft (so [JsonProperty]/[JsonIgnore] apply).</summary>
	public FluentRequest SendingJsonBody<T>(T body)
	{
		Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
		return this;
	}

	/// <summary>A failure status is turned into the exception the marshaller makes, and thrown.</summary>
	public FluentRequest WithExceptionOnFailure(IExceptionMarshaller marshaller)
	{
		Marshaller = marshaller;
		return this;
	}

	public async Task<StringResponse> GetResponseAsStringAsync(CancellationToken ct = default)
	{
		using HttpResponseMessage response = await _client.SendAsync(this, ct).ConfigureAwait(false);
		return new StringResponse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
	}

	/// <summary>The answer's JSON body read by Newtonsoft.</summary>
	public async Task<JsonResponse<T>> GetResponseAsync<T>(CancellationToken ct = default)
	{
		using HttpResponseMessage response = await _client.SendAsync(this, ct).ConfigureAwait(false);
		string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
		return new JsonResponse<T>(JsonConvert.DeserializeObject<T>(body));
	}

	private FluentRequest WithMethod(HttpMethod method)
	{
		Method = method;
		return this;
	}
}

public class StringResponse
{
	public StringResponse(string content)
	{
		Content = content;
	}

	public string Content { get; }
}

public class JsonResponse<T>
{
	public JsonResponse(T data)
	{
		Data = data;
	}

	public T Data { get; }
}
