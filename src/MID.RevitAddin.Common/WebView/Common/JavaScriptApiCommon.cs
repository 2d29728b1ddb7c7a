/*
 * Implements IJavaScriptApiCommon. Service URLs come from WebAppConfiguration, and family files
 * are looked up in or downloaded into a cache database created from applicationVersionNumber on
 * each call, so nothing is held between calls. It also downloads files, converts files to Base64,
 * opens URLs through the shell and reads or deletes a local content catalog file. Every
 * Result-returning method catches exceptions and returns a null or false value plus the message,
 * while the other methods let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using MID.AddIn.Common;
using MID.AddIn.Common.InstallerVersions;
using MID.AddIn.Common.Logger;
using MID.RevitAddin.Common.Utils;

using Newtonsoft.Json;

namespace MID.RevitAddin.Common.WebView.Common
{
    public class JavaScriptApiCommon : IJavaScriptApiCommon
    {
        /// <summary>
        /// Returns the dc_services value for the chosen environment, or null when the file, section
        /// or entry is missing.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public string GetDcApiUrl(bool isUsingStagingServer)
        {
            return WebAppConfiguration.GetDCServicesUrl(isUsingStagingServer);
        }

        /// <summary>
        /// Returns the ind_api value, or null under the same conditions.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public string GetIndApiUrl(bool isUsingStagingServer)
        {
            return WebAppConfiguration.GetIndApiUrl(isUsingStagingServer);
        }

        /// <summary>
        /// Resolves a local .rfa path for a variant. It reuses the cached RFA entry with the same
        /// model state, or otherwise downloads the file into the cache and returns the new path.
        /// Argument checks throw ArgumentException before any cache work, and cache or download
        /// errors are not caught here.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public string GetRFAInfo(string variantId, string signedUrl, ref string familyName, string applicationVersionNumber, string modelState)
        {
            Logger.Info($"Start GetRFAInfo, variantId: {variantId}, familyName: {familyName}, version: {applicationVersionNumber}");
            if (string.IsNullOrEmpty(variantId))
            {
                throw new ArgumentException("Variant id must be a valid string.", nameof(variantId));
            }

            if (string.IsNullOrEmpty(signedUrl))
            {
                throw new ArgumentException("Signed URL must be a valid string.", nameof(signedUrl));
            }

            if (string.IsNullOrEmpty(familyName))
            {
                throw new ArgumentException("Family name must be a valid string", nameof(familyName));
            }

            var rfaFilePath = string.Empty;
            var cacheDb = MIDAddins.CacheDBUtils.CacheFactory.CreateRevitCacheDB(applicationVersionNumber);
            // Only an entry whose Type is exactly "RFA" and whose Modelstate equals modelState
            // counts, and FirstOrDefault takes the first such match. Entries for the variant with
            // another model state are ignored.
            var cacheDbEntry = cacheDb.Get(variantId).FirstOrDefault(x => x.Type == "RFA" && x.Modelstate == modelState);
            // An entry with an empty file path is treated like a missing one and triggers a fresh
            // download.
            if (cacheDbEntry == null || string.IsNullOrEmpty(cacheDbEntry.FilePath))
            {
                Logger.Info("The RFA info is not cached, create cache for it");
                // The download is named after the family, so familyName "Door" gives "Door.rfa".
                var rfaInfoFileName = familyName + ".rfa";
                rfaFilePath = cacheDb.AddFromUrl(variantId, signedUrl, rfaInfoFileName, "RFA", modelState);
            }
            else
            {
                Logger.Info("The RFA info is cached, get info from cache");
                rfaFilePath = cacheDbEntry.FilePath;
            }

            Logger.Info($"End GetRFAInfo, rfaFilePath: {rfaFilePath}");
            return rfaFilePath;
        }

        /// <summary>
        /// Reads the whole file into memory and returns its name without the directory, plus the
        /// Base64 text. For example, a file "a.rfa" holding bytes 1, 2, 3 gives Name "a.rfa" and
        /// Base64 "AQID". A missing file or any exception yields a null value with a message
        /// instead of throwing.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public Result<Base64Dto> FileToBase64String(string filePath)
        {
            try
            {
                Logger.Info("Start FileToBase64String, filePath: " + filePath);
                if (!File.Exists(filePath))
                {
                    Logger.Info("End FileToBase64String, file does not exist");
                    return new Result<Base64Dto>(null, "File " + filePath + " does not exist.");
                }

                var base64String = Convert.ToBase64String(File.ReadAllBytes(filePath));
                Base64Dto base64Dto = new Base64Dto
                {
                    Name = Path.GetFileName(filePath),
                    Base64 = base64String
                };
                Logger.Info($"End FileToBase64String");
                return new Result<Base64Dto>(base64Dto);
            }
            catch (Exception ex)
            {
                Logger.Error("Error in FileToBase64String", ex);
                return new Result<Base64Dto>(null, ex.Message);
            }
        }

        /// <summary>
        /// Downloads to a location chosen by WebFileUtils and returns that path. A blank URL is
        /// rejected with a message before any download starts.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public Result<string> DownloadFileFromUrl(string signedUrl)
        {
            try
            {
                Logger.Info("Start DownloadFileFromUrl");
                if (string.IsNullOrWhiteSpace(signedUrl))
                {
                    return new Result<string>(null, "Signed URL is null or empty.");
                }

                var webFileUtil = new MIDAddins.CacheDBUtils.WebFileUtils();
                // Result blocks until the asynchronous download finishes. A failure inside it
                // surfaces as an AggregateException and lands in the catch below.
                var filePath = webFileUtil.DownloadFileFromSignedUrl(signedUrl).Result;
                Logger.Info("End DownloadFileFromUrl, filePath: " + filePath);
                return new Result<string>(filePath);
            }
            catch (Exception ex)
            {
                Logger.Error("Error in DownloadFileUrl", ex);
                return new Result<string>(null, ex.Message);
            }
        }

        /// <summary>
        /// Works like DownloadFileFromUrl, but writes into the cache library's AppDownloadDir under
        /// the given name, so the same name always targets the same path.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public Result<string> DownloadFileFromUrlWithName(string signedUrl, string fileName)
        {
            try
            {
                Logger.Info($"Start DownloadFileFromUrlWithName, fileName: {fileName}");
                if (string.IsNullOrWhiteSpace(signedUrl))
                {
                    return new Result<string>(null, "Signed URL is null or empty.");
                }

                if (string.IsNullOrWhiteSpace(fileName))
                {
                    return new Result<string>(null, "File name is null or empty.");
                }

                var webFileUtil = new MIDAddins.CacheDBUtils.WebFileUtils();
                var filePath = webFileUtil.DownloadFileFromSignedUrl(signedUrl, Path.Combine(MIDAddins.CacheDBUtils.Constants.AppDownloadDir, fileName)).Result;
                Logger.Info($"End DownloadFileFromUrlWithName");
                return new Result<string>(filePath);
            }
            catch (Exception ex)
            {
                Logger.Error("Error in DownloadFileFromUrlWithName", ex);
                return new Result<string>(null, ex.Message);
            }
        }

        /// <summary>
        /// Passes straight through to the cache database's Get for the key, with no filtering by
        /// type or model state, unlike GetRFAInfo.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public IEnumerable<MIDAddins.CacheDBUtils.MetaDataEntry> GetLocallyCached(
            string key,
            string applicationVersionNumber)
        {
            var cacheDb = MIDAddins.CacheDBUtils.CacheFactory.CreateRevitCacheDB(applicationVersionNumber);
            return cacheDb.Get(key);
        }

        /// <summary>
        /// Downloads into the cache under the key. With null or empty metaDataJson the entry is
        /// added without metadata. Otherwise the JSON must deserialize to a string-to-string
        /// dictionary, such as {"a":"1"}, which is attached. The argument where GetRFAInfo passes
        /// the model state is null here. Malformed JSON throws to the caller.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void DownloadFileToLocalCache(string key, string signedUrl, string fileName, string type,
            string metaDataJson, string applicationVersionNumber)
        {
            if (string.IsNullOrEmpty(metaDataJson))
            {
                var cacheDb = MIDAddins.CacheDBUtils.CacheFactory.CreateRevitCacheDB(applicationVersionNumber);
                cacheDb.AddFromUrl(key, signedUrl, fileName, type, null);
                return;
            }

            var metaData = JsonConvert.DeserializeObject<Dictionary<string, string>>(metaDataJson);

            var cacheDbMetadata = MIDAddins.CacheDBUtils.CacheFactory.CreateRevitCacheDB(applicationVersionNumber);
            cacheDbMetadata.AddFromUrl(key, signedUrl, fileName, type, null, metaData);
        }

        /// <summary>
        /// Attaches metadata to the key without downloading anything. Blank metaDataJson returns
        /// before any cache database is created, so nothing is written. Malformed JSON throws to
        /// the caller.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void WriteToCache(string key, string type, string metaDataJson, string applicationVersionNumber)
        {
            if (string.IsNullOrWhiteSpace(metaDataJson))
            {
                return;
            }

            var metaData = JsonConvert.DeserializeObject<Dictionary<string, string>>(metaDataJson);
            var cacheDb = MIDAddins.CacheDBUtils.CacheFactory.CreateRevitCacheDB(applicationVersionNumber);
            cacheDb.AddMetaInfo(key, type, metaData);
        }

        /// <summary>
        /// Opens the URL through the operating system. Returns true on success, or false with the
        /// exception message when Process.Start throws.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public Result<bool> OpenExternalUrl(string url, string applicationVersionNumber)
        {
            try
            {
                // Only the exact string "2024" takes this branch. Any other value, including null,
                // uses the explicit ProcessStartInfo below.
                if (applicationVersionNumber == "2024")
                {
                    Process.Start(url);
                }
                else
                {
                    // UseShellExecute set to true makes the shell resolve FileName, so a URL opens
                    // in its registered handler instead of being started as an executable path.
                    var psi = new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true
                    };
                    Process.Start(psi);
                }

                return new Result<bool>(true);
            }
            catch (Exception ex)
            {
                Logger.Error("Error in OpenExternalUrl", ex);
                return new Result<bool>(false, ex.Message);
            }
        }

        /// <summary>
        /// Builds the installer download URL from the newest Revit installer entry for the given
        /// application version and the configured artifacts base. A missing entry yields an error
        /// message instead of a URL.
        /// </summary>
        public Result<string> GetLatestInstallerUrl(bool isUsingStagingServer, string applicationVersionNumber)
        {
            try
            {
                var versionDetail = InstallerVersionsManager.Instance
                    .GetLatestVersion(AddinType.Revit, applicationVersionNumber);
                if (versionDetail == null)
                {
                    return new Result<string>(null, "Can't get latest installer information!");
                }

                var installerFileName = versionDetail.Name;
                // Plain concatenation adds no separator, so a base "…/artifacts/" and the name
                // "setup.exe" give "…/artifacts/setup.exe". A null artifacts value concatenates as
                // empty, leaving only the file name.
                var toolAppUrl = WebAppConfiguration.GetArtifactsUrl(isUsingStagingServer) + installerFileName;
                return new Result<string>(toolAppUrl);
            }
            catch (Exception ex)
            {
                Logger.Error("Error in GetLatestInstallerUrl", ex);
                return new Result<string>(null, ex.Message);
            }
        }

        /// <summary>
        /// Forwards to the shared Logger at the given level, with no formatting or filtering here.
        /// </summary>
        public void LogToFile(string message, LogLevel logLevel)
        {
            Logger.Log(message, logLevel);
        }

        /// <summary>
        /// The get and delete methods below share these folder and file names, so a change here
        /// moves the path for both.
        /// </summary>
        private readonly string contentCatalogFolder = "IND-ContentCatalog-Integration";
        private readonly string contentCatalogFilename = "content-catalog-information.ind";

        public string GetContentCatalogInsertedInstanceDetails()
        {
            Logger.Info("Start GetContentCatalogInsertedInstanceDetails()");

            var localApplicationDataAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var path = Path.Combine(
                localApplicationDataAppDataFolder,
                "Autodesk", "MID", "Revit", contentCatalogFolder, contentCatalogFilename);
            // A missing file yields an empty string rather than null. Read errors on an existing
            // file are not caught.
            var contentCatalogInformation = string.Empty;
            if (File.Exists(path))
            {
                contentCatalogInformation = File.ReadAllText(path);
            }

            Logger.Info("End GetContentCatalogInsertedInstanceDetails()");
            return contentCatalogInformation;
        }

        /// <summary>
        /// Removes the catalog file if it exists. When there is no file it only logs, so repeated
        /// calls change nothing further.
        /// </summary>
        public void DeleteContentCatalogInsertedInstanceDetails()
        {
            Logger.Info("Start DeleteContentCatalogInsertedInstanceDetails()");
            var localApplicationDataAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var path = Path.Combine(
                localApplicationDataAppDataFolder,
                "Autodesk", "MID", "Revit", contentCatalogFolder, contentCatalogFilename);
            if (File.Exists(path))
            {
                File.Delete(path);
                Logger.Info("File deleted from DeleteContentCatalogInstanceInsertedDetails()");
            }

            Logger.Info("End DeleteContentCatalogInsertedInstanceDetails()");
        }
    }
}
