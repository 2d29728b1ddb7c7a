// Stand-in for the Informed Design cloud service: startup. Serves the endpoints the code calls from its own state,
// seeded from an optional JSON data file.
//   dotnet run --project stubs/InformedDesignApi -- --urls http://127.0.0.1:5080 [data.json]
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace InformedDesignApi;

public static class Program
{
	public static void Main(string[] args)
	{
		int urlsAt = Array.IndexOf(args, "--urls");
		string url = urlsAt >= 0 && urlsAt + 1 < args.Length ? args[urlsAt + 1] : "http://127.0.0.1:5080";
		string? dataFile = args.Where((a, i) => !a.StartsWith("--") && i != urlsAt + 1).FirstOrDefault();
		InformedDesignApiServer.Create(url, dataFile).Run();
	}
}

/// <summary>The server's state: the JSON data file it was started with (an empty object when none was given).</summary>
public sealed class ApiState
{
	public ApiState(string? dataFile)
	{
		Data = dataFile is null ? new JsonObject() : JsonNode.Parse(File.ReadAllText(dataFile))!.AsObject();
	}

	public JsonObject Data { get; }
}

/// <summary>The server running in this process (tests), bound to <see cref="BaseAddress"/>; disposing stops it.</summary>
public sealed class InformedDesignApiServer : IDisposable
{
	private readonly WebApplication _app;

	private InformedDesignApiServer(WebApplication app)
	{
		_app = app;
		BaseAddress = new Uri(app.Urls.First().TrimEnd('/') + "/");
	}

	/// <summary>The address the server listens on, ending in "/" (the client's base address).</summary>
	public Uri BaseAddress { get; }

	/// <summary>Starts the server on <paramref name="url"/> (port 0 takes a free port).</summary>
	public static InformedDesignApiServer Start(string url, string? dataFile = null)
	{
		WebApplication app = Create(url, dataFile);
		app.StartAsync().GetAwaiter().GetResult();
		return new InformedDesignApiServer(app);
	}

	public static WebApplication Create(string url, string? dataFile)
	{
		WebApplicationBuilder builder = WebApplication.CreateBuilder();
		builder.WebHost.UseUrls(url);
		builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
		builder.Services.AddSingleton(new ApiState(dataFile));
		WebApplication app = builder.Build();
		app.MapGet("/", () => Results.Text("OK")); // the client's health check: GET on the base address
		app.MapUploadEndpoints();
		app.MapContentEndpoints();
		return app;
	}

	public void Dispose()
	{
		_app.StopAsync().GetAwaiter().GetResult();
		((IDisposable)_app).Dispose();
	}
}
