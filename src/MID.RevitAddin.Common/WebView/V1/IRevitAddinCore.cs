/*
 * Contract for host-side operations: the optional host window, token, environment and staging
 * flag, placing or editing a family instance from a local .rfa path, version strings and instance
 * data queries.
 */
namespace MID.RevitAddin.Common.WebView.V1
{
    public interface IRevitAddinCore
    {
        /// <summary>
        /// This is nullable, so callers must handle having no host window.
        /// </summary>
        IBrowserHostWindow? HostWindow { get; }

        string GetOAuth2Token();

        string GetEnvironment();

        bool IsUsingStagingServer();

        void PlaceRevitFamilyToProject(string rfaFilePath, string familyName, string category, string tenancyId,
            string contentId, string variantId, string engineVersion, int productReleaseNumber, string modelState,
            string inputparameters, string folderUrn, string targetTenancyId);

        void EditInstanceInTheProject(string rfaFilePath, string familyName, string category, string tenancyId,
            string contentId, string variantId, string engineVersion, int productReleaseNumber, string modelState,
            string inputParameters, string folderUrn, string targetTenancyId);

        string GetAssemblyVersion();
        string GetApplicationVersionNumber();

        string GetSelectedRFAInstance();

        string GetAllMIDInstancesData();
    }
}
