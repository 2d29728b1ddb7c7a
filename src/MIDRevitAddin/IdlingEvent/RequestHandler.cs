/*
 * Dispatches an IRequest to routines that place or update family instances from RFA files. Execute
 * takes the request type once and calls one of four routines: two start from an RFA path already
 * on disk, and two first build the RFA from BCD data through BCDToRFAConverter. Each routine then
 * chooses between two PlaceRFACommand call shapes: the tenancy form when a tenancyId is present,
 * otherwise the V2 form with publisher, release and access metadata. Every form receives
 * HandleRFAFilePathChange, which rewrites the RFA file path stored in the Revit cache database.
 */
using System;
using System.Linq;
using Autodesk.Revit.UI;
using MID.AddIn.Common.Logger;
using MID.RevitAddin.Common.DTO;
using MID.RevitAddin.Common.IdlingEvent;
using MIDAddins.CacheDBUtils;
using MIDRevitAddin.Utils;


namespace MIDRevitAddin.IdlingEvent
{
    /// <summary>
    /// Holds no state; every input is read from the request by string key through
    /// GetRequestDataItem.
    /// </summary>
    public static class RequestHandler
    {
        /// <summary>
        /// A null request is ignored. Take is called once and its value chooses the routine; a type
        /// not listed in the switch does nothing.
        /// </summary>
        public static void Execute(IRequest request, UIApplication uiApp)
        {
            if (request == null)
            {
                return;
            }

            var requestType = request.Take();
            switch (requestType)
            {
                case RequestType.None:
                    {
                        return;
                    }
                case RequestType.PlaceRFAFamilyInstance:
                    {
                        PlaceFamilyInstance(request, uiApp);
                        break;
                    }
                case RequestType.EditRFAFamilyInstance:
                    {
                        EditFamilyInstance(request, uiApp);
                        break;
                    }
                case RequestType.PlaceRFAFamilyInstanceFromBCD:
                    {
                        PlaceRFAFamilyInstanceFromBCD(request, uiApp);
                        break;
                    }
                case RequestType.EditRFAFamilyInstanceFromBCD:
                    {
                        EditRFAFamilyInstanceFromBCD(request, uiApp);
                        break;
                    }
            }
        }

        /// <summary>
        /// Places a new instance from an RFA file already on disk. If the rfaFilePath item is null
        /// or no file exists there, File.Exists returns false and only the start and end log lines
        /// are written.
        /// </summary>
        private static void PlaceFamilyInstance(IRequest request, UIApplication uiApp)
        {
            Logger.Info("Start PlaceFamilyInstance");

            var rfaFilePath = request.GetRequestDataItem<string>("rfaFilePath");
            if (System.IO.File.Exists(rfaFilePath))
            {
                var placeRFACommand = new PlaceRFACommand();
                var tenancyId = request.GetRequestDataItem<string>("tenancyId");
                // A non-empty tenancyId selects the tenancy form. A null or empty one selects the
                // V2 form below, which reads a different set of keys such as metadataVersion and
                // the publisher fields.
                if (!string.IsNullOrEmpty(tenancyId))
                {
                    // Loads the family and returns the symbol to place. HandleRFAFilePathChange is
                    // passed as the callback that updates the cached RFA path.
                    var familySymbol = placeRFACommand.AddFamilySymbol(uiApp,
                        rfaFilePath,
                        request.GetRequestDataItem<string>("familyName"),
                        request.GetRequestDataItem<string>("category"),
                        tenancyId,
                        request.GetRequestDataItem<string>("contentId"),
                        request.GetRequestDataItem<string>("variantId"),
                        HandleRFAFilePathChange,
                        request.GetRequestDataItem<string>("engineVersion"),
                        request.GetRequestDataItem<int>("release"),
                        request.GetRequestDataItem<string>("modelState"),
                        request.GetRequestDataItem<string>("inputParameters"),
                        request.GetRequestDataItem<string>("folderUrn"),
                        request.GetRequestDataItem<string>("targetTenancyId"));

                    placeRFACommand.PlaceFamilyInstance(uiApp, familySymbol);
                }
                else
                {

                    // In the V2 form, metadataVersion and releaseNumber are read as int values and
                    // isConfigurable as a bool. The analyticsMetadata item is read as an
                    // InsertRFAMetadataV2 object.
                    var familySymbol = placeRFACommand.AddFamilySymbolV2(uiApp,
                       rfaFilePath,
                       request.GetRequestDataItem<string>("familyName"),
                       request.GetRequestDataItem<string>("category"),
                       request.GetRequestDataItem<int>("metadataVersion"),
                       request.GetRequestDataItem<string>("accessType"),
                       request.GetRequestDataItem<string>("accessId"),
                       request.GetRequestDataItem<string>("publisherAccessType"),
                       request.GetRequestDataItem<string>("publisherAccessId"),
                       request.GetRequestDataItem<string>("publisherName"),
                       request.GetRequestDataItem<string>("productId"),
                       request.GetRequestDataItem<string>("releaseId"),
                       request.GetRequestDataItem<string>("variantId"),
                       request.GetRequestDataItem<string>("productName"),
                       request.GetRequestDataItem<int>("releaseNumber"),
                       request.GetRequestDataItem<string>("releaseCreationDate"),
                       request.GetRequestDataItem<string>("variantCreationDate"),
                       request.GetRequestDataItem<string>("assemblyName"),
                       request.GetRequestDataItem<string>("authoringApp"),
                       request.GetRequestDataItem<string>("authoringAppVersion"),
                       request.GetRequestDataItem<string>("revitVersion"),
                       request.GetRequestDataItem<bool>("isConfigurable"),
                       request.GetRequestDataItem<string>("representation"),
                       request.GetRequestDataItem<string>("inputsBase64Encoded"),
                       request.GetRequestDataItem<string>("thumbnail"),
                       request.GetRequestDataItem<string>("behavior"),
                       HandleRFAFilePathChange,
                       request.GetRequestDataItem<InsertRFAMetadataV2>("analyticsMetadata"));

                    placeRFACommand.PlaceFamilyInstance(uiApp, familySymbol);
                }
            }

            // Logged whether or not the file existed, so a Start/End pair with nothing between
            // them marks a skipped request.
            Logger.Info("End PlaceFamilyInstance");
        }

        /// <summary>
        /// Updates existing instances from an RFA on disk; the instances to change come from the
        /// familyInstances item as a list of Revit FamilyInstance objects. It uses the same file
        /// check and tenancy split as placement, but no symbol is returned to place.
        /// </summary>
        private static void EditFamilyInstance(IRequest request, UIApplication uiApp)
        {
            Logger.Info("Start EditFamilyInstance");
            var rfaFilePath = request.GetRequestDataItem<string>("rfaFilePath");
            if (System.IO.File.Exists(rfaFilePath))
            {
                var placeRFACommand = new PlaceRFACommand();
                var tenancyId = request.GetRequestDataItem<string>("tenancyId");
                if (!string.IsNullOrEmpty(tenancyId))
                {

                    // The instance list is read with the fully qualified List<FamilyInstance>
                    // type. Apart from that list, the tenancy edit call takes the same keys as
                    // tenancy placement.
                    placeRFACommand.EditFamilyInstance(uiApp, request.GetRequestDataItem<System.Collections.Generic.List<Autodesk.Revit.DB.FamilyInstance>>("familyInstances"), 
                        rfaFilePath,
                        request.GetRequestDataItem<string>("familyName"),
                        request.GetRequestDataItem<string>("category"),
                        tenancyId,
                        request.GetRequestDataItem<string>("contentId"),
                        request.GetRequestDataItem<string>("variantId"),
                        HandleRFAFilePathChange,
                        request.GetRequestDataItem<string>("engineVersion"),
                        request.GetRequestDataItem<int>("release"),
                        request.GetRequestDataItem<string>("modelState"),
                        request.GetRequestDataItem<string>("inputParameters"),
                        request.GetRequestDataItem<string>("folderUrn"),
                        request.GetRequestDataItem<string>("targetTenancyId"));
                }
                else
                {
                   // The V2 edit call takes the same keys as V2 placement except
                   // analyticsMetadata, which is not read here.
                   placeRFACommand.EditFamilyInstanceV2(uiApp, request.GetRequestDataItem<System.Collections.Generic.List<Autodesk.Revit.DB.FamilyInstance>>("familyInstances"),
                        rfaFilePath,
                        request.GetRequestDataItem<string>("familyName"),
                        request.GetRequestDataItem<string>("category"),
                        request.GetRequestDataItem<int>("metadataVersion"),
                        request.GetRequestDataItem<string>("accessType"),
                        request.GetRequestDataItem<string>("accessId"),
                        request.GetRequestDataItem<string>("publisherAccessType"),
                        request.GetRequestDataItem<string>("publisherAccessId"),
                        request.GetRequestDataItem<string>("publisherName"),
                        request.GetRequestDataItem<string>("productId"),
                        request.GetRequestDataItem<string>("releaseId"),
                        request.GetRequestDataItem<string>("variantId"),
                        request.GetRequestDataItem<string>("productName"),
                        request.GetRequestDataItem<int>("releaseNumber"),
                        request.GetRequestDataItem<string>("releaseCreationDate"),
                        request.GetRequestDataItem<string>("variantCreationDate"),
                        request.GetRequestDataItem<string>("assemblyName"),
                        request.GetRequestDataItem<string>("authoringApp"),
                        request.GetRequestDataItem<string>("authoringAppVersion"),
                        request.GetRequestDataItem<string>("revitVersion"),
                        request.GetRequestDataItem<bool>("isConfigurable"),
                        request.GetRequestDataItem<string>("representation"),
                        request.GetRequestDataItem<string>("inputsBase64Encoded"),
                        request.GetRequestDataItem<string>("thumbnail"),
                        request.GetRequestDataItem<string>("behavior"),
                        HandleRFAFilePathChange);
                }
            }
            Logger.Info("End EditFamilyInstance");
        }

        /// <summary>
        /// Builds an RFA from BCD data and places it. The model state follows the tenancy split:
        /// with a tenancyId it is the modelState item; without one it is the representation item,
        /// or an empty string when that item is null.
        /// </summary>
        private static void PlaceRFAFamilyInstanceFromBCD(IRequest request, UIApplication uiApp)
        {
            Logger.Info("Start PlaceRFAFamilyInstanceFromBCD");
            var variantId = request.GetRequestDataItem<string>("variantId");
            var familyName = request.GetRequestDataItem<string>("familyName");
            var modelState = string.Empty;
            var tenancyId = request.GetRequestDataItem<string>("tenancyId");
            if (!string.IsNullOrEmpty(tenancyId))
            {
                modelState = request.GetRequestDataItem<string>("modelState");
            }
            else
            {
                modelState = request.GetRequestDataItem<string>("representation") ?? string.Empty;
            }

            // The converter receives the signed BCD URL and a start time from the request. A null
            // return, or a path with no file, ends the routine with only log lines.
            var rfaFilePath = BCDToRFAConverter.GenerateRFAFromBCD(uiApp, variantId, familyName, modelState, request.GetRequestDataItem<string>("signedBCDUrl"), request.GetRequestDataItem<DateTime>("startTime"));
            if (rfaFilePath != null && System.IO.File.Exists(rfaFilePath))
            {
                var placeRFACommand = new PlaceRFACommand();
               
                // tenancyId was read once above and drives both the model-state choice and this
                // branch, so the two always agree.
                if (!string.IsNullOrEmpty(tenancyId))
                {
                    // Here familyName, variantId and the computed modelState are the local values,
                    // not fresh reads from the request.
                    var familySymbol = placeRFACommand.AddFamilySymbol(uiApp,
                        rfaFilePath,
                        familyName,
                        request.GetRequestDataItem<string>("category"),
                        tenancyId,
                        request.GetRequestDataItem<string>("contentId"),
                        variantId,
                        HandleRFAFilePathChange,
                        request.GetRequestDataItem<string>("engineVersion"),
                        request.GetRequestDataItem<int>("release"),
                        modelState,
                        request.GetRequestDataItem<string>("inputParameters"),
                        request.GetRequestDataItem<string>("folderUrn"),
                        request.GetRequestDataItem<string>("targetTenancyId"));

                    placeRFACommand.PlaceFamilyInstance(uiApp, familySymbol);
                }
                else
                {

                    // The V2 call reads variantId and representation again from the request.
                    // Representation is passed as read, without the empty-string fallback used for
                    // the converter.
                    var familySymbol = placeRFACommand.AddFamilySymbolV2(uiApp,
                       rfaFilePath,
                       familyName,
                       request.GetRequestDataItem<string>("category"),
                       request.GetRequestDataItem<int>("metadataVersion"),
                       request.GetRequestDataItem<string>("accessType"),
                       request.GetRequestDataItem<string>("accessId"),
                       request.GetRequestDataItem<string>("publisherAccessType"),
                       request.GetRequestDataItem<string>("publisherAccessId"),
                       request.GetRequestDataItem<string>("publisherName"),
                       request.GetRequestDataItem<string>("productId"),
                       request.GetRequestDataItem<string>("releaseId"),
                       request.GetRequestDataItem<string>("variantId"),
                       request.GetRequestDataItem<string>("productName"),
                       request.GetRequestDataItem<int>("releaseNumber"),
                       request.GetRequestDataItem<string>("releaseCreationDate"),
                       request.GetRequestDataItem<string>("variantCreationDate"),
                       request.GetRequestDataItem<string>("assemblyName"),
                       request.GetRequestDataItem<string>("authoringApp"),
                       request.GetRequestDataItem<string>("authoringAppVersion"),
                       request.GetRequestDataItem<string>("revitVersion"),
                       request.GetRequestDataItem<bool>("isConfigurable"),
                       request.GetRequestDataItem<string>("representation"),
                       request.GetRequestDataItem<string>("inputsBase64Encoded"),
                       request.GetRequestDataItem<string>("thumbnail"),
                       request.GetRequestDataItem<string>("behavior"),
                       HandleRFAFilePathChange,
                       request.GetRequestDataItem<InsertRFAMetadataV2>("analyticsMetadata"));

                    placeRFACommand.PlaceFamilyInstance(uiApp, familySymbol);
                }
            }

            Logger.Info("End PlaceRFAFamilyInstanceFromBCD");
        }

        /// <summary>
        /// Edit counterpart of PlaceRFAFamilyInstanceFromBCD: it makes the same model-state choice
        /// and generates the RFA the same way, then passes the familyInstances list to the edit
        /// call instead of placing a symbol.
        /// </summary>
        private static void EditRFAFamilyInstanceFromBCD(IRequest request, UIApplication uiApp)
        {
            Logger.Info("Start EditRFAFamilyInstanceFromBCD");
            var variantId = request.GetRequestDataItem<string>("variantId");
            var familyName = request.GetRequestDataItem<string>("familyName");
            var modelState = string.Empty;
            var tenancyId = request.GetRequestDataItem<string>("tenancyId");
            if (!string.IsNullOrEmpty(tenancyId))
            {
                modelState = request.GetRequestDataItem<string>("modelState");
            }
            else
            {
                modelState = request.GetRequestDataItem<string>("representation") ?? string.Empty;
            }
            var rfaFilePath = BCDToRFAConverter.GenerateRFAFromBCD(uiApp, variantId, familyName, modelState, request.GetRequestDataItem<string>("signedBCDUrl"), request.GetRequestDataItem<DateTime>("startTime"));
            // For example, with tenancyId empty and representation null, modelState is an empty
            // string for the converter; if the converter returns null, nothing is edited.
            if (rfaFilePath != null
                && System.IO.File.Exists(rfaFilePath))
            {
                var placeRFACommand = new PlaceRFACommand();
                if (!string.IsNullOrEmpty(tenancyId))
                {
                    placeRFACommand.EditFamilyInstance(uiApp, request.GetRequestDataItem<System.Collections.Generic.List<Autodesk.Revit.DB.FamilyInstance>>("familyInstances"),
                        rfaFilePath,
                        familyName,
                        request.GetRequestDataItem<string>("category"),
                        tenancyId,
                        request.GetRequestDataItem<string>("contentId"),
                        variantId,
                        HandleRFAFilePathChange,
                        request.GetRequestDataItem<string>("engineVersion"),
                        request.GetRequestDataItem<int>("release"),
                        modelState,
                        request.GetRequestDataItem<string>("inputParameters"),
                        request.GetRequestDataItem<string>("folderUrn"),
                        request.GetRequestDataItem<string>("targetTenancyId"));
                }
                else
                {
                    // No analyticsMetadata is passed in the V2 edit form.
                    placeRFACommand.EditFamilyInstanceV2(uiApp, request.GetRequestDataItem<System.Collections.Generic.List<Autodesk.Revit.DB.FamilyInstance>>("familyInstances"),
                        rfaFilePath,
                        familyName,
                        request.GetRequestDataItem<string>("category"),
                        request.GetRequestDataItem<int>("metadataVersion"),
                        request.GetRequestDataItem<string>("accessType"),
                        request.GetRequestDataItem<string>("accessId"),
                        request.GetRequestDataItem<string>("publisherAccessType"),
                        request.GetRequestDataItem<string>("publisherAccessId"),
                        request.GetRequestDataItem<string>("publisherName"),
                        request.GetRequestDataItem<string>("productId"),
                        request.GetRequestDataItem<string>("releaseId"),
                        request.GetRequestDataItem<string>("variantId"),
                        request.GetRequestDataItem<string>("productName"),
                        request.GetRequestDataItem<int>("releaseNumber"),
                        request.GetRequestDataItem<string>("releaseCreationDate"),
                        request.GetRequestDataItem<string>("variantCreationDate"),
                        request.GetRequestDataItem<string>("assemblyName"),
                        request.GetRequestDataItem<string>("authoringApp"),
                        request.GetRequestDataItem<string>("authoringAppVersion"),
                        request.GetRequestDataItem<string>("revitVersion"),
                        request.GetRequestDataItem<bool>("isConfigurable"),
                        request.GetRequestDataItem<string>("representation"),
                        request.GetRequestDataItem<string>("inputsBase64Encoded"),
                        request.GetRequestDataItem<string>("thumbnail"),
                        request.GetRequestDataItem<string>("behavior"),
                        HandleRFAFilePathChange);
                }
            }

            Logger.Info("End EditRFAFamilyInstanceFromBCD");
        }

        /// <summary>
        /// Callback given to every PlaceRFACommand call. It opens the cache database for the
        /// running Revit version, takes the first entry under key whose Type is "RFA" and whose
        /// Modelstate equals modelState, and rewrites its FilePath. For example, with entries
        /// RFA/Coarse and RFA/Fine and modelState "Fine", the second entry is updated; with
        /// "Medium" nothing matches and the cache is left unchanged.
        /// </summary>
        static void HandleRFAFilePathChange(string key, string newFilePath, string modelState)
        {
            // A cache object is created on each call from the version number that MidApplication
            // reports.
            var midCache = CacheFactory.CreateRevitCacheDB(MidApplication.Instance.GetApplicationVersionNumber());
            var metadata = midCache.Get(key).FirstOrDefault(x => x.Type == "RFA"
            && x.Modelstate == modelState);
            if (metadata != null)
            {
                metadata.FilePath = newFilePath;
                // Saves the changed entry back under the same key and type. Only the first match
                // is updated, so other entries with the same model state keep their old path.
                midCache.AddMetaInfo(key, metadata.Type, metadata);
            }
        }
    }
}
