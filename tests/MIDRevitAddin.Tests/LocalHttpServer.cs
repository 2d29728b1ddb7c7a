using System.IO.Compression;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace MIDRevitAddin.Tests;

/// <summary>A small HTTP server on 127.0.0.1 with a free port: answers every GET with the same bytes, counting them.</summary>
public sealed class LocalHttpServer : IAsyncDisposable
{
    private readonly WebApplication app;
    private int requests;

    private LocalHttpServer(WebApplication app) => this.app = app;

    public string BaseUrl => app.Urls.First();
    public int Requests => requests;

    public static async Task<LocalHttpServer> StartAsync(byte[] body)
    {
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the system pick a free port, and BaseUrl reads the bound address back after
        // start.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var server = new LocalHttpServer(builder.Build());
        // The catch-all route means any path gets the same body.
        server.app.MapGet("/{**path}", () =>
        {
            // Interlocked, because requests may be served on several threads.
            Interlocked.Increment(ref server.requests);
            return Results.Bytes(body, "application/octet-stream");
        });
        await server.app.StartAsync();
        return server;
    }

    public ValueTask DisposeAsync() => app.DisposeAsync();

    /// <summary>A zip of text files, e.g. a BCD: bcd.json and its geometry files.</summary>
    public static byte[] Zip(params (string Name, string Text)[] entries)
    {
        var zip = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable once the archive is disposed. Disposing the
        // archive completes the zip before ToArray reads it.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
            foreach (var (name, text) in entries)
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(text);
            }
        return zip.ToArray();
    }
}
