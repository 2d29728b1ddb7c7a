/*
 * Contract for host operations: environment service URLs, resolving and caching family files,
 * downloads, Base64 conversion, opening URLs, installer lookup, logging and a local content
 * catalog file. Unlike the obsolete V1 interface, calls take isUsingStagingServer or
 * applicationVersionNumber explicitly on each call.
 */
using System.Collections.Generic;
using MID.AddIn.Common;
using MID.AddIn.Common.Logger;
using MIDAddins.CacheDBUtils;

namespace MID.RevitAddin.Common.WebView.Common
{
    public interface IJavaScriptApiCommon
    {
        string GetDcApiUrl(bool isUsingStagingServer);

        string GetIndApiUrl(bool isUsingStagingServer);

        /// <summary>
        /// familyName is passed by ref but must already be non-empty. The result is a local .rfa
        /// file path.
        /// </summary>
        string GetRFAInfo(string variantId, string signedUrl, ref string familyName, string applicationVersionNumber, string modelState);

        Result<Base64Dto> FileToBase64String(string filePath);

        Result<string> DownloadFileFromUrl(string signedUrl);

        Result<string> DownloadFileFromUrlWithName(string signedUrl, string fileName);

        IEnumerable<MetaDataEntry> GetLocallyCached(string key, string applicationVersionNumber);

        void DownloadFileToLocalCache(string key, string signedUrl, string fileName, string type, string metaDataJson, string applicationVersionNumber);

        void WriteToCache(string key, string type, string metaDataJson, string applicationVersionNumber);

        Result<bool> OpenExternalUrl(string url, string applicationVersionNumber);

        Result<string> GetLatestInstallerUrl(bool isUsingStagingServer, string applicationVersionNumber);

        void LogToFile(string message, LogLevel logLevel);

        /// <summary>
        /// In JavaScriptApiCommon this returns empty text rather than null when no catalog file
        /// exists.
        /// </summary>
        string GetContentCatalogInsertedInstanceDetails();
        void DeleteContentCatalogInsertedInstanceDetails();
    }
}
