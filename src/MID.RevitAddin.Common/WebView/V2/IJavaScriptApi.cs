using System.Threading.Tasks;
using MID.AddIn.Common.WebView2;

namespace MID.RevitAddin.Common.WebView.V2;

/// <summary>
/// Defines the WebView2 JavaScript bridge contract: C#-implemented methods that the
/// embedded web app may invoke from JavaScript.
/// </summary>
public interface IJavaScriptApi
{
    /// <summary>Closes the embedded browser window.</summary>
    void CloseBrowser();

    /// <summary>Returns the current OAuth2 authentication token as a JSON string.</summary>
    string GetOAuth2Token();

    /// <summary>Returns the name of the running environment.</summary>
    string GetEnvironment();

    /// <summary>Returns the currently configured DC API base URL.</summary>
    string GetDcApiUrl();

    /// <summary>Returns the currently configured IND API base URL.</summary>
    string GetIndApiUrl();

    /// <summary>
    /// Inserts an RFA family file from the given signed URL into the active project.
    /// </summary>
    Task InsertRFA(string tenancyId, string contentId, string variantId, string signedUrl, string familyName, string category, string engineVersion, int productReleaseNumber, string modelState, string inputParameters, string sourceFolderUrn, string targetTenancyId);

    /// <summary>
    /// Inserts an RFA family file into the active project using the V2 metadata,
    /// passed as JSON instead of positional parameters.
    /// </summary>
    Task InsertRFAV2(string metadataJson);

    /// <summary>
    /// Inserts a BCD file described by the V2 metadata JSON into the active project.
    /// </summary>
    Task InsertRFAFromBCDAsyncV2(string metadataJson, bool shouldReplaceExistingRFA);

    /// <summary>
    /// Inserts a Building Component Definition (BCD) file from the given signed URL into the active project.
    /// </summary>
    Task InsertRFAFromBCDAsync(string tenancyId, string contentId, string variantId, string signedBCDUrl, string familyName, string category, string engineVersion, int productReleaseNumber, string modelState, string inputParameters, string sourceFolderUrn, string targetTenancyId, bool shouldReplaceExistingRFA);

    /// <summary>
    /// Edits an existing instance in the project using the RFA family file from the given signed URL.
    /// </summary>
    Task EditInstance(string tenancyId, string contentId, string variantId, string signedUrl, string familyName, string category, string engineVersion, int productReleaseNumber, string modelState, string inputParameters, string sourceFolderUrn, string targetTenancyId);

    /// <summary>
    /// V2 version of EditInstance using decomposed metadata fields.
    /// </summary>
    Task EditInstanceV2(int metadataVersion, string accessType, string accessId, string publisherAccessType, string publisherAccessId, string publisherName, string productId, string releaseId, string variantId, string productName, int releaseNumber, string releaseCreationDate, string variantCreationDate, string assemblyName, string authoringApp, string authoringAppVersion, string revitVersion, bool isConfigurable, string representation, string inputsBase64Encoded, string thumbnail, string behavior, string familyName, string category, string signedUrl);

    /// <summary>
    /// Downloads the file at <paramref name="url"/>.
    /// </summary>
    Result DownloadFileFromUrl(string url);

    /// <summary>
    /// Downloads the file at <paramref name="url"/> using the provided <paramref name="fileName"/>.
    /// </summary>
    Result DownloadFileFromUrlWithName(string url, string fileName);

    /// <summary>
    /// Returns the content of the file at <paramref name="filePath"/> as a base64-encoded string.
    /// </summary>
    Result FileToBase64String(string filePath);

    /// <summary>Returns the locally cached entry for <paramref name="key"/>.</summary>
    string GetLocallyCached(string key);

    /// <summary>Downloads a signed URL to the local cache under <paramref name="key"/>.</summary>
    void DownloadFileToLocalCache(string key, string signedUrl, string fileName, string type, string metaDataJson);

    /// <summary>Writes a record to the local cache without downloading a file.</summary>
    void WriteToCache(string key, string type, string metaDataJson);

    /// <summary>Returns the assembly version as a string.</summary>
    string GetAssemblyVersion();

    /// <summary>Opens the supplied URL externally.</summary>
    Result OpenExternalUrl(string url);

    /// <summary>Returns the URL of the latest installer.</summary>
    Result GetLatestInstallerUrl();

    /// <summary>Returns the application version number as a string.</summary>
    string GetApplicationVersionNumber();

    /// <summary>Loads the web app into the browser window.</summary>
    void LoadWebApp();

    /// <summary>Returns the metadata of the selected instance as a string.</summary>
    string GetSelectedRFAInstance();

    /// <summary>Returns the category and family name of the selected item as a string.</summary>
    string GetSelectedRFACategoryAndFamily();

    /// <summary>Returns the data of all add-in instances in the project as a string.</summary>
    string GetAllMIDInstancesData();

    /// <summary>Returns all family instances matching <paramref name="familyName"/>.</summary>
    string GetAllFamilyInstances(string familyName);

    /// <summary>Returns the family matching <paramref name="familyName"/>.</summary>
    string GetFamilyByName(string familyName);

    /// <summary>Writes a log message.</summary>
    void LogToFile(string message, MID.AddIn.Common.Logger.LogLevel logLevel);

    /// <summary>Resizes the window to the given dimensions.</summary>
    void ResizeWindow(int width, int height);

    /// <summary>Selects the element identified by <paramref name="elementId"/> and edits it.</summary>
    Result SelectAndEditMidInstance(string elementId);

    /// <summary>Returns whether an edit dialog is currently open.</summary>
    Result IsEditDialogOpen();

    /// <summary>Returns project-level information from the active document.</summary>
    Result GetRevitProjectInfo();

    /// <summary>Returns the details of the Content Catalog inserted instance.</summary>
    Result GetContentCatalogInsertedInstanceDetails();

    /// <summary>Clears the Content Catalog inserted instance details.</summary>
    void DeleteContentCatalogInsertedInstanceDetails();

    /// <summary>Returns information about the active document.</summary>
    Result GetRevitActiveDocumentInfo();

    /// <summary>Returns family-specific data for the active document.</summary>
    Result GetRevitFamilyData();

    /// <summary>Persists the provided FamilyRules JSON into the current document.</summary>
    Task<string> WriteFamilyRulesData(string familyRulesJson);

    /// <summary>Returns the FamilyRules data persisted in the current document.</summary>
    Result ReadFamilyRulesData();

    /// <summary>Updates family parameters in the current project, optionally for the type named <paramref name="typeName"/>.</summary>
    Task<string> UpdateFamilyParameters(string parametersJson, string? typeName = null);

    /// <summary>Returns all family types with the specified parameter values from the current project.</summary>
    Task<string> GetAllFamilyTypesWithParameters(string parameterNamesJson);

    /// <summary>Creates a new family type in the current project with the specified parameter values.</summary>
    Task<string> CreateNewFamilyType(string typeName, string parametersJson);

    /// <summary>Saves <paramref name="content"/> to a file, optionally through a save dialog.</summary>
    Result SaveToFileUsingDialog(string content, string fileName, string fileLocation, string filter, string title, bool skipDialog);

    /// <summary>Reads a file, optionally chosen through an open dialog.</summary>
    Result ReadFromFileUsingDialog(string fileName, string fileLocation, string filter, string title, bool skipDialog);
}
