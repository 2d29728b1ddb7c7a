// Stand-in for MIDAddins.CacheDBUtils.WebFileUtils (MIDAddins.CacheDBUtils library): downloads a (signed) URL to a file.
namespace MIDAddins.CacheDBUtils
{
    public class WebFileUtils
    {
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>Downloads into Constants.AppDownloadDir under the file name of the URL's path.</summary>
        public Task<string> DownloadFileFromSignedUrl(string url)
        {
            var fileName = Path.GetFileName(new Uri(url).AbsolutePath);
            return DownloadFileFromSignedUrl(url, Path.Combine(Constants.AppDownloadDir, Uri.UnescapeDataString(fileName)));
        }

        public async Task<string> DownloadFileFromSignedUrl(string url, string destPath)
        {
            using var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var folder = Path.GetDirectoryName(Path.GetFullPath(destPath));
            Directory.CreateDirectory(folder);
            var partPath = destPath + ".part";
            using (var file = File.Create(partPath))
            {
                await response.Content.CopyToAsync(file).ConfigureAwait(false);
            }

            File.Move(partPath, destPath, true);
            return destPath;
        }
    }
}
