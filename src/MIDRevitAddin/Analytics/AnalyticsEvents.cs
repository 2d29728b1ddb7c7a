/*
 * Defines the add-in's analytics event names, registers the property names each event carries, and
 * gathers values from Revit documents, variant metadata and the signed-in user's profile to record
 * those events. Each Track method checks its inputs and reads document data such as category,
 * creation GUID, cloud model URN and the indrfaId from the stored family rules JSON. It then hands
 * these values to the AnalyticsManager singleton and does nothing when that singleton is null.
 * Three events are built with BuildEvent and WithProperty, while the variants insert event is
 * assembled through the event aggregator and flushed explicitly. The load event runs as a
 * fire-and-forget async task because the designer company name needs a web request, and errors
 * inside the tracking work are logged rather than rethrown.
 */
using MID.AddIn.Common.Analytics;
using MID.AddIn.Common.Logger;
using MIDRevitAddin.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace MIDRevitAddin.Analytics
{
    /// <summary>
    /// Defines all analytics events for Revit MID with their structures and helper methods for tracking
    /// </summary>
    public static class AnalyticsEvents
    {
        #region Event Definitions
        /// <summary>
        ///     Revit project or
        ///     Revit family document has been saved
        /// </summary>
        public static readonly string RevitFamilySave = "rvta.revitFamily.save";

        /// <summary>
        ///     Rules editor for a project or
        ///     family document has been closed 
        /// </summary>
        public static readonly string INDRFARulesClose = "rvta.indrfaRules.close";

        /// <summary>
        ///     Variant family or
        ///     embeded family in project has been loaded into the model
        /// </summary>
        public static readonly string INDRFALoad = "rvta.indrfa.load";
        #endregion

        #region LOAD INDRFA members
        /// <summary>
        ///     Variants is sending Inser message to ModelBuilder
        /// </summary>
        public static readonly string VariantsInsert = "rvta.variants.insert";
        #endregion

        /// <summary>
        /// Creates the analytics configuration with all event signatures
        /// </summary>
        public static AnalyticsConfiguration CreateConfiguration()
        {
            // Registers each event name with its property names; these strings match the keys the
            // tracking methods pass to WithProperty, so a renamed property must change in both
            // places. VariantsInsert is registered by name alone, and its properties are added
            // through the event aggregator in TrackVariantsInsert instead.
            return new AnalyticsConfiguration()
                .AddEventSignature(RevitFamilySave,
                    "category",
                    "creationGUID",
                    "cloudModelUrn",
                    "indrfaId")
                .AddEventSignature(INDRFARulesClose,
                    "category",
                    "indrfaId")
                .AddEventSignature(INDRFALoad,
                    "designerCompanyName",
                    "category",
                    "loadFromCreationGUID",
                    "loadFromCloudModelURN",
                    "loadTo",
                    "loadToCreationGUID",
                    "loadToCloudModelURN",
                    "indrfaId",
                    "indrfaTypeCount")
                .AddEventSignature(VariantsInsert);
        }

        #region Event Tracking Methods

        /// <summary>
        /// Track when a Revit family document is saved
        /// </summary>
        /// <param name="document">The document being saved</param>
        public static void TrackRevitFamilySave(Autodesk.Revit.DB.Document document)
        {
            // Only family documents are tracked; a null document or a project document returns
            // without logging anything.
            if (document == null || !document.IsFamilyDocument)
                return;

            // Families without stored rules data are skipped, so GetINDRFA_Id is only reached when
            // rules data is reported present.
            if (!FamilyRulesStorage.HasFamilyRulesData(document))
                return;

            // Any exception while reading document data, including a parse failure inside
            // GetINDRFA_Id, is caught and logged below rather than propagated to the caller.
            try
            {
                Logger.Info($"Tracking RevitFamilySave event for family: {document.Title}");

                // Category stays null when the owner family or its category is missing, and that
                // null is still passed as the property value.
                var category = document.OwnerFamily?.FamilyCategory?.Name;
                var creationGuid = document.CreationGUID.ToString();
                var cloudModelUrn = document.GetCloudModelUrn();
                var indrfaId = GetINDRFA_Id(document);

                // The null-conditional covers the whole chain: if the manager singleton is null,
                // no event is built, yet the success message below is still logged.
                AnalyticsManager.Instance()?
                    .BuildEvent(RevitFamilySave)
                    .WithProperty("category", category)
                    .WithProperty("creationGUID", creationGuid)
                    .WithProperty("cloudModelUrn", cloudModelUrn)
                    .WithProperty("indrfaId", indrfaId);

                Logger.Info($"RevitFamilySave event tracked successfully");
            }
            catch (Exception ex)
            {
                Logger.Error($"Error tracking RevitFamilySave analytics event", ex);
            }
        }

        /// <summary>
        /// Track when rules editor is closed for a family document
        /// </summary>
        /// <param name="document">The document being closed</param>
        public static void TrackINDRFARulesClose(Autodesk.Revit.DB.Document document)
        {
            if (document == null || !document.IsFamilyDocument)
                return;

            try
            {
                Logger.Info($"Tracking INDRFARulesClose event for family: {document.Title}");

                var category = document.OwnerFamily?.FamilyCategory?.Name;
                // Unlike the save event, a family without rules data is still tracked here, with
                // indrfaId sent as null instead of returning early.
                var indrfaId = FamilyRulesStorage.HasFamilyRulesData(document) ? GetINDRFA_Id(document) : null;

                AnalyticsManager.Instance()?
                    .BuildEvent(INDRFARulesClose)
                    .WithProperty("category", category)
                    .WithProperty("indrfaId", indrfaId);

                Logger.Info($"INDRFARulesClose event tracked successfully");
            }
            catch (Exception ex)
            {
                Logger.Error($"Error tracking INDRFARulesClose analytics event", ex);
            }
        }

        /// <summary>
        /// Track when a family or project with embeded family is loaded into a project or family
        /// </summary>
        /// <param name="targetDoc">The document where family is being inserted</param>
        /// <param name="familyDoc">The family document being inserted</param>
        public static void TrackINDRFALoad(Autodesk.Revit.DB.Document targetDoc, Autodesk.Revit.DB.Document familyDoc)
        {
            // Both documents are required, and below only families that carry rules data are
            // reported.
            if (targetDoc == null || familyDoc == null)
                return;

            if (!FamilyRulesStorage.HasFamilyRulesData(familyDoc))
                return;

            // Runs on the caller's (Revit's) thread up to its first await: the documents are read before the caller closes the family
            _ = ((Func<Task>)(async () =>
            {
                // The task is discarded by the caller, so this catch is where exceptions from the
                // background work are observed and logged.
                try
                {
                    Logger.Info($"Tracking INDRFALoad event for document: {familyDoc.Title}");

                    var category = familyDoc.OwnerFamily?.FamilyCategory?.Name;
                    var loadFromCreationGuid = familyDoc.CreationGUID.ToString();
                    var loadFromCloudModelUrn = familyDoc.GetCloudModelUrn();
                    // loadTo records the kind of target: a family document gives "family", and
                    // anything else gives "project".
                    var loadTo = targetDoc.IsFamilyDocument ? "family" : "project";
                    var loadToCreationGuid = targetDoc.CreationGUID.ToString();
                    var loadToCloudModelUrn = targetDoc.GetCloudModelUrn();
                    var indrfaId = GetINDRFA_Id(familyDoc);
                    // Counts the family's types and falls back to 0 when FamilyManager or its
                    // Types set is null.
                    int indrfaTypeCount = familyDoc.FamilyManager?.Types?.Size ?? 0;
                    // The web lookup is awaited after every document read because code after the
                    // first await can resume later, possibly on another thread. Moving a document
                    // read below this line would read the documents outside the caller's call.
                    var designerCompanyName = await GetDesignerCompanyNameAsync();

                    AnalyticsManager.Instance()?
                        .BuildEvent(INDRFALoad)
                        .WithProperty("designerCompanyName", designerCompanyName)
                        .WithProperty("category", category)
                        .WithProperty("loadFromCreationGUID", loadFromCreationGuid)
                        .WithProperty("loadFromCloudModelURN", loadFromCloudModelUrn)
                        .WithProperty("loadTo", loadTo)
                        .WithProperty("loadToCreationGUID", loadToCreationGuid)
                        .WithProperty("loadToCloudModelURN", loadToCloudModelUrn)
                        .WithProperty("indrfaId", indrfaId)
                        .WithProperty("indrfaTypeCount", indrfaTypeCount);

                    Logger.Info($"INDRFALoad event tracked successfully");
                }
                catch (Exception ex)
                {
                    Logger.Error($"Error tracking INDRFALoad analytics event", ex);
                }
            }))();
        }

        /// <summary>
        ///     Track when Variants sends the insert message
        /// </summary>
        /// <param name="apiMetadata">Metadata of the inserted variant</param>
        /// <param name="rfaMetadata">Analytics data stored in the RFA, if any</param>
        public static void TrackVariantsInsert(
            MID.RevitAddin.Common.DTO.InsertRFAMetadataV2 apiMetadata,
            Autodesk.BIMContent.Revit.Core.Analytics.RFAAnalyticsData rfaMetadata)
        {
            // Without API metadata there is nothing to report, whereas rfaMetadata may
            // legitimately be null.
            if (apiMetadata == null)
            {
                Logger.Warn("TrackVariantsInsert: apiMetadata is null, cannot send analytics");
                return;
            }

            try
            {
                Logger.Info("TrackVariantsInsert: Starting analytics send");

                // The singleton is fetched again below; this check only stops the method when
                // analytics has not been initialized.
                if (AnalyticsManager.Instance() == null)
                {
                    Logger.Error("TrackVariantsInsert: AnalyticsManager.Instance() is null - analytics not initialized");
                    return;
                }

                var analyticsManager = AnalyticsManager.Instance();
                var eventName = VariantsInsert;

                // Starts an aggregated event keyed by eventName; every AddProperty below and the
                // TryFlush at the end use the same key, so the order must stay start, then
                // properties, then flush.
                analyticsManager.EventAgregator.StartNewEvent(eventName);

                // API metadata
                analyticsManager.EventAgregator.AddProperty(eventName, "productId", apiMetadata.ProductId);
                analyticsManager.EventAgregator.AddProperty(eventName, "releaseId", apiMetadata.ReleaseId);
                analyticsManager.EventAgregator.AddProperty(eventName, "variantId", apiMetadata.VariantId);
                analyticsManager.EventAgregator.AddProperty(eventName, "productName", apiMetadata.ProductName);
                analyticsManager.EventAgregator.AddProperty(eventName, "releaseNumber", apiMetadata.ReleaseNumber);
                analyticsManager.EventAgregator.AddProperty(eventName, "selectedRepresentation", apiMetadata.Representation);
                analyticsManager.EventAgregator.AddProperty(eventName, "session_id", apiMetadata.SessionId);
                analyticsManager.EventAgregator.AddProperty(eventName, "selectedAccountId", apiMetadata.SelectedAccountId);
                analyticsManager.EventAgregator.AddProperty(eventName, "accRegion", apiMetadata.AccRegion);
                analyticsManager.EventAgregator.AddProperty(eventName, "variantName", apiMetadata.VariantName);
                analyticsManager.EventAgregator.AddProperty(eventName, "numberOfInputs", apiMetadata.NumberOfInputs);
                analyticsManager.EventAgregator.AddProperty(eventName, "category", apiMetadata.Category);
                analyticsManager.EventAgregator.AddProperty(eventName, "useLocalRfaGeneration", apiMetadata.UseLocalRfaGeneration);
                analyticsManager.EventAgregator.AddProperty(eventName, "hasRules", apiMetadata.HasRules);
                analyticsManager.EventAgregator.AddProperty(eventName, "hasInputRules", apiMetadata.HasInputRules);
                analyticsManager.EventAgregator.AddProperty(eventName, "designerCompanyName", apiMetadata.DesignerCompanyName);
                analyticsManager.EventAgregator.AddProperty(eventName, "isModelInCloud", apiMetadata.IsModelInCloud);
                analyticsManager.EventAgregator.AddProperty(eventName, "cloudModelUrn", apiMetadata.CloudModelUrn);
                analyticsManager.EventAgregator.AddProperty(eventName, "revitProjectId", apiMetadata.RevitProjectId);
                analyticsManager.EventAgregator.AddProperty(eventName, "isSampleProject", apiMetadata.IsSampleProject);
                analyticsManager.EventAgregator.AddProperty(eventName, "behaviorType", apiMetadata.BehaviorType);
                analyticsManager.EventAgregator.AddProperty(eventName, "publishDestinationType", apiMetadata.PublishDestinationType);
                analyticsManager.EventAgregator.AddProperty(eventName, "supplierId", apiMetadata.SupplierId);
                analyticsManager.EventAgregator.AddProperty(eventName, "supplierName", apiMetadata.SupplierName);
                analyticsManager.EventAgregator.AddProperty(eventName, "accessKey", apiMetadata.AccessKey);
                analyticsManager.EventAgregator.AddProperty(eventName, "accessValue", apiMetadata.AccessValue);

                // RFA analytics extensible storage metadata (optional - older RFAs may not have this)
                if (rfaMetadata != null)
                {
                    // partElementCount and planarSketchElementCount carry the solid and sketch
                    // geometry counts that use a subcategory, renamed for the event.
                    analyticsManager.EventAgregator.AddProperty(eventName, "hasSubcategory", rfaMetadata.HasSubcategory);
                    analyticsManager.EventAgregator.AddProperty(eventName, "builtInSubcategoriesUsed", rfaMetadata.BuiltInSubcategoriesUsed);
                    analyticsManager.EventAgregator.AddProperty(eventName, "customSubcategoriesUsed", rfaMetadata.CustomSubcategoriesUsed);
                    analyticsManager.EventAgregator.AddProperty(eventName, "partElementCount", rfaMetadata.SolidGeometryWithSubcategoryCount);
                    analyticsManager.EventAgregator.AddProperty(eventName, "planarSketchElementCount", rfaMetadata.SketchGeometryWithSubcategoryCount);

                    // The list is sent as a JSON array string, or as null when
                    // BuildSubcategoryElementsUsed finds nothing; for example, a solid count of 2
                    // and a sketch count of 1 give ["part","planar sketch"].
                    var subcategoryElements = BuildSubcategoryElementsUsed(rfaMetadata);
                    var subcategoryElementsJson = subcategoryElements != null ? JsonConvert.SerializeObject(subcategoryElements) : null;
                    analyticsManager.EventAgregator.AddProperty(eventName, "subcategoryElementsUsed", subcategoryElementsJson);

                    Logger.Info($"TrackVariantsInsert: RFA metadata included - hasSubcategory: {rfaMetadata.HasSubcategory}");
                }
                else
                {
                    Logger.Info("TrackVariantsInsert: No RFA metadata available (may be older RFA)");
                }

                Logger.Info($"TrackVariantsInsert: Flushing event with variantId={apiMetadata.VariantId}, category={apiMetadata.Category}");
                // The return value of TryFlush is not checked, so the success message below is
                // logged whatever it reports.
                analyticsManager.EventAgregator.TryFlush(eventName);

                Logger.Info($"TrackVariantsInsert: Analytics event sent successfully");
            }
            catch (Exception ex)
            {
                Logger.Error($"TrackVariantsInsert failed with exception: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Maps the RFA subcategory usage to readable labels: "part" when solid geometry uses a
        /// subcategory and "planar sketch" when sketch geometry does. It returns null rather than
        /// an empty list when HasSubcategory is false or both counts are zero.
        /// </summary>
        private static List<string> BuildSubcategoryElementsUsed(Autodesk.BIMContent.Revit.Core.Analytics.RFAAnalyticsData rfaMetadata)
        {
            if (!rfaMetadata.HasSubcategory) return null;

            var elementsUsed = new List<string>();

            if (rfaMetadata.SolidGeometryWithSubcategoryCount > 0)
                elementsUsed.Add("part");

            if (rfaMetadata.SketchGeometryWithSubcategoryCount > 0)
                elementsUsed.Add("planar sketch");

            // For example, HasSubcategory true with both counts at 0 yields null, not an empty
            // array, so the event property becomes null.
            return elementsUsed.Count > 0 ? elementsUsed : null;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Extract INDRFA_Id from document's metadata
        /// </summary>
        /// <param name="document">The document to extract INDRFA_Id from</param>
        /// <returns>The INDRFA_Id or null if not found</returns>
        private static string GetINDRFA_Id(Autodesk.Revit.DB.Document document)
        {
            // Reads the stored rules JSON; JObject.Parse throws on null or malformed text, so
            // callers check HasFamilyRulesData first and wrap the call in try/catch.
            var jsonData = FamilyRulesStorage.ReadFamilyRulesData(document);
            var jObject = JObject.Parse(jsonData);
            // A missing indrfaId key yields null, and a present value of any JSON type is returned
            // in its string form.
            return jObject["indrfaId"]?.ToString();
        }

        /// <summary>
        /// Derives a company label from the signed-in user's email domain by calling the
        /// user-profile service's userinfo endpoint with the session's OAuth2 bearer token. It
        /// returns null when no one is logged in or when the request or parsing fails.
        /// </summary>
        private static async Task<string> GetDesignerCompanyNameAsync()
        {
            try
            {
                var adSvc = Autodesk.Revit.AdWebServicesBase.GetInstance();
                if (adSvc == null || !adSvc.IsLoggedIn())
                {
                    return null;
                }

                var accessToken = adSvc.GetOAuth2AccessToken();
                // The host follows the server the session uses, either staging or production.
                var endpoint = adSvc.IsUsingStagingServer() ?
                    "https://api.userprofile-stg.autodesk.com" : "https://api.userprofile.autodesk.com";

                // A new client is created and disposed for each lookup, so every load event that
                // reaches this point makes its own request.
                using var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var response = await httpClient.GetAsync($"{endpoint}/userinfo");
                // A non-success status code throws here and ends in the catch below, which returns
                // null.
                response.EnsureSuccessStatusCode();

                var jsonString = await response.Content.ReadAsStringAsync();
                var jsonObj = JObject.Parse(jsonString);

                var email = jsonObj["email"]?.ToString();
                return GetDomainFromEmail(email);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to get designer company name", ex);
                return null;
            }
        }

        /// <summary>
        /// Reduces an email address to the first label of its domain. A null or empty email gives
        /// an empty string, which differs from the null that GetDesignerCompanyNameAsync returns on
        /// failure.
        /// </summary>
        private static string GetDomainFromEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return string.Empty;
            }

            // Extract domain from email (e.g., "username@autodesk.com" -> "autodesk")
            var match = Regex.Match(email, @"(?<=@)[^.]+(?=\.)|(?<=@)\w+\.\w+");
            return match.Success ? match.Value : string.Empty;
        }

        #endregion
    }
}
