/*
 * Implements the V1 interface, which is marked obsolete, by forwarding each call to one of two
 * places. The Revit core handles the host window, tokens, version and project operations, and the
 * common helper handles downloads, the local cache, logging and RFA lookup. Calls that reach the
 * cache or the RFA lookup also pass the application version number read from the core. Insert and
 * edit first resolve a local RFA path through the helper and act on the project only if a file
 * exists at that path. LoadWebApp builds the web app URL from the staging flag and the window
 * type, then navigates the host window to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MID.AddIn.Common;
using MID.RevitAddin.Common.Utils;
using MIDAddins.CacheDBUtils;
using MID.AddIn.Common.Logger;
using MID.RevitAddin.Common.WebView.Common;

namespace MID.RevitAddin.Common.WebView.V1
{
    [Obsolete]
    public class JavaScriptApi : IJavaScriptApi
    {
        /// <summary>
        /// Core supplied at construction and used for every window, project and identity call. It
        /// is not null-checked here because the factory returns null before it would construct with
        /// a null core.
        /// </summary>
        private readonly IRevitAddinCore _revitAddinCore;

        /// <summary>
        /// Helper shared by the download, cache, RFA-lookup and logging members. Each factory call
        /// creates a new instance.
        /// </summary>
        private readonly IJavaScriptApiCommon _javaScriptApiCommon;
        
        public JavaScriptApi(
            IRevitAddinCore revitAddinCore,
            IJavaScriptApiCommon javaScriptApiCommon)
        {
            _revitAddinCore = revitAddinCore;
            _javaScriptApiCommon = javaScriptApiCommon;
        }

        public void CloseBrowser()
        {
            // Closing goes through the host window the core owns, so it needs no state of its own.
            _revitAddinCore.HostWindow.ThreadSafeClose();
        }

        [ExcludeFromCodeCoverage]
        public string GetOAuth2Token()
        {
            return _revitAddinCore.GetOAuth2Token();
        }

        [ExcludeFromCodeCoverage]
        public string GetEnvironment()
        {
            return _revitAddinCore.GetEnvironment();
        }

        [ExcludeFromCodeCoverage]
        public string GetDcApiUrl()
        {
            // The staging flag decides which URL the helper returns, so staging and production get
            // different endpoints from the same call.
            return _javaScriptApiCommon.GetDcApiUrl(_revitAddinCore.IsUsingStagingServer());
        }

        [ExcludeFromCodeCoverage]
        public void InsertRFA(
            string tenancyId,
            string contentId,
            string variantId,
            string signedUrl,
            string familyName,
            string category,
            string engineVersion,
            int productReleaseNumber,
            string modelState,
            string inputParameters,
            string folderUrn,
            string targetTenancyId)
        {
            Logger.Info($"Start InsertRFA, familyName: {familyName}, category: {category}, engineVersion: {engineVersion}");
            // GetRFAInfo may rewrite familyName through ref. The rewritten name, not the caller's,
            // is what reaches PlaceRevitFamilyToProject below. modelState also goes to the lookup,
            // so different model states can resolve to different files.
            var rfaPath = _javaScriptApiCommon.GetRFAInfo(variantId, signedUrl, ref familyName, GetApplicationVersionNumber(), modelState);
            
            Logger.Info($"Get rfa file path, {rfaPath}");
            // If no file exists at the resolved path, nothing is placed and no error is raised or
            // returned. Only the start and end log lines show that the call ran.
            if (File.Exists(rfaPath))
            {
                _revitAddinCore.PlaceRevitFamilyToProject(rfaPath, familyName, category, tenancyId, contentId,
                    variantId, engineVersion, productReleaseNumber, modelState, inputParameters, folderUrn, targetTenancyId);
            }
            
            Logger.Info("End InsertRFA");
        }

        [ExcludeFromCodeCoverage]
        public void EditInstance(
            string tenancyId,
            string contentId,
            string variantId,
            string signedUrl,
            string familyName,
            string category,
            string engineVersion,
            int productReleaseNumber,
            string modelState,
            string inputParameters,
            string folderUrn,
            string targetTenancyId)
        {
            Logger.Info($"Start EditInstance, familyName: {familyName}, category: {category}, engineVersion: {engineVersion}");
            // This is the same lookup as InsertRFA, so a name the helper changes flows on into the
            // edit call.
            var rfaPath = _javaScriptApiCommon.GetRFAInfo(variantId, signedUrl, ref familyName, GetApplicationVersionNumber(), modelState);
            
            Logger.Info($"Get rfa file path, {rfaPath}");
            // A missing file skips the edit without signalling failure, exactly as in InsertRFA.
            if (File.Exists(rfaPath))
            {
                _revitAddinCore.EditInstanceInTheProject(rfaPath, familyName, category, tenancyId, contentId,
                    variantId, engineVersion, productReleaseNumber, modelState, inputParameters, folderUrn, targetTenancyId);
            }
            
            Logger.Info("End EditInstance");
        }

        [ExcludeFromCodeCoverage]
        public Result<Base64Dto> FileToBase64String(string filePath)
        {
            // The helper's generic Result is returned unchanged here, unlike V2, which flattens it
            // into a non-generic Result.
            return _javaScriptApiCommon.FileToBase64String(filePath);
        }

        [ExcludeFromCodeCoverage]
        public Result<string> DownloadFileFromUrl(string signedUrl)
        {
            return _javaScriptApiCommon.DownloadFileFromUrl(signedUrl);
        }

        [ExcludeFromCodeCoverage]
        public Result<string> DownloadFileFromUrlWithName(string signedUrl, string fileName)
        {
            return _javaScriptApiCommon.DownloadFileFromUrlWithName(signedUrl, fileName);
        }

        [ExcludeFromCodeCoverage]
        public IEnumerable<MetaDataEntry> GetLocallyCached(string key)
        {
            // The running version number goes to the helper along with the key, so the cache
            // lookup depends on both values.
            return _javaScriptApiCommon.GetLocallyCached(key, GetApplicationVersionNumber());
        }

        [ExcludeFromCodeCoverage]
        public void DownloadFileToLocalCache(
            string key,
            string signedUrl,
            string fileName,
            string type,
            string metaDataJson
        )
        {
            // Like the other cache calls, this appends the version number from
            // GetApplicationVersionNumber to the caller's arguments.
            _javaScriptApiCommon.DownloadFileToLocalCache(key, signedUrl, fileName, type, metaDataJson, GetApplicationVersionNumber());
        }

        [ExcludeFromCodeCoverage]
        public void WriteToCache(
            string key,
            string type,
            string metaDataJson
        )
        {
            _javaScriptApiCommon.WriteToCache(key, type, metaDataJson, GetApplicationVersionNumber());
        }

        [ExcludeFromCodeCoverage]
        public string GetAssemblyVersion()
        {
            return _revitAddinCore.GetAssemblyVersion();
        }

        [ExcludeFromCodeCoverage]
        public Result<bool> OpenExternalUrl(string url)
        {
            // The version is passed with the URL, so the helper can use it when opening the link.
            var majorMinorRevision = GetApplicationVersionNumber();

            return _javaScriptApiCommon.OpenExternalUrl(url, majorMinorRevision);
        }

        [ExcludeFromCodeCoverage]
        public Result<string> GetLatestInstallerUrl()
        {
            // Reads the version straight from the core. This gives the same value as
            // GetApplicationVersionNumber, which only forwards to the same call.
            var majorMinorRevision = _revitAddinCore.GetApplicationVersionNumber();
            var useStagingServer = _revitAddinCore.IsUsingStagingServer();

            return _javaScriptApiCommon.GetLatestInstallerUrl(useStagingServer, majorMinorRevision);
        }

        [ExcludeFromCodeCoverage]
        public string GetApplicationVersionNumber()
        {
            return _revitAddinCore.GetApplicationVersionNumber();
        }

        public void LoadWebApp()
        {
            // The URL depends on both the staging flag and the host window's type, so different
            // window kinds can be sent to different pages.
            var webAppUrl = WebAppConfiguration.GetWebAppUrl(_revitAddinCore.IsUsingStagingServer(), 
                _revitAddinCore.HostWindow.WindowType);
            // Navigation happens in the same host window that CloseBrowser and ResizeWindow act
            // on.
            _revitAddinCore.HostWindow.NavigateTo(webAppUrl);
        }

        public string GetSelectedRFAInstance()
        {
            return _revitAddinCore.GetSelectedRFAInstance();
        }

        public string GetAllMIDInstancesData()
        {
            return _revitAddinCore.GetAllMIDInstancesData();
        }

        public void LogToFile(string message, LogLevel logLevel)
        {
            _javaScriptApiCommon.LogToFile(message, logLevel);
        }

        public void ResizeWindow(int width, int height)
        {
            _revitAddinCore.HostWindow.ResizeWindow(width, height);
        }
    }
}
