// Uploads a file to an Informed Design product through the 002 client, built the way a caller builds it (DI, 3-legged).
//   dotnet run --project examples/InformedDesignClient -- <base address> <file> [productId]
using Autodesk.Http;
using Autodesk.InformedDesign.Client;
using Autodesk.InformedDesign.Client.Entities.Requests;
using Microsoft.Extensions.DependencyInjection;

if (args.Length < 2)
{
	Console.Error.WriteLine("usage: InformedDesignClient <base address> <file> [productId]");
	return 2;
}
string productId = args.Length > 2 ? args[2] : "example-product";
const string AccessType = "ACC", AccessId = "example-hub";

using ServiceProvider services = new ServiceCollection()
	.AddLogging()
	.Configure<InformedDesignThreeLeggedOptions>(o =>
	{
		o.RestClientOptions = new RestClientOptions { BaseAddress = new Uri(args[0]) };
		o.DesktopTokenProvider = _ => Task.FromResult("desktop-user-token"); // the signed-in user's token
		o.DesktopTokenInvalidate = () => { };
	})
	.AddInformedDesignClientThreeLegged()
	.BuildServiceProvider();
IInformedDesignClient client = services.GetRequiredService<IInformedDesignClient>();

byte[] file = File.ReadAllBytes(args[1]);
string fileName = Path.GetFileName(args[1]);
var upload = (await client.GetUploadUrls(new GetUploadUrlsRequest
	{ ProductId = productId, AccessType = AccessType, AccessId = AccessId, FileName = fileName, Parts = 1 })).Data;

using (var http = new HttpClient())
	(await http.PutAsync(upload.Urls[0], new ByteArrayContent(file))).EnsureSuccessStatusCode();

var done = (await client.PostCompleteUpload(new PostCompleteUploadRequest
{
	ProductId = productId, AccessType = AccessType, AccessId = AccessId, ObjectKey = upload.ObjectKey, UploadKey = upload.UploadKey,
	FileName = fileName, FileSize = file.Length, ContentType = "application/octet-stream", Disposition = "attachment",
})).Data;
Console.WriteLine($"Uploaded {done.FileName} ({done.FileSize} bytes) to product {done.ProductId} as {done.ObjectKey}");
return 0;
