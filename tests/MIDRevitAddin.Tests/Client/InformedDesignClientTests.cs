using Autodesk.Http;
using Autodesk.InformedDesign.Client;
using Autodesk.InformedDesign.Client.Entities.Requests;
using Autodesk.InformedDesign.Client.ExceptionHandling;
using InformedDesignApi;
using Microsoft.Extensions.DependencyInjection;

namespace MIDRevitAddin.Tests.Client;

// The 002 client, built through its DI extension, against the Informed Design stand-in server on a free port.
public sealed class InformedDesignClientTests : IDisposable
{
	/// <summary>
	/// Port 0 lets the OS choose a free port. BaseAddress is read back from the running server.
	/// </summary>
	private readonly InformedDesignApiServer _server = InformedDesignApiServer.Start("http://127.0.0.1:0");
	private readonly ServiceProvider _services;
	private readonly IInformedDesignClient _client;

	public InformedDesignClientTests()
	{
		// Options are configured before AddInformedDesignClientThreeLegged builds the client. The
		// token provider always answers the same fixed token, and invalidation does nothing.
		_services = new ServiceCollection()
			.AddLogging()
			.Configure<InformedDesignThreeLeggedOptions>(o =>
			{
				o.RestClientOptions = new RestClientOptions { BaseAddress = _server.BaseAddress };
				o.DesktopTokenProvider = _ => Task.FromResult("token");
				o.DesktopTokenInvalidate = () => { };
			})
			.AddInformedDesignClientThreeLegged()
			.BuildServiceProvider();
		_client = _services.GetRequiredService<IInformedDesignClient>();
	}

	/// <summary>
	/// The provider, and the client it owns, is disposed before the server it talks to.
	/// </summary>
	public void Dispose()
	{
		_services.Dispose();
		_server.Dispose();
	}

	[Fact]
	public async Task UploadRoundTrip_ReturnsObjectKeyAndFileSize()
	{
		Assert.Equal("OK", (await _client.GetHealthCheck()).Content);
		// There are 1000 bytes, each value wrapping at 256 through the byte cast. Parts = 2 splits
		// them into [0..500) and [500..1000).
		byte[] file = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
		var urls = (await _client.GetUploadUrls(new GetUploadUrlsRequest
			{ ProductId = "p1", AccessType = "ACC", AccessId = "hub", FileName = "door.rfa", Parts = 2 })).Data;

		// Parts go straight to the returned URLs over a plain HttpClient, not through the client
		// under test.
		using (var http = new HttpClient())
		{
			for (int i = 0; i < 2; i++)
				(await http.PutAsync(urls.Urls[i], new ByteArrayContent(file[(i * 500)..((i + 1) * 500)]))).EnsureSuccessStatusCode();
		}

		var done = (await _client.PostCompleteUpload(new PostCompleteUploadRequest
		{
			ProductId = "p1", AccessType = "ACC", AccessId = "hub", ObjectKey = urls.ObjectKey, UploadKey = urls.UploadKey,
			FileName = "door.rfa", FileSize = file.Length, ContentType = "application/octet-stream",
		})).Data;
		Assert.Equal(urls.ObjectKey, done.ObjectKey);
		// The server echoes the size declared in the request: the 1000 bytes sent.
		Assert.Equal(1000, done.FileSize);
		Assert.Equal("p1", done.ProductId);
	}

	[Fact]
	public async Task RefusedRequest_ThrowsInformedDesignExceptionWithServerError()
	{
		// AccessId is left out, so the server refuses. The exception's message is the server's
		// error prefixed with "InformedDesign Error: ".
		var ex = await Assert.ThrowsAsync<InformedDesignException>(() => _client.GetUploadUrls(
			new GetUploadUrlsRequest { ProductId = "p1", AccessType = "ACC", FileName = "door.rfa", Parts = 1 }));
		Assert.Equal("accessId and accessType are required", ex.InformedDesignError.Error);
		Assert.Equal("InformedDesign Error: accessId and accessType are required", ex.Message);
	}

	[Fact]
	public async Task EmptyErrorBody_GivesMarshallersMessage()
	{
		// No product id: the path matches no endpoint and the server answers 404 with no body.
		var ex = await Assert.ThrowsAsync<InformedDesignException>(() => _client.GetUploadUrls(
			new GetUploadUrlsRequest { ProductId = "", AccessType = "ACC", AccessId = "hub", FileName = "door.rfa", Parts = 1 }));
		// With no error body there is no InformedDesignError, only the marshaller's message.
		Assert.Equal("No response body", ex.Message);
		Assert.Null(ex.InformedDesignError);
	}
}
