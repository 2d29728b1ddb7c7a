using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.BIMContent.Revit.Core.Analytics;
using Autodesk.Revit.UI;
using MID.AddIn.Common.Logger;
using MIDRevitAddin.Analytics;
/// <summary>
///     Command to Place the Family
/// </summary>
namespace MIDRevitAddin
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command, so every document change below
    /// starts and commits its own Transaction; Revit rejects model edits made outside one.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class PlaceRFACommand : IExternalCommand
    {
        /// <summary>
        /// Resolves a category name in two steps: first the document's category table by name,
        /// then, if that yields nothing or throws, a BuiltInCategory looked up in
        /// CategoryMappings.CategoryMapping and resolved with Category.GetCategory. Returns null
        /// after a warning when neither step finds a category, so every caller has to handle null.
        /// </summary>
        private Category GetCategoryByName(Document doc, string categoryName)
        {
            // The name lookup can throw for an unknown name instead of returning null, so the
            // exception is only logged and the mapping fallback still runs.
            try
            {
                // First try direct lookup
                Category category = doc.Settings.Categories[categoryName];
                if (category != null)
                {
                    Logger.Info($"Found category '{categoryName}' using direct lookup");
                    return category;
                }
            }
            catch (Exception ex)
            {
                Logger.Info($"Direct category lookup failed for '{categoryName}', trying fallback method. Error: {ex.Message}");
            }

            // Fallback to BuiltInCategory mapping
            if (CategoryMappings.CategoryMapping.TryGetValue(categoryName, out BuiltInCategory builtInCategory))
            {
                // Only names present in the mapping reach this step; a name missing from both the
                // category table and the mapping falls straight through to the warning below.
                try
                {
                    Category category = Category.GetCategory(doc, builtInCategory);
                    if (category != null)
                    {
                        Logger.Info($"Found category '{categoryName}' using BuiltInCategory.{builtInCategory}");
                        return category;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"Error getting category for {categoryName} using BuiltInCategory.{builtInCategory}", ex);
                }
            }

            Logger.Warn($"Could not find category '{categoryName}' using any method");
            return null;
        }

        /// <summary>
        ///     Execute method which calls the respective events
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns>Return the status of external command</returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Revit calls this entry point; only the UIApplication is passed on, and message and
            // elements are left untouched.
            return Execute(commandData.Application);
        }

        /// <summary>
        /// Returns Succeeded without reading or changing the active document.
        /// </summary>
        public Result Execute(UIApplication uiapp)
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// Forwards every argument unchanged to AddFamilySymbolToDocument and returns its symbol,
        /// which is null when no family type could be produced.
        /// </summary>
        public FamilySymbol AddFamilySymbol(UIApplication uiapp, string rfaFilePath, string familyName, string category, string tenancyId, string contentId, string variantId, RFAFilePathChangeDelegate onRFAFilePathChange, string engineVersion, int productReleaseNumber, string modelState, string inputParameters, string folderUrn, string targetTenancyId)
        {
            return AddFamilySymbolToDocument(uiapp, rfaFilePath, familyName, category, tenancyId, contentId, variantId, onRFAFilePathChange, engineVersion, productReleaseNumber, modelState, inputParameters, folderUrn, targetTenancyId);
        }

        /// <summary>
        /// Forwards to AddFamilySymbolToDocumentV2; when analyticsMetadata is left null, no insert
        /// analytics event is sent.
        /// </summary>
        public FamilySymbol AddFamilySymbolV2(UIApplication uiapp, string rfaFilePath, string familyName, string category, int metadataVersion, string accessType, string accessId, string publisherAccessType, string publisherAccessId, string publisherName, string productId, string releaseId, string variantId, string productName, int releaseNumber, string releaseCreationDate, string variantCreationDate, string assemblyName, string authoringApp, string authoringAppVersion, string revitVersion, bool isConfigurable, string representation, string inputsBase64Encoded, string thumbnail, string behavior, RFAFilePathChangeDelegate onRFAFilePathChange, MID.RevitAddin.Common.DTO.InsertRFAMetadataV2 analyticsMetadata = null)
        {
            return AddFamilySymbolToDocumentV2(uiapp, rfaFilePath, familyName, category, metadataVersion, accessType, accessId, publisherAccessType, publisherAccessId, publisherName, productId, releaseId, variantId, productName, releaseNumber, releaseCreationDate, variantCreationDate, assemblyName, authoringApp, authoringAppVersion, revitVersion, isConfigurable, representation, inputsBase64Encoded, thumbnail, behavior, onRFAFilePathChange, analyticsMetadata);
        }

        /// <summary>
        /// Reports Succeeded even when there is no active document or the user cancels placement,
        /// because PlaceFamilyInstanceToDocument handles both cases by logging and returning.
        /// </summary>
        public Result PlaceFamilyInstance(UIApplication uiapp, FamilySymbol symbol)
        {
            PlaceFamilyInstanceToDocument(uiapp, symbol);
            return Result.Succeeded;
        }


        /// <summary>
        /// Returns the first type of a family for the given variant. The .rfa is loaded only when
        /// no loaded family already carries matching MID/variantId and MID/modelState or
        /// MID/representation formulas. Returns null when there is no active document, the file
        /// cannot be renamed or found, or loading fails.
        /// </summary>
        public FamilySymbol AddFamilySymbolToDocument(UIApplication uiapp, string rfaFilePath, string familyName, string category, string tenancyId, string contentId, string variantId, RFAFilePathChangeDelegate onRFAFilePathChange, string engineVersion, int productReleaseNumber, string modelState, string inputParameters, string folderUrn, string targetTenancyId)
        {
            Logger.Info($"Start AddFamilySymbolToDocument, rfaFilePath: {rfaFilePath}, familyName: {familyName}, category: {category}");
            UIDocument uiDocument = uiapp.ActiveUIDocument;
            if (uiDocument == null)
            {
                Logger.Error("No active document in AddFamilySymbolToDocument.");
                return null;
            }
            Autodesk.Revit.DB.Document doc = uiDocument.Document;

            // Collector over all loaded Family elements; FindExistingFamily narrows it by name
            // prefix before opening each candidate.
            FilteredElementCollector familyCollector = new FilteredElementCollector(doc).OfClass(typeof(Family));
            // modelState is compared against both MID/modelState and MID/representation, so
            // families tagged by either metadata method can be reused.
            Family family = FindExistingFamily(uiapp, familyCollector, variantId, familyName, modelState);

            if (family == null)
            {
                Logger.Info("No matching family with variantId, ensure no family exists with conflicting names");
                // Example: rfaFilePath dir\Chair.rfa with a family Chair already in the project
                // gives uniqueFamilyName Chair_1 and updatedRFAFilePath dir\Chair_1.rfa. Revit
                // takes the family name from the file name when loading, so renaming the file
                // keeps the new family from clashing with an existing one.
                var directoryName = Path.GetDirectoryName(rfaFilePath);
                GetUniqueFamilyName(doc, familyName, out string uniqueFamilyName);
                Logger.Info("Get new family name, " + uniqueFamilyName);
                uniqueFamilyName += ".rfa";
                string updatedRFAFilePath = Path.Combine(directoryName, uniqueFamilyName);
                // If a file already sits at the target path, the move is skipped and that file is
                // loaded instead of the one at rfaFilePath.
                if (!File.Exists(updatedRFAFilePath))
                {
                    try
                    {
                        // When the unique name matches the original file name, source and target
                        // are the same path, so the existence check above is already true and no
                        // move happens.
                        File.Move(rfaFilePath, updatedRFAFilePath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Failed to rename RFA file from '" + rfaFilePath + "' to '" + updatedRFAFilePath + "'.", ex);
                        return null;
                    }
                }

                // The callback tells the caller the file's new location for this variant and
                // state; it fires even when the move was skipped.
                if (onRFAFilePathChange != null)
                {
                    onRFAFilePathChange(variantId, updatedRFAFilePath, modelState);
                }

                rfaFilePath = updatedRFAFilePath;
                // A missing file is reported to the user in a dialog as well as in the log, and
                // the method returns null without loading anything.
                if (!File.Exists(rfaFilePath))
                {
                    Logger.Info($"Unable to find .rfa file '{rfaFilePath}' for family '{familyName}'");
                    TaskDialog taskDialog = new TaskDialog("Insert RFA")
                    {
                        MainIcon = TaskDialogIcon.TaskDialogIconNone,
                        MainInstruction = string.Format("Unable to find .rfa file '{0}' for family '{1}'.", rfaFilePath, familyName)
                    };
                    taskDialog.Show();
                    return null;
                }
                else
                {
                    // LoadFamily modifies the project, so it runs inside its own transaction. That
                    // transaction commits before metadata is written through a separate family
                    // document.
                    using (Transaction tr = new Transaction(doc))
                    {
                        tr.Start("Load Family");
                        doc.LoadFamily(rfaFilePath, out family);
                        tr.Commit();
                    }

                    if (family == null)
                    {
                        // Family load failed (e.g., RFA corrupt or not a real family). Abort before metadata step.
                        Logger.Error("LoadFamily returned null for '" + rfaFilePath + "'. Aborting metadata step.");
                        return null;
                    }

                    // AddMetaDataToFamily reloads the edited family into the project and returns
                    // that reloaded Family, which replaces the reference obtained from LoadFamily.
                    family = AddMetaDataToFamily(uiapp, family, category, tenancyId, contentId, variantId, engineVersion, productReleaseNumber, modelState, inputParameters, folderUrn, targetTenancyId);
                }
            }
            // Only the first type id is taken: for a family with several types the others are
            // ignored, and a family with no types yields null.
            FamilySymbol symbol = null;
            if (family != null)
            {
                foreach (ElementId eid in family.GetFamilySymbolIds())
                {
                    symbol = doc.GetElement(eid) as FamilySymbol;
                    break;
                }
            }
            Logger.Info("End AddFamilySymbolToDocument");
            return symbol;
        }
        /// <summary>
        /// Follows the same flow as AddFamilySymbolToDocument, but matches on representation and
        /// writes the V2 metadata set. It also rewrites access parameters on a reused family when
        /// accessType is PUBLIC or BRIDGE, reads embedded analytics data from the family and, when
        /// analyticsMetadata is given, reports an insert event.
        /// </summary>
        public FamilySymbol AddFamilySymbolToDocumentV2(UIApplication uiapp, string rfaFilePath, string familyName, string category, int metadataVersion, string accessType, string accessId, string publisherAccessType, string publisherAccessId, string publisherName, string productId, string releaseId, string variantId, string productName, int releaseNumber, string releaseCreationDate, string variantCreationDate, string assemblyName, string authoringApp, string authoringAppVersion, string revitVersion, bool isConfigurable, string representation, string inputsBase64Encoded, string thumbnail, string behavior, RFAFilePathChangeDelegate onRFAFilePathChange, MID.RevitAddin.Common.DTO.InsertRFAMetadataV2 analyticsMetadata = null)
        {
            Logger.Info($"Start AddFamilySymbolToDocumentV2, rfaFilePath: {rfaFilePath}, familyName: {familyName}, category: {category}");

            UIDocument uiDocument = uiapp.ActiveUIDocument;
            if (uiDocument == null)
            {
                Logger.Error("No active document in AddFamilySymbolToDocumentV2.");
                return null;
            }
            Autodesk.Revit.DB.Document doc = uiDocument.Document;

            FilteredElementCollector familyCollector = new FilteredElementCollector(doc).OfClass(typeof(Family));
            // representation fills the state argument, so a reused family must carry MID/variantId
            // plus MID/modelState or MID/representation equal to it.
            Family family = FindExistingFamily(uiapp, familyCollector, variantId, familyName, representation);
            if (family == null)
            {
                Logger.Info("No matching family with variantId, ensure no family exists with conflicting names");
                var directoryName = Path.GetDirectoryName(rfaFilePath);
                GetUniqueFamilyName(doc, familyName, out string uniqueFamilyName);
                Logger.Info("Get new family name, " + uniqueFamilyName);
                uniqueFamilyName += ".rfa";
                // Example: familyName Desk with Desk and Desk_1 already loaded gives Desk_2, and
                // the file becomes Desk_2.rfa in the folder of the source file.
                string updatedRFAFilePath = Path.Combine(directoryName, uniqueFamilyName);
                if (!File.Exists(updatedRFAFilePath))
                {
                    try
                    {
                        File.Move(rfaFilePath, updatedRFAFilePath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Failed to rename RFA file from '" + rfaFilePath + "' to '" + updatedRFAFilePath + "'.", ex);
                        return null;
                    }
                }

                if (onRFAFilePathChange != null)
                {
                    // The third callback argument is representation here, where
                    // AddFamilySymbolToDocument passes modelState.
                    onRFAFilePathChange(variantId, updatedRFAFilePath, representation);
                }

                rfaFilePath = updatedRFAFilePath;
                if (!File.Exists(rfaFilePath))
                {
                    Logger.Info($"Unable to find .rfa file '{rfaFilePath}' for family '{familyName}'");
                    TaskDialog taskDialog = new TaskDialog("Insert RFA")
                    {
                        MainIcon = TaskDialogIcon.TaskDialogIconNone,
                        MainInstruction = string.Format("Unable to find .rfa file '{0}' for family '{1}'.", rfaFilePath, familyName)
                    };
                    taskDialog.Show();
                    return null;
                }
                else
                {
                    using (Transaction tr = new Transaction(doc))
                    {
                        tr.Start("Load Family");
                        // Loading changes the project and needs its own committed transaction
                        // before the family can be opened again for metadata editing.
                        doc.LoadFamily(rfaFilePath, out family);
                        tr.Commit();
                    }

                    if (family == null)
                    {
                        // Family load failed (e.g., RFA corrupt or not a real family). Abort before metadata step.
                        Logger.Error("LoadFamily returned null for '" + rfaFilePath + "'. Aborting metadata step.");
                        return null;
                    }

                    // Returns the family reloaded from the edited family document; when the family
                    // already holds MID/isMIDElement, the access parameters may also be rewritten.
                    family = AddMetaDataToFamilyV2(uiapp, family, category, metadataVersion, accessType, accessId, publisherAccessType, publisherAccessId, publisherName, productId, releaseId, variantId, productName, releaseNumber, releaseCreationDate, variantCreationDate, assemblyName, authoringApp, authoringAppVersion, revitVersion, isConfigurable, representation, inputsBase64Encoded, thumbnail, behavior);
                }
            }
            else if (string.Compare(accessType, "PUBLIC", true) == 0 || string.Compare(accessType, "BRIDGE", true) == 0)
            {
                // Reached only for a reused family. Access type and id are rewritten when
                // accessType is PUBLIC or BRIDGE, compared case-insensitively; other access types
                // leave the family untouched.
                Logger.Info("Family already exists");
                // Returns null when there is no active document, which then leaves symbol null
                // below.
                family = UpdateAccessMetaDataToFamily(uiapp, family, category, metadataVersion, accessType, accessId);
            }

            // Read model-intrinsic metadata from the family (if present)
            RFAAnalyticsData modelMetadata = ReadModelIntrinsicMetadataFromFamily(family, doc);

            // Get FamilySymbol before generating analytics
            FamilySymbol symbol = null;

            // family can be null here when a metadata or access step returned null, and the method
            // then returns a null symbol.
            if (family != null)
            {
                foreach (ElementId eid in family.GetFamilySymbolIds())
                {
                    symbol = doc.GetElement(eid) as FamilySymbol;
                    break;
                }
            }

            // Generate analytics events for variants insert with model metadata
            if (analyticsMetadata != null)
            {
                // The event is sent whenever analyticsMetadata is supplied, even when no symbol
                // was found; modelMetadata may be null for files without embedded data.
                AnalyticsEvents.TrackVariantsInsert(analyticsMetadata, modelMetadata);
            }

            Logger.Info("End AddFamilySymbolToDocumentV2");
            return symbol;
        }

        /// <summary>
        /// Reads model-intrinsic analytics metadata from a family document
        /// </summary>
        /// <param name="family">The family to read metadata from</param>
        /// <param name="projectDoc">Reference to the current project document</param>
        /// <returns>RFAAnalyticsData if found, null otherwise</returns>
        private static RFAAnalyticsData ReadModelIntrinsicMetadataFromFamily(Family family, Autodesk.Revit.DB.Document projectDoc)
        {
            // Opens the family as a separate document through EditFamily, reads analytics data
            // with RFAAnalyticsSchema.ReadFromDocument and returns it. Returns null on a null
            // argument, a failed open, absent data or any exception.
            if (family == null || projectDoc == null)
                return null;

            // Declared outside the try so that the finally block can close whatever document was
            // opened, on both success and failure paths.
            Autodesk.Revit.DB.Document famDoc = null;
            try
            {
                Logger.Info("Reading metadata from family: " + family.Name);

                // Open family document
                famDoc = projectDoc.EditFamily(family);
                if (famDoc == null)
                {
                    Logger.Warn("Unable to open family document");
                    return null;
                }

                // Read metadata from the family document
                RFAAnalyticsData metadata = RFAAnalyticsSchema.ReadFromDocument(famDoc);

                if (metadata != null)
                {
                    Logger.Info($"Successfully read model-intrinsic metadata from the family document: {metadata}");
                }
                else
                {
                    Logger.Info("No model-intrinsic metadata found (may be older RFA without embedded data)");
                }

                return metadata;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error reading model-intrinsic metadata from family", ex);
                return null;
            }
            finally
            {
                // Always close the family document without saving
                if (famDoc != null)
                {
                    try
                    {
                        // false closes without saving, so reading never writes back to the family;
                        // a close error is only logged and cannot replace the value already being
                        // returned.
                        famDoc.Close(false);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn($"Error closing family document: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Replaces every MID/access parameter of a loaded family with fresh MID/accessType and
        /// MID/accessId formulas, then reloads the family into the project. Returns null without an
        /// active document, the unchanged family when its document is read-only, and the family
        /// passed in when any step throws.
        /// </summary>
        private Family UpdateAccessMetaDataToFamily(UIApplication uiapp, Family family, string category, int metadataVersion, string accessType, string accessId)
        {
            Logger.Info("Update Access Metadata Parameters");
            if (uiapp.ActiveUIDocument == null)
            {
                Logger.Error("No active document in UpdateAccessMetaDataToFamily.");
                return null;
            }
            Autodesk.Revit.DB.Document doc = uiapp.ActiveUIDocument.Document;

            try
            {
                using Autodesk.Revit.DB.Document familyDoc = doc.EditFamily(family);
                // A read-only family document cannot take new parameters, so the family is
                // returned as it was.
                if (familyDoc.IsReadOnly || familyDoc.IsReadOnlyFile)
                    return family;

                FamilyManager familyManager = familyDoc.FamilyManager;
                using (Transaction tr = new Transaction(familyDoc))
                {
                    tr.Start("Update Params");
                    // Removal goes by prefix, so any parameter whose name starts with MID/access
                    // is dropped before the two are added again; a failed removal is logged and
                    // the loop continues.
                    foreach (FamilyParameter familyParameter in familyManager.GetParameters().Where(param => param.Definition.Name.StartsWith("MID/access")))
                    {
                        try
                        {
                            familyManager.RemoveParameter(familyParameter);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error in removing existing access parameters", ex);
                        }
                    }

                    FamilyParameter accessTypeParam = familyManager.AddParameter("MID/accessType", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    // Text parameters get their value as a formula holding a quoted string
                    // literal, so accessType abc becomes the formula "abc" and the value is the
                    // same for every type.
                    familyManager.SetFormula(accessTypeParam, "\"" + accessType + "\"");
                    FamilyParameter accessIdParam = familyManager.AddParameter("MID/accessId", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(accessIdParam, "\"" + accessId + "\"");
                    tr.Commit();
                }

                // The family document is saved, reloaded into the active project with FamilyOption
                // as the load options, and closed without saving again; the reloaded Family is
                // what the method returns.
                familyDoc.Save();
                family = familyDoc.LoadFamily(uiapp.ActiveUIDocument.Document, new FamilyOption());
                familyDoc.Close(false);

                Logger.Info("End AddMetaDataToFamily");
                return family;
            }
            catch (Exception ex)
            {
                Logger.Error("Error in updating access metadata to family", ex);
                return family;
            }
        }

        /// <summary>
        /// Starts Revit's interactive placement of the given type in the active view; the call
        /// returns once the user finishes or cancels.
        /// </summary>
        public void PlaceFamilyInstanceToDocument(UIApplication uiapp, FamilySymbol symbol)
        {
            Logger.Info("Start PlaceFamilyInstanceToDocument");
            UIDocument uiDocument = uiapp.ActiveUIDocument;
            if (uiDocument == null)
            {
                Logger.Error("No active document in PlaceFamilyInstanceToDocument.");
                return;
            }

            try
            {
                uiDocument.PromptForFamilyInstancePlacement(symbol);
                Logger.Info("End PlaceFamilyInstanceToDocument");
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Pressing Esc during placement raises OperationCanceledException, which is
                // treated as a normal end here; any other exception reaches the caller.
                Logger.Info("End PlaceFamilyInstanceToDocument, operation canceled");
            }
        }

        /// <summary>
        /// Builds or reuses the family type through AddFamilySymbol, then points each given
        /// instance at it in one transaction. The instances are left unchanged when there is no
        /// active document, the list is null or empty, or no symbol came back. A file rename or
        /// family load still happens even if the list is empty.
        /// </summary>
        public void EditFamilyInstance(UIApplication uiapp, List<FamilyInstance> familyInstances, string rfaFilePath, string familyName, string category, string tenancyId, string contentId, string variantId, RFAFilePathChangeDelegate onRFAFilePathChange, string engineVersion, int productReleaseNumber, string modelState, string inputparameters, string folderUrn, string targetTenancyId)
        {
            if (uiapp.ActiveUIDocument == null)
            {
                Logger.Error("No active document in EditFamilyInstance.");
                return;
            }
            Autodesk.Revit.DB.Document doc = uiapp.ActiveUIDocument.Document;
            FamilySymbol symbol = AddFamilySymbol(uiapp, rfaFilePath, familyName, category, tenancyId, contentId, variantId, onRFAFilePathChange, engineVersion, productReleaseNumber, modelState, inputparameters, folderUrn, targetTenancyId);
            // All three checks must pass; without the symbol check, a null type would be assigned
            // to every instance.
            if (familyInstances != null && familyInstances.Count > 0 && symbol != null)
            {
                // Setting Symbol swaps each instance's type in place, and the single commit makes
                // the whole swap one undo step.
                using (Transaction tr = new Transaction(doc))
                {
                    tr.Start("Change Family symbol");
                    foreach (FamilyInstance familyInstance in familyInstances)
                    {
                        familyInstance.Symbol = symbol;
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Counterpart of EditFamilyInstance for V2 metadata. It calls AddFamilySymbolV2 without
        /// analyticsMetadata, so no insert analytics event is sent when instances are retyped.
        /// </summary>
        public void EditFamilyInstanceV2(UIApplication uiapp, List<FamilyInstance> familyInstances, string rfaFilePath, string familyName, string category, int metadataVersion, string accessType, string accessId, string publisherAccessType, string publisherAccessId, string publisherName, string productId, string releaseId, string variantId, string productName, int releaseNumber, string releaseCreationDate, string variantCreationDate, string assemblyName, string authoringApp, string authoringAppVersion, string revitVersion, bool isConfigurable, string representation, string inputsBase64Encoded, string thumbnail, string behavior, RFAFilePathChangeDelegate onRFAFilePathChange)
        {
            if (uiapp.ActiveUIDocument == null)
            {
                Logger.Error("No active document in EditFamilyInstanceV2.");
                return;
            }
            Autodesk.Revit.DB.Document doc = uiapp.ActiveUIDocument.Document;
            FamilySymbol symbol = AddFamilySymbolV2(uiapp, rfaFilePath, familyName, category, metadataVersion, accessType, accessId, publisherAccessType, publisherAccessId, publisherName, productId, releaseId, variantId, productName, releaseNumber, releaseCreationDate, variantCreationDate, assemblyName, authoringApp, authoringAppVersion, revitVersion, isConfigurable, representation, inputsBase64Encoded, thumbnail, behavior, onRFAFilePathChange);
            if (familyInstances != null && familyInstances.Count > 0 && symbol != null)
            {
                // Same single-transaction type swap as in EditFamilyInstance, applied to every
                // instance in the list.
                using (Transaction tr = new Transaction(doc))
                {
                    tr.Start("Change Family symbol");
                    foreach (FamilyInstance familyInstance in familyInstances)
                    {
                        familyInstance.Symbol = symbol;
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Returns the first loaded family whose name starts with familyName and whose document has
        /// MID/variantId equal to the quoted variantId, plus MID/modelState or MID/representation
        /// equal to the quoted modelState. Candidates are first deduplicated with
        /// FamilyNameEqualityComparer, and each one is opened with EditFamily, inspected and
        /// closed. Returns null when nothing matches or there is no active document.
        /// </summary>
        private Family FindExistingFamily(UIApplication uiapp, FilteredElementCollector familyCollector, string variantId, string familyName, string modelState)
        {
            // The prefix test also admits names such as Chair_2 or ChairBase for familyName Chair,
            // so copies renamed by GetUniqueFamilyName in earlier loads are found as well.
            foreach (Family family in familyCollector.Cast<Family>().Where(a => a.Name.StartsWith(familyName)).Distinct(new FamilyNameEqualityComparer()))
            {
                if (uiapp.ActiveUIDocument?.Document != null)
                {
                    using Autodesk.Revit.DB.Document familyDoc = uiapp.ActiveUIDocument.Document.EditFamily(family);
                    if (familyDoc != null)
                    {
                        FamilyManager familyManager = familyDoc.FamilyManager;
                        // Formulas are compared as text, so variantId v1 matches only the formula
                        // "v1" including its quotes; a value with different spacing or quoting
                        // does not match.
                        bool isSameVariant = familyManager.GetParameters().Any(param => param.Definition.Name == "MID/variantId" && param.Formula == "\"" + variantId + "\"")
                            && (familyManager.GetParameters().Any(param => param.Definition.Name == "MID/modelState" && param.Formula == "\"" + modelState + "\"")
                            || familyManager.GetParameters().Any(param => param.Definition.Name == "MID/representation" && param.Formula == "\"" + modelState + "\""));
                        // Closed without saving before the result is used, since the document was
                        // opened only to read parameters.
                        familyDoc.Close(false);
                        if (isSameVariant)
                        {
                            return family;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Picks familyName itself when no loaded type has that family name, and otherwise the
        /// first familyName_i not yet taken, counting i from 1. Example: with Door and Door_1
        /// loaded, Door is taken, then Door_1 is taken, and Door_2 is returned.
        /// </summary>
        private void GetUniqueFamilyName(Autodesk.Revit.DB.Document doc, string familyName, out string newFamilyName)
        {
            // Family names are gathered from element types and filtered by prefix; in the loop
            // only an exact match with the candidate name counts.
            IEnumerable<string> existingFamilyNames = new FilteredElementCollector(doc)
                .OfClass(typeof(ElementType)).Cast<ElementType>()
                .Where(a => a.FamilyName.StartsWith(familyName))
                .Select(a => a.FamilyName).Distinct();

            newFamilyName = familyName;
            // The loop stops at the first free name, so it runs at most one more time than there
            // are matching names.
            for (uint i = 1; i < uint.MaxValue; i++)
            {
                if (!existingFamilyNames.Contains(newFamilyName))
                    break;
                newFamilyName = familyName + "_" + i;
            }
        }

        /// <summary>
        /// Writes the MID/ metadata into a freshly loaded family and returns the family reloaded
        /// into the project. If the family already has MID/isMIDElement and MID/tenancyId, only its
        /// category is aligned with the requested one. Otherwise the category is set when valid,
        /// every MID/ parameter is removed and the full set is added again.
        /// </summary>
        private Family AddMetaDataToFamily(UIApplication uiapp, Family family, string category, string tenancyId, string contentId, string variantId, string engineVersion, int productReleaseNumber, string modelState, string inputParameters, string folderUrn, string targetTenancyId)
        {
            Logger.Info("Start AddMetaDataToFamily, category: " + category + ", engineVersion: " + engineVersion);
            // Assumes an active document; there is no null check here, so the calling method must
            // have checked it.
            Autodesk.Revit.DB.Document doc = uiapp.ActiveUIDocument.Document;

            using (Autodesk.Revit.DB.Document familyDoc = doc.EditFamily(family))
            {
                FamilyManager familyManager = familyDoc.FamilyManager;
                // Both markers must exist to take the short path; a family with MID/isMIDElement
                // but no MID/tenancyId is tagged again from scratch.
                if (familyManager.GetParameters().Any(param => param.Definition.Name == "MID/isMIDElement"))
                {
                    if (familyManager.GetParameters().Any(param => param.Definition.Name == "MID/tenancyId"))
                    {
                        Logger.Info("End AddMetaDataToFamily, already added the shared parameters to the family");
                        // The category is resolved against the project document, and the two
                        // categories are compared by name rather than as objects.
                        Category categoryObj = GetCategoryByName(doc, category);
                        if (categoryObj != null)
                        {
                            if (family.FamilyCategory.Name != categoryObj.Name)
                            {
                                //change the category default is generic
                                using (Transaction tr = new Transaction(familyDoc))
                                {
                                    tr.Start("Change Category");
                                    // The category change goes through the family document's
                                    // OwnerFamily, inside a transaction on that family document.
                                    familyDoc.OwnerFamily.FamilyCategory = categoryObj;
                                    tr.Commit();
                                }
                            }
                        }
                        else
                        {
                            Logger.Warn($"Could not find category '{category}'.");
                        }
                        // Even without a category change, the family is reloaded and that reloaded
                        // Family is returned, without saving the family document first.
                        family = familyDoc.LoadFamily(uiapp.ActiveUIDocument.Document, new FamilyOption());
                        familyDoc.Close(false);
                        return family;
                    }
                }

                // The version number of the running Revit is what MID/revitVersion receives in
                // this metadata set.
                var uiApplicationVersion = uiapp.Application.VersionNumber;
                Family ownerFamily = familyDoc.OwnerFamily;

                // Validate and set category
                Category familyCategory = GetCategoryByName(uiapp.ActiveUIDocument.Document, category);
                // A category that Revit does not allow for this kind of family is dropped with a
                // warning, so the family keeps its current category instead of failing on
                // assignment.
                if (familyCategory != null && !ownerFamily.IsAppropriateCategoryId(familyCategory.Id))
                {
                    Logger.Warn($"Category '{category}' is not appropriate for this family type");
                    familyCategory = null;
                }

                if (familyCategory != null)
                {
                    using (Transaction tr = new Transaction(familyDoc))
                    {
                        tr.Start("Change Category");
                        ownerFamily.FamilyCategory = familyCategory;
                        tr.Commit();
                    }
                }
                else
                {
                    Logger.Warn($"Could not find or set category '{category}'");
                }

                using (Transaction tr = new Transaction(familyDoc))
                {
                    tr.Start("Add Metadata Parameters");
                    // Clearing every MID/ parameter first means each name added below goes into a
                    // family that no longer holds it, for example one tagged earlier without
                    // MID/tenancyId.
                    foreach (FamilyParameter familyParameter in familyManager.GetParameters().Where(param => param.Definition.Name.StartsWith("MID/")))
                    {
                        try
                        {
                            familyManager.RemoveParameter(familyParameter);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error in removing existing meta-data parameters", ex);
                        }
                    }

                    Logger.Info("Start add Metadata Parameters");
                    FamilyParameter isMidElementParam = familyManager.AddParameter("MID/isMIDElement", GroupTypeId.Data, SpecTypeId.Boolean.YesNo, false);
                    // A Yes/No parameter takes a boolean formula; 1 > 0 always evaluates to Yes.
                    familyManager.SetFormula(isMidElementParam, "1 > 0");
                    FamilyParameter tenancyIdParam = familyManager.AddParameter("MID/tenancyId", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(tenancyIdParam, "\"" + tenancyId + "\"");
                    FamilyParameter contentIdParam = familyManager.AddParameter("MID/contentId", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(contentIdParam, "\"" + contentId + "\"");
                    FamilyParameter variantIdParam = familyManager.AddParameter("MID/variantId", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(variantIdParam, "\"" + variantId + "\"");
                    FamilyParameter engineVersionParam = familyManager.AddParameter("MID/engineVersion", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(engineVersionParam, "\"" + engineVersion + "\"");
                    FamilyParameter revitVersionParam = familyManager.AddParameter("MID/revitVersion", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(revitVersionParam, "\"" + uiApplicationVersion + "\"");
                    FamilyParameter releaseParam = familyManager.AddParameter("MID/release", GroupTypeId.Data, SpecTypeId.Int.Integer, false);
                    // Integer parameters take the number as an unquoted formula; for example,
                    // release 3 gives the formula 3.
                    familyManager.SetFormula(releaseParam, Convert.ToString(productReleaseNumber));
                    FamilyParameter modelStateParam = familyManager.AddParameter("MID/modelState", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(modelStateParam, "\"" + modelState + "\"");
                    // Only this parameter is added inside its own try: if adding it or setting its
                    // formula throws, the error is logged and the remaining parameters are still
                    // written in the same transaction.
                    try
                    {
                        FamilyParameter inputParametersParam = familyManager.AddParameter("MID/inputParameters", GroupTypeId.Data, SpecTypeId.String.Text, false);
                        familyManager.SetFormula(inputParametersParam, "\"" + inputParameters + "\"");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in Adding inputParams MetaData To Family", ex);
                    }

                    FamilyParameter folderUrnParam = familyManager.AddParameter("MID/folderUrn", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(folderUrnParam, "\"" + folderUrn + "\"");

                    FamilyParameter targetTenancyIdParam = familyManager.AddParameter("MID/targetTenancyId", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(targetTenancyIdParam, "\"" + targetTenancyId + "\"");
                    // All additions commit together. An exception from any other AddParameter or
                    // SetFormula call leaves the transaction uncommitted, so it rolls back on
                    // dispose, and the exception propagates out of the method.
                    tr.Commit();

                    Logger.Info("End add Metadata Parameters");
                }

                // Saved, reloaded into the project with FamilyOption as the load options, and
                // closed without a second save; the reloaded Family goes back to
                // AddFamilySymbolToDocument.
                familyDoc.Save();
                family = familyDoc.LoadFamily(uiapp.ActiveUIDocument.Document, new FamilyOption());
                familyDoc.Close(false);

                Logger.Info("End AddMetaDataToFamily");
                return family;
            }
        }

        /// <summary>
        /// Writes the V2 MID/ metadata set into a freshly loaded family. A family that already
        /// holds MID/isMIDElement only gets its category aligned and is reloaded, and for PUBLIC or
        /// BRIDGE access its access parameters are then rewritten. Otherwise the category is set
        /// when valid and the parameters are added, with optional ones written only when their
        /// value is non-empty.
        /// </summary>
        private Family AddMetaDataToFamilyV2(UIApplication uiapp, Family family, string category, int metadataVersion, string accessType, string accessId, string publisherAccessType, string publisherAccessId, string publisherName, string productId, string releaseId, string variantId, string productName, int releaseNumber, string releaseCreationDate, string variantCreationDate, string assemblyName, string authoringApp, string authoringAppVersion, string revitVersion, bool isConfigurable, string representation, string inputsBase64Encoded, string thumbnail, string behavior)
        {
            Logger.Info($"Start AddMetaDataToFamilyV2, category: {category}, family: {family}");
            Autodesk.Revit.DB.Document doc = uiapp.ActiveUIDocument.Document;

            using (Autodesk.Revit.DB.Document familyDoc = doc.EditFamily(family))
            {
                FamilyManager familyManager = familyDoc.FamilyManager;
                // Unlike AddMetaDataToFamily, MID/isMIDElement alone decides the short path here.
                if (familyManager.GetParameters().Any(param => param.Definition.Name == "MID/isMIDElement"))
                {
                    Logger.Info("End AddMetaDataToFamily, already added the shared parameters to the family");
                    Category categoryObj = GetCategoryByName(doc, category);
                    if (categoryObj != null)
                    {
                        if (family.FamilyCategory.Name != categoryObj.Name)
                        {
                            //change the category default is generic
                            using (Transaction tr = new Transaction(familyDoc))
                            {
                                tr.Start("Change Category");
                                familyDoc.OwnerFamily.FamilyCategory = categoryObj;
                                tr.Commit();
                            }
                        }
                    }
                    else
                    {
                        Logger.Warn($"Could not find category '{category}'.");
                    }
                    // The family is reloaded before the access update, because
                    // UpdateAccessMetaDataToFamily opens the family again through the project with
                    // EditFamily.
                    family = familyDoc.LoadFamily(uiapp.ActiveUIDocument.Document, new FamilyOption());
                    familyDoc.Close(false);
                    // The comparison ignores case, so public or Bridge also qualify.
                    if (string.Compare(accessType, "PUBLIC", true) == 0 || string.Compare(accessType, "BRIDGE", true) == 0)
                    {
                        Logger.Info("Update meta data for public and bridge access type");
                        family = UpdateAccessMetaDataToFamily(uiapp, family, category, metadataVersion, accessType, accessId);
                    }
                    return family;
                }

                Family ownerFamily = familyDoc.OwnerFamily;

                // Validate and set category
                Category familyCategory = GetCategoryByName(uiapp.ActiveUIDocument.Document, category);
                // Same check as in AddMetaDataToFamily: an unsuitable category is dropped and the
                // family keeps its own.
                if (familyCategory != null && !ownerFamily.IsAppropriateCategoryId(familyCategory.Id))
                {
                    Logger.Warn($"Category '{category}' is not appropriate for this family type");
                    familyCategory = null;
                }

                if (familyCategory != null)
                {
                    using (Transaction tr = new Transaction(familyDoc))
                    {
                        tr.Start("Change Category");
                        ownerFamily.FamilyCategory = familyCategory;
                        tr.Commit();
                    }
                }
                else
                {
                    Logger.Warn($"Could not find or set category '{category}'");
                }

                // Parameters are added straight away; this path runs only for families without
                // MID/isMIDElement.
                using (Transaction tr = new Transaction(familyDoc))
                {
                    Logger.Info("Start add Metadata Parameters");
                    tr.Start("Add Metadata Parameters");
                    FamilyParameter isMidElementParam = familyManager.AddParameter("MID/isMIDElement", GroupTypeId.Data, SpecTypeId.Boolean.YesNo, false);
                    familyManager.SetFormula(isMidElementParam, "1 > 0");
                    FamilyParameter metadataVersionParam = familyManager.AddParameter("MID/metadataVersion", GroupTypeId.Data, SpecTypeId.Int.Integer, false);
                    // metadataVersion and releaseNumber are written as unquoted integer formulas,
                    // while the string fields are quoted literals.
                    familyManager.SetFormula(metadataVersionParam, Convert.ToString(metadataVersion));
                    FamilyParameter accessTypeParam = familyManager.AddParameter("MID/accessType", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(accessTypeParam, "\"" + accessType + "\"");
                    FamilyParameter accessIdParam = familyManager.AddParameter("MID/accessId", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(accessIdParam, "\"" + accessId + "\"");

                    // The publisher fields, creation dates, representation, thumbnail and behavior
                    // are optional: a null or empty value adds no parameter at all rather than an
                    // empty one.
                    if (!string.IsNullOrEmpty(publisherAccessType))
                    {
                        FamilyParameter publisherAccessTypeParam = familyManager.AddParameter("MID/publisherAccessType", GroupTypeId.Data, SpecTypeId.String.Text, false);
                        familyManager.SetFormula(publisherAccessTypeParam, "\"" + publisherAccessType + "\"");
                    }

                    if (!string.IsNullOrEmpty(publisherAccessId))
                    {
                        FamilyParameter publisherAccessIdParam = familyManager.AddParameter("MID/publisherAccessId", GroupTypeId.Data, SpecTypeId.String.Text, false);
                        familyManager.SetFormula(publisherAccessIdParam, "\"" + publisherAccessId + "\"");
                    }

                    if (!string.IsNullOrEmpty(publisherName))
                    {
                        FamilyParameter publisherNameParam = familyManager.AddParameter("MID/publisherName", GroupTypeId.Data, SpecTypeId.String.Text, false);
                        // A formula's text can't hold a double quote: write it as two single quotes, as Revit users do
                        familyManager.SetFormula(publisherNameParam, "\"" + publisherName.Replace("\"", "''") + "\"");
                    }

                    FamilyParameter productIdParam = familyManager.AddParameter("MID/productId", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(productIdParam, "\"" + productId + "\"");
                    FamilyParameter releaseIdParam = familyManager.AddParameter("MID/releaseId", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(releaseIdParam, "\"" + releaseId + "\"");
                    FamilyParameter variantIdParam = familyManager.AddParameter("MID/variantId", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(variantIdParam, "\"" + variantId + "\"");

                    FamilyParameter productNameParam = familyManager.AddParameter("MID/productName", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    // The null-conditional call turns a null productName into an empty literal,
                    // giving the formula ""; embedded double quotes become two single quotes, as
                    // for publisherName.
                    familyManager.SetFormula(productNameParam, "\"" + productName?.Replace("\"", "''") + "\"");
                    FamilyParameter releaseNumberParam = familyManager.AddParameter("MID/releaseNumber", GroupTypeId.Data, SpecTypeId.Int.Integer, false);
                    familyManager.SetFormula(releaseNumberParam, Convert.ToString(releaseNumber));
                    if (!string.IsNullOrEmpty(releaseCreationDate))
                    {
                        FamilyParameter releaseCreationDateParam = familyManager.AddParameter("MID/releaseCreationDate", GroupTypeId.Data, SpecTypeId.String.Text, false);
                        familyManager.SetFormula(releaseCreationDateParam, "\"" + releaseCreationDate + "\"");
                    }
                    if (!string.IsNullOrEmpty(variantCreationDate))
                    {
                        FamilyParameter variantCreationDateParam = familyManager.AddParameter("MID/variantCreationDate", GroupTypeId.Data, SpecTypeId.String.Text, false);
                        familyManager.SetFormula(variantCreationDateParam, "\"" + variantCreationDate + "\"");
                    }
                    FamilyParameter assemblyNameParam = familyManager.AddParameter("MID/assemblyName", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(assemblyNameParam, "\"" + assemblyName?.Replace("\"", "''") + "\"");
                    FamilyParameter authoringAppParam = familyManager.AddParameter("MID/authoringApp", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(authoringAppParam, "\"" + authoringApp + "\"");
                    FamilyParameter authoringAppVersionParam = familyManager.AddParameter("MID/authoringAppVersion", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(authoringAppVersionParam, "\"" + authoringAppVersion + "\"");
                    FamilyParameter revitVersionParam = familyManager.AddParameter("MID/revitVersion", GroupTypeId.Data, SpecTypeId.String.Text, false);
                    familyManager.SetFormula(revitVersionParam, "\"" + revitVersion + "\"");
                    FamilyParameter isConfigurableParam = familyManager.AddParameter("MID/isConfigurable", GroupTypeId.Data, SpecTypeId.Boolean.YesNo, false);
                    // 0 > 1 evaluates to No, so the flag is always written as a boolean formula,
                    // whichever way it is set.
                    familyManager.SetFormula(isConfigurableParam, isConfigurable ? "1 > 0" : "0 > 1");
                    if (!string.IsNullOrEmpty(representation))
                    {
                        FamilyParameter representationParam = familyManager.AddParameter("MID/representation", GroupTypeId.Data, SpecTypeId.String.Text, false);
                        familyManager.SetFormula(representationParam, "\"" + representation + "\"");
                    }
                    if (!string.IsNullOrEmpty(thumbnail))
                    {
                        FamilyParameter thumbnailParam = familyManager.AddParameter("MID/thumbnail", GroupTypeId.Data, SpecTypeId.String.Text, false);
                        familyManager.SetFormula(thumbnailParam, "\"" + thumbnail + "\"");
                    }
                    if (!string.IsNullOrEmpty(behavior))
                    {
                        FamilyParameter behaviorParam = familyManager.AddParameter("MID/behavior", GroupTypeId.Data, SpecTypeId.String.Text, false);
                        familyManager.SetFormula(behaviorParam, "\"" + behavior + "\"");
                    }

                    // As in AddMetaDataToFamily, only this parameter is guarded: a failure adding
                    // or setting it is logged and the rest still commits.
                    try
                    {
                        FamilyParameter inputsBase64EncodedParam = familyManager.AddParameter("MID/inputsBase64Encoded", GroupTypeId.Data, SpecTypeId.String.Text, false);
                        familyManager.SetFormula(inputsBase64EncodedParam, "\"" + inputsBase64Encoded + "\"");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in Adding inputsBase64Encoded MetaData To Family", ex);
                    }

                    tr.Commit();

                    Logger.Info("End add Metadata Parameters");
                }

                // Saved, reloaded into the project and closed without saving again; the reloaded
                // Family goes back to AddFamilySymbolToDocumentV2.
                familyDoc.Save();
                family = familyDoc.LoadFamily(uiapp.ActiveUIDocument.Document, new FamilyOption());
                familyDoc.Close(false);

                Logger.Info("End AddMetaDataToFamily");
                return family;
            }
        }
    }
}
