/*
 * Obsolete contract in which every member is marked Obsolete. It mirrors IJavaScriptApiCommon but
 * without per-call isUsingStagingServer or applicationVersionNumber parameters. It adds browser
 * closing and loading, token and environment queries, family insert and edit, version queries,
 * instance data and resizing.
 */
using MID.AddIn.Common;
using MID.AddIn.Common.Logger;
using MID.RevitAddin.Common.IdlingEvent;
using MIDAddins.CacheDBUtils;
using System;
using System.Collections.Generic;
using MID.RevitAddin.Common.DTO;
using MID.RevitAddin.Common.WebView.Common;

namespace MID.RevitAddin.Common.WebView.V1
{
    [Obsolete]
    public interface IJavaScriptApi
    {
        [Obsolete]
        void CloseBrowser();
        [Obsolete]
        string GetOAuth2Token();
        [Obsolete]
        string GetEnvironment();
        [Obsolete]
        string GetDcApiUrl();
        /// <summary>
        /// Takes the same values as IRevitAddinCore.PlaceRevitFamilyToProject but in a different
        /// order, with signedUrl in place of rfaFilePath and sourceFolderUrn in place of folderUrn.
        /// Because most of these are strings, a swapped argument still compiles.
        /// </summary>
        [Obsolete]
        void InsertRFA(string tenancyId, string contentId, string variantId, string signedUrl, string familyName, string category, string engineVersion, int productReleaseNumber, string modelState, string inputParameters, string sourceFolderUrn, string targetTenancyId);
        /// <summary>
        /// Matches EditInstanceInTheProject in the same way, with the same substitutions.
        /// </summary>
        [Obsolete]
        void EditInstance(string tenancyId, string contentId, string variantId, string signedUrl, string familyName, string category, string engineVersion, int productReleaseNumber, string modelState, string inputParameters, string sourceFolderUrn, string targetTenancyId);
        [Obsolete]
        Result<string> DownloadFileFromUrl(string url);
        [Obsolete]
        Result<string> DownloadFileFromUrlWithName(string url, string fileName);
        [Obsolete]
        Result<Base64Dto> FileToBase64String(string filePath);
        [Obsolete]
        IEnumerable<MetaDataEntry> GetLocallyCached(string key);
        [Obsolete]
        void DownloadFileToLocalCache(string key, string signedUrl, string fileName, string type, string metaDataJson);
        [Obsolete]
        void WriteToCache(string key, string type, string metaDataJson);
        [Obsolete]
        string GetAssemblyVersion();
        [Obsolete]
        Result<bool> OpenExternalUrl(string url);
        [Obsolete]
        Result<string> GetLatestInstallerUrl();
        [Obsolete]
        string GetApplicationVersionNumber();
        [Obsolete]
        void LoadWebApp();
        [Obsolete]
        string GetSelectedRFAInstance();
        [Obsolete]
        string GetAllMIDInstancesData();
        [Obsolete]
        void LogToFile(string message, LogLevel logLevel);
        /// <summary>
        /// Returns nothing, unlike IBrowserHostWindow.ResizeWindow, which reports the resulting
        /// Size.
        /// </summary>
        [Obsolete]
        void ResizeWindow(int width, int height);
    }
}
