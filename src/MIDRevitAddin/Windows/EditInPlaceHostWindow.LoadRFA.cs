using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using MID.RevitAddin.Common.IdlingEvent;

namespace MIDRevitAddin.Windows
{
    internal partial class EditInPlaceHostWindow
    {
        /// <summary>
        /// Loads the RFA chosen in the Replace window (V1 metadata) as an edit request for the instances being edited;
        /// Revit runs it in its next idle time.
        /// </summary>
        public void LoadRFAData(string rfaFilePath, string familyName, string category, string tenancyId, string contentId,
            string variantId, Dictionary<string, string> parameter, int productReleaseNumber, string modelState, string inputParameters,
            string folderUrn, string targetTenancyId, string engineVersion = null)
        {
            // The instances are resolved when this is called, from the ids and document set at
            // that moment, not when Revit runs the request.
            MakeRequest(RequestType.EditRFAFamilyInstance, new Dictionary<string, object>
            {
                { "familyInstances", GetFamilyInstancesForEdit() },
                { "rfaFilePath", rfaFilePath },
                { "familyName", familyName },
                { "category", category },
                { "tenancyId", tenancyId },
                { "contentId", contentId },
                { "variantId", variantId },
                { "engineVersion", engineVersion },
                { "release", productReleaseNumber },
                { "modelState", modelState },
                { "inputParameters", inputParameters },
                { "folderUrn", folderUrn },
                { "targetTenancyId", targetTenancyId },
                { "parameter", parameter }
            });
        }

        /// <summary>
        /// Loads the RFA chosen in the Replace window (V2 metadata) as an edit request for the instances being edited.
        /// </summary>
        public void LoadRFADataV2(string rfaFilePath, string familyName, string category, int metadataVersion,
            string accessType, string accessId, string publisherAccessType, string publisherAccessId, string publisherName,
            string productId, string releaseId, string variantId, string productName, int releaseNumber,
            string releaseCreationDate, string variantCreationDate, string assemblyName, string authoringApp,
            string authoringAppVersion, string revitVersion, bool isConfigurable, string representation,
            string inputsBase64Encoded, string thumbnail, string behavior, Dictionary<string, string> parameter)
        {
            // Same request type as the V1 load; only the keys differ, so whatever reads the
            // request must tell them apart by their keys.
            MakeRequest(RequestType.EditRFAFamilyInstance, new Dictionary<string, object>
            {
                { "familyInstances", GetFamilyInstancesForEdit() },
                { "rfaFilePath", rfaFilePath },
                { "familyName", familyName },
                { "category", category },
                { "metadataVersion", metadataVersion },
                { "accessType", accessType },
                { "accessId", accessId },
                { "publisherAccessType", publisherAccessType },
                { "publisherAccessId", publisherAccessId },
                { "publisherName", publisherName },
                { "productId", productId },
                { "releaseId", releaseId },
                { "variantId", variantId },
                { "productName", productName },
                { "releaseNumber", releaseNumber },
                { "releaseCreationDate", releaseCreationDate },
                { "variantCreationDate", variantCreationDate },
                { "assemblyName", assemblyName },
                { "authoringApp", authoringApp },
                { "authoringAppVersion", authoringAppVersion },
                { "revitVersion", revitVersion },
                { "isConfigurable", isConfigurable },
                { "representation", representation },
                { "inputsBase64Encoded", inputsBase64Encoded },
                { "thumbnail", thumbnail },
                { "behavior", behavior },
                { "parameter", parameter }
            });
        }

        /// <summary>Brings the Replace window to the front.</summary>
        public void Activate()
        {
            // Does nothing when the window was never shown or has been disposed.
            browserHostWindow?.Activate();
        }

        private List<FamilyInstance> GetFamilyInstancesForEdit()
        {
            // With no edit target the request carries an empty list rather than null.
            if (DocumentForEdit == null || ElementIdsForEdit == null)
            {
                return new List<FamilyInstance>();
            }

            // Ids of deleted elements (GetElement gives null) and elements that are not family
            // instances are dropped by OfType.
            return ElementIdsForEdit.Select(id => DocumentForEdit.GetElement(id)).OfType<FamilyInstance>().ToList();
        }
    }
}
