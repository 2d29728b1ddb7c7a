/*
 * Implements the V2 interface. It forwards project, window and identity calls to the Revit core
 * and download, cache, RFA-lookup and logging calls to the common helper. Unlike V1,
 * project-changing calls are async and awaited. The helper's generic results are flattened into a
 * non-generic Result carrying a value and an error message. Several members catch exceptions and
 * turn them into a Result with the message, and the async ones serialise that Result into a
 * camelCase JSON string. Insert and edit calls either take individual arguments or parse a JSON
 * metadata object first. They resolve a local RFA file through the helper and touch the project
 * only when that file exists.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using MID.AddIn.Common;
using MID.AddIn.Common.Logger;
using MID.AddIn.Common.WebView2;
using MID.RevitAddin.Common.DTO;
using MID.RevitAddin.Common.Utils;
using MID.RevitAddin.Common.WebView.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MID.RevitAddin.Common.WebView.V2
{
    public class JavaScriptApi : IJavaScriptApi
    {
        /// <summary>
        /// Core supplied at construction. Every window, project and family operation goes through
        /// it, and it is not null-checked here.
        /// </summary>
        private readonly IRevitAddinCore _revitAddinCore;
        /// <summary>
        /// Helper that performs downloads, cache access, RFA lookup, logging and the stored
        /// inserted-instance details.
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
            return _javaScriptApiCommon.GetDcApiUrl(_revitAddinCore.IsUsingStagingServer());
        }

        [ExcludeFromCodeCoverage]
        public string GetIndApiUrl()
        {
            // Like GetDcApiUrl, the staging flag picks which URL the helper returns.
            return _javaScriptApiCommon.GetIndApiUrl(_revitAddinCore.IsUsingStagingServer());
        }

        [ExcludeFromCodeCoverage]
        public async Task InsertRFAFromBCDAsync(
            string tenancyId,
            string contentId,
            string variantId,
            string signedBCDUrl,
            string familyName,
            string category,
            string engineVersion,
            int productReleaseNumber,
            string modelState,
            string inputParameters,
            string sourceFolderUrn,
            string targetTenancyId,
            bool shouldReplaceExistingRFA)
        {
            Logger.Info(
                $"Start InsertRFAFromBCDAsync, familyName: {familyName}, category: {category}, engineVersion: {engineVersion}, shouldReplaceExistingRFA: {shouldReplaceExistingRFA}");
            // The local clock time is captured before the await and handed to the core, so it
            // marks when this request started rather than when the core began its work.
            var startTime = DateTime.Now;
            // No local RFA lookup happens here. The signed URL and all metadata go to the core,
            // which does the work.
            await _revitAddinCore.InsertRFAFromBCDAsync(
                tenancyId,
                contentId,
                variantId,
                signedBCDUrl,
                familyName,
                category,
                engineVersion,
                productReleaseNumber,
                modelState,
                inputParameters,
                sourceFolderUrn,
                targetTenancyId,
                shouldReplaceExistingRFA,
                startTime);
            Logger.Info("End InsertRFAFromBCDAsync");
        }

        [ExcludeFromCodeCoverage]
        public async Task InsertRFAFromBCDAsyncV2(
            string metadataJson,
            bool shouldReplaceExistingRFA)
        {
            Logger.Info($"Start InsertRFAFromBCDAsyncV2, shouldReplaceExistingRFA: {shouldReplaceExistingRFA}");

            InsertRFAMetadataV2 metadata;
            try
            {
                // DeserializeObject throws JsonException on malformed text. The catch below wraps
                // that in an ArgumentException that names the parameter and keeps the original as
                // the inner exception.
                metadata = Newtonsoft.Json.JsonConvert.DeserializeObject<InsertRFAMetadataV2>(metadataJson);
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                Logger.Error($"Failed to parse metadata JSON: {ex.Message}");
                throw new ArgumentException("Invalid metadata JSON format", nameof(metadataJson), ex);
            }

            // Input of the JSON literal null parses without error but yields null, so it is
            // rejected separately with its own log line.
            if (metadata == null)
            {
                Logger.Error("Failed to deserialize InsertRFAMetadataV2 from JSON");
                throw new ArgumentException("Invalid metadata JSON", nameof(metadataJson));
            }

            Logger.Info($"InsertRFAFromBCDAsyncV2: familyName={metadata.FamilyName}, category={metadata.Category}, variantId={metadata.VariantId}");

            // As in InsertRFAFromBCDAsync, the start time is taken just before the core call and
            // passed along.
            var startTime = DateTime.Now;
            await _revitAddinCore.InsertRFAFromBCDAsyncV2(metadata, shouldReplaceExistingRFA, startTime);

            Logger.Info("End InsertRFAFromBCDAsyncV2");
        }

        [ExcludeFromCodeCoverage]
        public async Task InsertRFA(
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
            // familyName may be replaced through ref before placement. A missing file below is
            // skipped without any error.
            var rfaPath = _javaScriptApiCommon.GetRFAInfo(variantId, signedUrl, ref familyName, GetApplicationVersionNumber(), modelState);
            
            Logger.Info($"Get rfa file path, {rfaPath}");
            if (File.Exists(rfaPath))
            {
                // Placement is awaited, so the task this method returns finishes only after the
                // core does.
                await _revitAddinCore.PlaceRevitFamilyToProject(rfaPath, familyName, category, tenancyId, contentId,
                    variantId, engineVersion, productReleaseNumber, modelState, inputParameters, folderUrn, targetTenancyId);
            }
            
            Logger.Info("End InsertRFA");
        }

        [ExcludeFromCodeCoverage]
        public async Task InsertRFAV2(string metadataJson)
        {
            Logger.Info("Start InsertRFAV2");

            InsertRFAMetadataV2 metadata;
            try
            {
                // This uses the same parse-and-wrap rule as InsertRFAFromBCDAsyncV2. Malformed
                // JSON and the literal null both become ArgumentException.
                metadata = Newtonsoft.Json.JsonConvert.DeserializeObject<InsertRFAMetadataV2>(metadataJson);
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                Logger.Error($"Failed to parse metadata JSON: {ex.Message}");
                throw new ArgumentException("Invalid metadata JSON format", nameof(metadataJson), ex);
            }

            if (metadata == null)
            {
                Logger.Error("Failed to deserialize InsertRFAMetadataV2 from JSON");
                throw new ArgumentException("Invalid metadata JSON", nameof(metadataJson));
            }

            Logger.Info($"InsertRFAV2: familyName={metadata.FamilyName}, category={metadata.Category}, variantId={metadata.VariantId}");

            // The name is copied to a local because a property cannot be passed by ref. GetRFAInfo
            // may then change the copy.
            var familyName = metadata.FamilyName;
            // Representation from the metadata fills the argument that the older overloads fill
            // with modelState.
            var rfaPath = _javaScriptApiCommon.GetRFAInfo(metadata.VariantId, metadata.SignedUrl, ref familyName,
                GetApplicationVersionNumber(), metadata.Representation);

            Logger.Info($"Get rfa file path, {rfaPath}");
            if (File.Exists(rfaPath))
            {
                // The possibly rewritten name is written back into the metadata only when the file
                // exists, so PlaceRevitFamilyToProjectV2 sees the resolved name.
                metadata.FamilyName = familyName;
                await _revitAddinCore.PlaceRevitFamilyToProjectV2(rfaPath, metadata);
                Logger.Info("End InsertRFAV2 - success");
            }
            else
            {
                // A missing file is logged as an error but no exception is thrown. The task
                // completes normally, so the caller cannot tell this case from success by the
                // outcome.
                Logger.Error($"RFA file not found: {rfaPath}");
                Logger.Info("End InsertRFAV2 - file not found");
            }
        }

        [ExcludeFromCodeCoverage]
        public async Task EditInstance(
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
            
            // This overload writes no log lines. A missing file skips the edit without any trace.
            var rfaPath = _javaScriptApiCommon.GetRFAInfo(variantId, signedUrl, ref familyName, GetApplicationVersionNumber(), modelState);
            if (File.Exists(rfaPath))
            {
                await _revitAddinCore.EditInstanceInTheProject(rfaPath, familyName, category, tenancyId, contentId,
                    variantId, engineVersion, productReleaseNumber, modelState, inputParameters, folderUrn, targetTenancyId);
            }
        }

        [ExcludeFromCodeCoverage]
        public async Task EditInstanceV2(
            int metadataVersion,
            string accessType,
            string accessId,
            string publisherAccessType,
            string publisherAccessId,
            string publisherName,
            string productId,
            string releaseId,
            string variantId,
            string productName,
            int releaseNumber,
            string releaseCreationDate,
            string variantCreationDate,
            string assemblyName,
            string authoringApp,
            string authoringAppVersion,
            string revitVersion,
            bool isConfigurable,
            string representation,
            string inputsBase64Encoded,
            string thumbnail,
            string behavior,
            string familyName,
            string category,
            string signedUrl) 
        {
            Logger.Info($"Start EditInstanceV2, familyName: {familyName}, category: {category}, authoringAppVersion: {authoringAppVersion}");
            // representation is passed where other overloads pass modelState, and the ref may
            // replace familyName before the edit.
            var rfaPath = _javaScriptApiCommon.GetRFAInfo(variantId, signedUrl, ref familyName,
                GetApplicationVersionNumber(), representation);
            
            Logger.Info($"Get rfa file path, {rfaPath}");
            if (File.Exists(rfaPath))
            {
                // All metadata arguments are passed in the same order the method receives them,
                // after the resolved path, name and category.
                await _revitAddinCore.EditInstanceInTheProjectV2(rfaPath, familyName, category, metadataVersion,
                    accessType, accessId, publisherAccessType, publisherAccessId, publisherName, productId, releaseId,
                    variantId, productName, releaseNumber, releaseCreationDate, variantCreationDate, assemblyName,
                    authoringApp, authoringAppVersion, revitVersion, isConfigurable, representation,
                    inputsBase64Encoded,
                    thumbnail, behavior);
            }
            Logger.Info("End EditInstanceV2");
        }

        [ExcludeFromCodeCoverage]
        public Result FileToBase64String(string filePath)
        {
            // The helper's generic result is flattened into a non-generic Result, keeping the
            // value and error message. This changes the returned type from V1.
            var result = _javaScriptApiCommon.FileToBase64String(filePath);
            return new Result(result.Value, result.ErrorMessage);
        }

        [ExcludeFromCodeCoverage]
        public Result DownloadFileFromUrl(string signedUrl)
        {
            var result = _javaScriptApiCommon.DownloadFileFromUrl(signedUrl);
            return new Result(result.Value, result.ErrorMessage);
        }

        [ExcludeFromCodeCoverage]
        public Result DownloadFileFromUrlWithName(string signedUrl, string fileName)
        {
            var result = _javaScriptApiCommon.DownloadFileFromUrlWithName(signedUrl, fileName);
            return new Result(result.Value, result.ErrorMessage);
        }

        [ExcludeFromCodeCoverage]
        public string GetLocallyCached(string key)
        {
            // Cache entries come back as a camelCase JSON string rather than the typed list V1
            // returns.
            return ConvertToJsonString(_javaScriptApiCommon.GetLocallyCached(key, GetApplicationVersionNumber()));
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
            // As in V1, the version number from GetApplicationVersionNumber is appended for the
            // cache write.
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
        public Result OpenExternalUrl(string url)
        {
            // The version is read straight from the core, which gives the same value
            // GetApplicationVersionNumber would.
            var majorMinorRevision = _revitAddinCore.GetApplicationVersionNumber();

            var result =  _javaScriptApiCommon.OpenExternalUrl(url, majorMinorRevision);
            return new Result(result.Value, result.ErrorMessage);
        }

        [ExcludeFromCodeCoverage]
        public Result GetLatestInstallerUrl()
        {
            var majorMinorRevision = _revitAddinCore.GetApplicationVersionNumber();
            var useStagingServer = _revitAddinCore.IsUsingStagingServer();
            
            // The staging flag and version go to the helper, and the result is flattened as in the
            // download methods.
            var result =  _javaScriptApiCommon.GetLatestInstallerUrl(useStagingServer, majorMinorRevision);
            return new Result(result.Value, result.ErrorMessage);
        }

        [ExcludeFromCodeCoverage]
        public string GetApplicationVersionNumber()
        {
            return _revitAddinCore.GetApplicationVersionNumber();
        }

        public void LoadWebApp()
        {
            // The URL depends on the staging flag and the host window's type, and navigation
            // happens in that same window.
            var webAppUrl = WebAppConfiguration.GetWebAppUrl(_revitAddinCore.IsUsingStagingServer(), 
                _revitAddinCore.HostWindow.WindowType);
            _revitAddinCore.HostWindow.NavigateTo(webAppUrl);
        }

        public string GetSelectedRFAInstance()
        {
            return _revitAddinCore.GetSelectedRFAInstance();
        }

        public string GetSelectedRFACategoryAndFamily()
        {
            return _revitAddinCore.GetSelectedRFACategoryAndFamily();
        }

        public string GetAllMIDInstancesData()
        {
            return _revitAddinCore.GetAllMIDInstancesData();
        }

        public string GetAllFamilyInstances(string familyName)
        {
            return _revitAddinCore.GetAllFamilyInstances(familyName);
        }

        public string GetFamilyByName(string familyName)
        {
            return _revitAddinCore.GetFamilyByName(familyName);
        }

        public void ResizeWindow(int width, int height)
        {
            _revitAddinCore.HostWindow.ResizeWindow(width, height);
        }

        [ExcludeFromCodeCoverage]
        public Result SelectAndEditMidInstance(string elementId)
        {
            // Any exception from the core becomes a Result of false with the exception's message,
            // so it never escapes to the caller.
            try
            {
                _revitAddinCore.SelectAndEditMidInstance(elementId);
                return new Result(true, null);
            }
            catch (Exception e)
            {
                Logger.Error("Error in SelectAndEditMidInstance()", e);
                return new Result(false, e.Message);
            }
        }

        [ExcludeFromCodeCoverage]
        public Result IsEditDialogOpen()
        {
            // There is no try/catch here, so an exception from the core propagates instead of
            // becoming a Result.
            return new Result(_revitAddinCore.IsEditDialogOpen());
        }

        [ExcludeFromCodeCoverage]
        public Result GetRevitProjectInfo()
        {
            try
            {
                // A failure returns a Result with a null value and the exception message, unlike
                // SelectAndEditMidInstance, which returns false.
                return new Result(_revitAddinCore.GetRevitProjectInfo());
            }
            catch (Exception e)
            {
                Logger.Error("Error in GetRevitProjectInfo()", e);
                return new Result(null, e.Message);
            }
        }

        [ExcludeFromCodeCoverage]
        public Result GetContentCatalogInsertedInstanceDetails()
        {
            try
            {
                // The stored details come from the helper, not the core. A failure yields a null
                // value and the message.
                return new Result(_javaScriptApiCommon.GetContentCatalogInsertedInstanceDetails());
            }
            catch (Exception e)
            {
                Logger.Error("Error in GetContentCatalogInsertedInstanceDetails()", e);
                return new Result(null, e.Message);
            }
        }

        [ExcludeFromCodeCoverage]
        public void DeleteContentCatalogInsertedInstanceDetails()
        {
            // There is no try/catch and no return value, so any failure surfaces only as an
            // exception.
            _javaScriptApiCommon.DeleteContentCatalogInsertedInstanceDetails();
        }

        [ExcludeFromCodeCoverage]
        public Result GetRevitFamilyData()
        {
            try
            {
                return new Result(_revitAddinCore.GetRevitFamilyData());
            }
            catch (Exception e)
            {
                Logger.Error("Error in GetRevitFamilyData()", e);
                return new Result(null, e.Message);
            }
        }

        [ExcludeFromCodeCoverage]
        public async Task<string> WriteFamilyRulesData(string familyRulesJson)
        {
            try
            {
                // The write is awaited before building the reply. Success and failure both return
                // a serialised Result string rather than a Result object.
                await _revitAddinCore.WriteFamilyRulesData(familyRulesJson);
                return ConvertToJsonString(new Result(true, null));
            }
            catch (Exception e)
            {
                Logger.Error("Error in WriteFamilyRulesData: " + e.Message, e);
                return ConvertToJsonString(new Result(false, e.Message));
            }
        }

        [ExcludeFromCodeCoverage]
        public Result ReadFamilyRulesData()
        {
            try
            {
                return new Result(_revitAddinCore.ReadFamilyRulesData());
            }
            catch (Exception e)
            {
                Logger.Error("Error in ReadFamilyRulesData()", e);
                return new Result(null, e.Message);
            }
        }

        [ExcludeFromCodeCoverage]
        public async Task<string> UpdateFamilyParameters(string parametersJson, string typeName = null)
        {
            try
            {
                // typeName defaults to null and is passed through as is, so the core decides what
                // a null type name means.
                await _revitAddinCore.UpdateFamilyParameters(parametersJson, typeName);
                return ConvertToJsonString(new Result(true, null));
            }
            catch (Exception e)
            {
                Logger.Error("Error in UpdateFamilyParameters: " + e.Message, e);
                return ConvertToJsonString(new Result(false, e.Message));
            }
        }

        [ExcludeFromCodeCoverage]
        public async Task<string> GetAllFamilyTypesWithParameters(string parameterNamesJson)
        {
            try
            {
                // The core's data becomes the Result value. On failure the value is null and the
                // message is filled.
                var data = await _revitAddinCore.GetAllFamilyTypesWithParameters(parameterNamesJson);
                return ConvertToJsonString(new Result(data, null));
            }
            catch (Exception e)
            {
                Logger.Error("Error in GetAllFamilyTypesWithParameters()", e);
                return ConvertToJsonString(new Result(null, e.Message));
            }
        }

        [ExcludeFromCodeCoverage]
        public async Task<string> CreateNewFamilyType(string typeName, string parametersJson)
        {
            try
            {
                // Like the other async family operations, this reports true or false with a
                // message as a JSON string.
                await _revitAddinCore.CreateNewFamilyType(typeName, parametersJson);
                return ConvertToJsonString(new Result(true, null));
            }
            catch (Exception e)
            {
                Logger.Error("Error in CreateNewFamilyType: " + e.Message, e);
                return ConvertToJsonString(new Result(false, e.Message));
            }
        }        
        
        [ExcludeFromCodeCoverage]
        public Result SaveToFileUsingDialog(
            string content,
            string fileName,
            string fileLocation,
            string filter,
            string title,
            bool skipDialog)
        {
            // The core's result type supplies its own ToResult conversion.
            var result = _revitAddinCore.SaveToFileUsingDialog(content, fileName, fileLocation, filter, title, skipDialog);
            return result.ToResult();
        }

        [ExcludeFromCodeCoverage]
        public Result ReadFromFileUsingDialog(
            string fileName,
            string fileLocation,
            string filter,
            string title,
            bool skipDialog)
        {
            // Reading uses the same dialog arguments and conversion as saving, minus the content.
            var result = _revitAddinCore.ReadFromFileUsingDialog(fileName, fileLocation, filter, title, skipDialog);
            return result.ToResult();
        }
        
        /// <summary>
        /// Uses camelCase property names, so a property named ErrorMessage is written as
        /// errorMessage. The settings object is built fresh on each call.
        /// </summary>
        private string ConvertToJsonString<T>(T data)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(data, new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });
        }

        public void LogToFile(string message, LogLevel logLevel)
        {
            _javaScriptApiCommon.LogToFile(message, logLevel);
        }

        public Result GetRevitActiveDocumentInfo()
        {
            // Failures become a Result with a null value and the message, in the same way as
            // GetRevitProjectInfo.
            try
            {
                return new Result(_revitAddinCore.GetActiveDocumentInfo());
            }
            catch (Exception e)
            {
                Logger.Error("Error in GetRevitProjectInfo()", e);
                return new Result(null, e.Message);
            }
        }
    }
}
