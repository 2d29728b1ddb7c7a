using System;
using System.Threading.Tasks;
using MID.AddIn.Common;
using MID.RevitAddin.Common.DTO;

namespace MID.RevitAddin.Common.WebView.V2;

/// <summary>
/// Defines the host methods that the WebView2 browser windows consume from the add-in.
/// </summary>
public interface IRevitAddinCore
{
    /// <summary>Returns the active host window.</summary>
    IBrowserHostWindow HostWindow { get; }

    /// <summary>Returns the current OAuth2 authentication token as a JSON string.</summary>
    string GetOAuth2Token();

    /// <summary>Returns the name of the running environment.</summary>
    string GetEnvironment();

    /// <summary>Returns true when the host is configured to use the staging server.</summary>
    bool IsUsingStagingServer();

    /// <summary>BCD insertion entry point.</summary>
    Task InsertRFAFromBCDAsync(
        string tenancyId, string contentId, string variantId,
        string signedBCDUrl, string familyName,
        string category, string engineVersion, int productReleaseNumber,
        string modelState, string inputParameters,
        string sourceFolderUrn, string targetTenancyId,
        bool shouldReplaceExistingRFA, DateTime startTime);

    /// <summary>V2 BCD insertion entry point using the V2 metadata DTO.</summary>
    Task InsertRFAFromBCDAsyncV2(
        InsertRFAMetadataV2 metadata,
        bool shouldReplaceExistingRFA,
        DateTime startTime);

    /// <summary>Places the RFA file at <paramref name="rfaFilePath"/> into the active project.</summary>
    Task PlaceRevitFamilyToProject(
        string rfaFilePath,
        string familyName,
        string category,
        string tenancyId,
        string contentId,
        string variantId,
        string engineVersion,
        int productReleaseNumber,
        string modelState,
        string inputParameters,
        string folderUrn,
        string targetTenancyId);

    /// <summary>V2 variant of <see cref="PlaceRevitFamilyToProject"/>.</summary>
    Task PlaceRevitFamilyToProjectV2(
        string rfaFilePath,
        InsertRFAMetadataV2 metadata);

    /// <summary>Edits the instance in the active project using the RFA file at <paramref name="rfaFilePath"/>.</summary>
    Task EditInstanceInTheProject(
        string rfaFilePath,
        string familyName,
        string category,
        string tenancyId,
        string contentId,
        string variantId,
        string engineVersion,
        int productReleaseNumber,
        string modelState,
        string inputParameters,
        string folderUrn,
        string targetTenancyId);

    /// <summary>V2 variant of <see cref="EditInstanceInTheProject"/> using decomposed metadata fields.</summary>
    Task EditInstanceInTheProjectV2(
        string rfaFilePath,
        string familyName,
        string category,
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
        string behavior);

    /// <summary>Returns the assembly version as a string.</summary>
    string GetAssemblyVersion();

    /// <summary>Returns the application version number as a string.</summary>
    string GetApplicationVersionNumber();

    /// <summary>Returns the metadata of the selected instance as a string.</summary>
    string GetSelectedRFAInstance();

    /// <summary>Returns the category and family name of the selected element as a string.</summary>
    string GetSelectedRFACategoryAndFamily();

    /// <summary>Returns the data of all add-in instances in the current project as a string.</summary>
    string GetAllMIDInstancesData();

    /// <summary>Returns all family instances matching <paramref name="familyName"/> as a string.</summary>
    string GetAllFamilyInstances(string familyName);

    /// <summary>Returns the family matching <paramref name="familyName"/> as a string.</summary>
    string GetFamilyByName(string familyName);

    /// <summary>Selects the element identified by <paramref name="elementId"/> and edits it.</summary>
    void SelectAndEditMidInstance(string elementId);

    /// <summary>Returns true when an edit dialog is currently open.</summary>
    bool IsEditDialogOpen();

    /// <summary>Returns project-level information as a string.</summary>
    string GetRevitProjectInfo();

    /// <summary>Returns information about the active document as a string.</summary>
    string GetActiveDocumentInfo();

    /// <summary>Returns family-specific data as a string.</summary>
    string GetRevitFamilyData();

    /// <summary>Persists the provided FamilyRules JSON into the current document.</summary>
    Task WriteFamilyRulesData(string familyRulesJson);

    /// <summary>Returns the FamilyRules data persisted in the current document.</summary>
    string ReadFamilyRulesData();

    /// <summary>Updates family parameters in the current project, optionally for the type named <paramref name="typeName"/>.</summary>
    Task UpdateFamilyParameters(string parametersJson, string? typeName = null);

    /// <summary>Gets all family types with the specified parameter values from the current project.</summary>
    Task<string> GetAllFamilyTypesWithParameters(string parameterNamesJson);

    /// <summary>Creates a new family type in the current project with the specified parameter values.</summary>
    Task CreateNewFamilyType(string typeName, string parametersJson);

    /// <summary>Saves <paramref name="content"/> to a file, optionally through a save dialog.</summary>
    Result<SaveToFileDto> SaveToFileUsingDialog(string content, string fileName, string fileLocation, string filter, string title, bool skipDialog);

    /// <summary>Reads a file, optionally chosen through an open dialog.</summary>
    Result<ReadFromFileDto> ReadFromFileUsingDialog(string fileName, string fileLocation, string filter, string title, bool skipDialog);
}
