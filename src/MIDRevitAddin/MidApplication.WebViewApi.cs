/*
 * Exposes operations on the add-in's main application class that place, replace and edit family
 * instances and that return facts about the active Revit document as JSON strings. The insert and
 * place methods pack their arguments into a string-keyed dictionary and pass it to
 * InsertHostWindow.MakeRequest from a delegate queued on the calling thread's dispatcher. The
 * replace methods forward to the matching insert method. The edit methods read the family's
 * parameter values from the active document, load them into EditInPlaceHostWindow and activate
 * that window. The two write methods hand their payload to an external event handler and wait up
 * to 30 seconds for it to signal completion.
 */
using Autodesk.Revit.UI;
using MIDRevitAddin.ExternalEventHandlers;
using MIDRevitAddin.Utils;
using Newtonsoft.Json;
using System.Windows;
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using MIDAddins.CacheDBUtils;
using MIDRevitAddin;
using MIDRevitAddinCore.Common.Utils;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Threading.Tasks;
using MID.AddIn.Common;
using MID.AddIn.Common.Logger;

using Task = System.Threading.Tasks.Task;
using MID.RevitAddin.Common.DTO;
using MID.RevitAddin.Common.IdlingEvent;

namespace MIDRevitAddin
{
    partial class MidApplication : IExternalApplication
    {
        /// <summary>
        /// Builds the request inside a delegate queued with
        /// Dispatcher.CurrentDispatcher.InvokeAsync, which uses the dispatcher of whatever thread
        /// calls this method. The await resumes only after that delegate has run. The dictionary
        /// keys are the contract with the request handler, so renaming one changes what the handler
        /// reads.
        /// </summary>
        public async Task InsertRFAInstanceFromBCDAsync(string tenancyId, string contentId, string variantId, string signedBCDUrl, 
            string familyName, string category, string engineVersion, int productReleaseNumber, string modelState, string inputParameters, string folderUrn, string targetTenancyId,
            DateTime startTime)
        {
            Logger.Info($"Start InsertRFAInstanceFromBCDAsync, signedBCDUrl: {signedBCDUrl}, category: {category}");

            // The status bar text is set before the request is queued, so the user sees it while
            // the local generation request is being prepared.
            Instance.AddinUi.SetInformedDesignStatusBarText("Generating RFA locally – this may take a few seconds. The cloud process will continue in the background.");

            await Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                var data = new Dictionary<string, object>
                {
                    { "signedBCDUrl", signedBCDUrl },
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
                    { "startTime", startTime }
                };
                Logger.Info("Make a request to insert RFA generated from BCD");
                // If InsertHostWindow is null, no request is made and nothing reports it; the
                // method still logs its end and completes normally.
                InsertHostWindow?.MakeRequest(RequestType.PlaceRFAFamilyInstanceFromBCD, data);
            });

            Logger.Info("End InsertRFAInstanceFromBCDAsync");
        }

        /// <summary>
        /// Follows the same flow as InsertRFAInstanceFromBCDAsync but sends the V2 metadata set
        /// instead of tenancy and model-state fields. It uses the same RequestType, so the handler
        /// must tell the two payloads apart by the keys present.
        /// </summary>
        public async Task InsertRFAInstanceFromBCDAsyncV2(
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
            string? representation,
            string inputsBase64Encoded,
            string thumbnail,
            string familyName,
            string behavior,
            string category,
            string signedBCDUrl,
            DateTime startTime,
            InsertRFAMetadataV2 analyticsMetadata)
        {
            Logger.Info($"Start InsertRFAInstanceFromBCDAsyncV2, signedBCDUrl: {signedBCDUrl}, category: {category}");

            Instance.AddinUi.SetInformedDesignStatusBarText("Generating RFA locally – this may take a few seconds. The cloud process will continue in the background.");

            await Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                var data = new Dictionary<string, object>
                {
                    { "signedBCDUrl", signedBCDUrl },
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
                    { "behavior", behavior },
                    { "inputsBase64Encoded", inputsBase64Encoded },
                    { "thumbnail", thumbnail },
                    { "startTime", startTime },
                    { "analyticsMetadata", analyticsMetadata }
                };

                // Adds representation only when it is non-empty, so the handler sees the key
                // missing rather than null or blank. PlaceRevitFamilyToProjectV2 adds the key
                // unconditionally.
                if (!string.IsNullOrEmpty(representation))
                {
                    data.Add("representation", representation);
                }

                Logger.Info("Make a request to insert RFA generated from BCD");
                // As in the V1 method, a null InsertHostWindow silently skips the request.
                InsertHostWindow?.MakeRequest(RequestType.PlaceRFAFamilyInstanceFromBCD, data);
            });

            Logger.Info("End InsertRFAInstanceFromBCDAsyncV2");
        }

        /// <summary>
        /// Forwards every argument unchanged to InsertRFAInstanceFromBCDAsyncV2, so a replace
        /// produces exactly the same PlaceRFAFamilyInstanceFromBCD request and status bar text as
        /// an insert.
        /// </summary>
        public async Task ReplaceRFAInstanceFromBCDAsyncV2(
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
            string? representation,
            string inputsBase64Encoded,
            string thumbnail,
            string familyName,
            string behavior,
            string category,
            string signedBCDUrl,
            DateTime startTime,
            InsertRFAMetadataV2 analyticsMetadata)
        {
            // Argument order must match the insert method's parameter list exactly. Many
            // parameters are adjacent strings, so a swap would still compile.
            await InsertRFAInstanceFromBCDAsyncV2(
                metadataVersion,
                accessType,
                accessId,
                publisherAccessType,
                publisherAccessId,
                publisherName,
                productId,
                releaseId,
                variantId,
                productName,
                releaseNumber,
                releaseCreationDate,
                variantCreationDate,
                assemblyName,
                authoringApp,
                authoringAppVersion,
                revitVersion,
                isConfigurable,
                representation,
                inputsBase64Encoded,
                thumbnail,
                familyName,
                behavior,
                category,
                signedBCDUrl,
                startTime,
                analyticsMetadata);
        }

        /// <summary>
        /// Forwards unchanged to InsertRFAInstanceFromBCDAsync, so a V1 replace is
        /// indistinguishable from a V1 insert at the request level.
        /// </summary>
        public async Task ReplaceRFAInstanceFromBCDAsync(string tenancyId, string contentId, string variantId, string signedBCDUrl,
            string familyName, string category, string engineVersion, int productReleaseNumber, string modelState, string inputParameters, string folderUrn, string targetTenancyId,
            DateTime startTime)
        {
            await InsertRFAInstanceFromBCDAsync(tenancyId, contentId, variantId, signedBCDUrl,
            familyName, category, engineVersion, productReleaseNumber, modelState, inputParameters, folderUrn, targetTenancyId, startTime);
        }

        /// <summary>
        /// Differs from the BCD insert in two ways: it sends rfaFilePath instead of signedBCDUrl,
        /// and it uses the PlaceRFAFamilyInstance request type. It sets no status bar text and
        /// passes no startTime.
        /// </summary>
        public async Task PlaceRevitFamilyToProject(string rfaFilePath, string familyName, string category,
            string tenancyId, string contentId, string variantId, string engineVersion, int productReleaseNumber, string modelState, string inputParameters, string folderUrn, string targetTenancyId)
        {
            Logger.Info($"Start PlaceRevitFamilyToProject, rfaFilePath: {rfaFilePath}, category: {category}");
            // Queued on the calling thread's dispatcher like the other insert methods; the await
            // returns once the request delegate has executed.
            await Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                var data = new Dictionary<string, object>
                {
                    { "rfaFilePath", rfaFilePath },
                    { "familyName", familyName },
                    { "category", category },
                    { "tenancyId", tenancyId },
                    { "contentId", contentId },
                    { "variantId", variantId },
                    { "engineVersion", engineVersion },
                    { "release", productReleaseNumber},
                    { "modelState", modelState },
                    { "inputParameters", inputParameters },
                    { "folderUrn", folderUrn },
                    { "targetTenancyId", targetTenancyId }
                };
                Logger.Info("Make a request to insert RFA");
                InsertHostWindow?.MakeRequest(RequestType.PlaceRFAFamilyInstance, data);
            });

            Logger.Info("End PlaceRevitFamilyToProject");
        }

        /// <summary>
        /// V2 counterpart of PlaceRevitFamilyToProject. Unlike InsertRFAInstanceFromBCDAsyncV2, it
        /// always includes the representation key, even when the value is null or empty.
        /// </summary>
        public async Task PlaceRevitFamilyToProjectV2(string rfaFilePath, string familyName, string category,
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
            InsertRFAMetadataV2 analyticsMetadata)
        {
            Logger.Info($"Start PlaceRevitFamilyToProjectV2, rfaFilePath: {rfaFilePath}, category: {category}");
            await Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                var data = new Dictionary<string, object>
                {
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
                    { "releaseNumber", releaseNumber},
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
                    { "analyticsMetadata", analyticsMetadata }
                };

                Logger.Info("Make a request to insert RFA");
                InsertHostWindow?.MakeRequest(RequestType.PlaceRFAFamilyInstance, data);
            });

            Logger.Info("End PlaceRevitFamilyToProjectV2");
        }

        /// <summary>
        /// Runs entirely on the calling thread with no awaited step, so the returned task is
        /// already complete when the method returns. It reads the active document directly through
        /// m_UIApplication.
        /// </summary>
        public async Task EditInstanceInTheProject(
            string rfaFilePath, string familyName, string category,
            string tenancyId, string contentId, string variantId, string engineVersion, int productReleaseNumber, string modelState, string inputParameters, string folderUrn, string targetTenancyId)
        {
            Logger.Info($"Start EditInstanceInTheProject, rfaFilePath: {rfaFilePath}, category: {category}");

           
                // The scanner looks up parameter values for familyName in the active document.
                // Only the parameter part of the result is passed on to the edit window.
                FamilyTypeInfoScanner scanner = new FamilyTypeInfoScanner();
                var familyTypeInfo = scanner.getFamilyParameterValues(m_UIApplication.ActiveUIDocument.Document, familyName);

                EditInPlaceHostWindow.LoadRFAData(rfaFilePath, familyName, category, tenancyId, contentId, variantId, familyTypeInfo.parameter, productReleaseNumber, modelState, inputParameters, folderUrn, targetTenancyId, engineVersion);
                Logger.Info("Load data into edit hosting window");

            // Activate runs after the data load, so the window is brought forward already holding
            // the new family's data.
            EditInPlaceHostWindow.Activate();
            
            Logger.Info("End EditInstanceInTheProject");

        }

        /// <summary>
        /// V2 counterpart of EditInstanceInTheProject. It uses the same scan, load and activate
        /// order, and passes the scanned parameters by name at the end of LoadRFADataV2.
        /// </summary>
        public async Task EditInstanceInTheProjectV2(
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
            string behavior)
        {
            Logger.Info($"Start EditInstanceInTheProjectV2, rfaFilePath: {rfaFilePath}, category: {category}");

            
            FamilyTypeInfoScanner scanner  = new FamilyTypeInfoScanner();
            // Reads the active document synchronously on the calling thread, as the V1 edit method
            // does.
            var familyTypeInfo= scanner.getFamilyParameterValues(m_UIApplication.ActiveUIDocument.Document,familyName);

            EditInPlaceHostWindow.LoadRFADataV2(
                rfaFilePath,
                familyName,
                category,
                metadataVersion,
                accessType,
                accessId,
                publisherAccessType,
                publisherAccessId,
                publisherName,
                productId,
                releaseId,
                variantId,
                productName,
                releaseNumber,
                releaseCreationDate,
                variantCreationDate,
                assemblyName,
                authoringApp,
                authoringAppVersion,
                revitVersion,
                isConfigurable,
                representation,
                inputsBase64Encoded,
                thumbnail,
                behavior,
                parameter: familyTypeInfo.parameter);
            Logger.Info($"Load data into edit hosting window");

            // Activates the window only after LoadRFADataV2 returns, so the window is shown with
            // the V2 metadata already loaded.
            EditInPlaceHostWindow.Activate();

            Logger.Info("End EditInstanceInTheProjectV2");
        }

        /// <summary>
        /// Opens the cache database for the running Revit version and takes the first entry under
        /// key whose Type is "RFA" and whose Modelstate equals modelState. It rewrites that entry's
        /// FilePath and stores it again under the same key and type. If no entry matches, nothing
        /// is written.
        /// </summary>
        private void HandleRFAFilePathChange(string key, string newFilePath, string modelState)
        {
            var cachedb = CacheFactory.CreateRevitCacheDB(GetApplicationVersionNumber());
            var metadataEntry = cachedb.Get(key)
            .FirstOrDefault(x => x.Type == "RFA" && x.Modelstate == modelState);

            if (metadataEntry != null)
            {
                metadataEntry.FilePath = newFilePath;
                // Writes the modified entry back through AddMetaInfo. Changing the returned object
                // alone is not shown to persist anything.
                cachedb.AddMetaInfo(key, metadataEntry.Type, metadataEntry);
            }
        }
        /// <summary>
        /// Records the selection first, then raises the external event. The edit-in-place window is
        /// opened from the event's handler rather than directly from this call.
        /// </summary>
        public void SelectAndEditMidInstance(string elementId)
        {
            SelectedMidInstance.SelectMidInstance(elementId, m_UIApplication.ActiveUIDocument);
            m_OnShowEditInPlaceExternalEvent.Raise();
        }

        /// <summary>
        /// Returns an empty string, not "[]", when no document is active. Otherwise it returns the
        /// instance list with camelCase property names.
        /// </summary>
        public string GetAllMIDInstancesData()
        {
            Logger.Info("Start GetAllMIDInstancesData()");
            if (m_UIApplication.ActiveUIDocument == null)
            {
                return string.Empty;
            }
     
            // The false argument is passed through to GetMidInstancesDataFromDocument unchanged.
            var jsonData = JsonConvert.SerializeObject(GetMidInstancesDataFromDocument(false), new JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            });

            Logger.Info("End GetAllMIDInstancesData()");
            return jsonData;
        }

        /// <summary>
        /// Mutates ReleaseFamilyName on the given objects in place and returns the same list.
        /// Instances with a null ReleaseId are left untouched.
        /// </summary>
        private List<MidInstanceData> UpdateReleaseFamilyName(List<MidInstanceData> midInstanceDatas)
        {
            var releaseIdToFamilyNames = new Dictionary<string, List<string>>();
            var variantsData = new Dictionary<string, MidInstanceData>();
            // Keys by VariantId so each variant contributes one family name, however many placed
            // instances share it. When several instances share a variant, the last one wins.
            foreach (var instance in midInstanceDatas.Where(instance => instance.ReleaseId != null).ToList())
            {
                variantsData[instance.VariantId] = instance;
            }

            // Groups the per-variant family names by ReleaseId. For example, variants V1 "Door_1"
            // and V2 "Door_2" under release R give R -> ["Door_1", "Door_2"].
            foreach (var instance in variantsData.Values)
            {
                if (releaseIdToFamilyNames.ContainsKey(instance.ReleaseId))
                {
                    releaseIdToFamilyNames[instance.ReleaseId].Add(instance.FamilyName);
                }
                else
                {
                    releaseIdToFamilyNames[instance.ReleaseId] = new List<string> { instance.FamilyName };
                }
            }

            var releaseNames = new Dictionary<string, string>();
            foreach (var item in releaseIdToFamilyNames)
            {
                releaseNames[item.Key] = GetReleaseFamilyNameFromList(item.Value);
            }

            // Every instance with a ReleaseId has its release in releaseNames, because both
            // dictionaries were built from the same non-null-ReleaseId instances.
            midInstanceDatas.ForEach(midInstance =>
            { 
                if(midInstance.ReleaseId != null)
                {
                    midInstance.ReleaseFamilyName = releaseNames[midInstance.ReleaseId];
                }
            });

            return midInstanceDatas;
        }

        /// <summary>
        /// Derives one display name for a release from its variants' family names. Several names
        /// give their longest common prefix with at most one trailing underscore removed. A single
        /// name has a trailing "_&lt;digits&gt;" suffix removed. An empty list gives an empty
        /// string.
        /// </summary>
        private string GetReleaseFamilyNameFromList(List<string> familyNames)
        {
            if (familyNames.Count > 1)
            {
                // Takes characters of the first name while every name has the same character at
                // that index. For example, "Door_1" and "Door_2" give "Door_", while "Chair_10"
                // and "Chair_11" give "Chair_1".
                var releaseFamilyName = new string(familyNames.First().TakeWhile((c, i) => familyNames.All(s => i < s.Length && s[i] == c)).ToArray());
                // Only one trailing underscore is removed, so "Door_" becomes "Door". A prefix
                // with no trailing underscore, such as "Chair_1", is returned as is.
                if (releaseFamilyName.EndsWith("_"))
                {
                    releaseFamilyName = releaseFamilyName.Substring(0, releaseFamilyName.Length - 1);
                }
                return releaseFamilyName;
            } else if(familyNames.Count == 1)
            {
                // Removes an underscore followed by digits only at the end of the name. "Door_12"
                // becomes "Door", while "Door_A" or "Table" stay unchanged.
                return Regex.Replace(familyNames[0], @"_\d+$", "");
            } else
            {
                // Not reached from UpdateReleaseFamilyName, because every list it builds holds at
                // least one name.
                return "";
            }
        }

        /// <summary>
        /// Returns every FamilyInstance in the active document when familyName is null. Otherwise
        /// it returns only those whose SYMBOL_NAME_PARAM value equals the argument under
        /// FilterStringEquals.
        /// </summary>
        public string GetAllFamilyInstances(string familyName = null)
        {
            Logger.Info("Start GetAllFamilyInstances()");
            if (m_UIApplication.ActiveUIDocument == null)
            {
                return string.Empty;
            }

            FilteredElementCollector collector = new FilteredElementCollector(m_UIApplication.ActiveUIDocument.Document);

            IList<Element> instances;
            if (familyName == null) {
               instances = collector.OfClass(typeof(FamilyInstance)).ToElements();
            }
            else
            {
                // The filter reads SYMBOL_NAME_PARAM from each element, so the argument is
                // compared with that parameter's value rather than with a Family object's name.
                ParameterValueProvider pvp = new ParameterValueProvider(new ElementId(BuiltInParameter.SYMBOL_NAME_PARAM));
                FilterStringRuleEvaluator fRule = new FilterStringEquals();
                var parameterFilter = new ElementParameterFilter(new FilterStringRule(pvp, fRule, familyName));
                instances = collector.OfClass(typeof(FamilyInstance)).WherePasses(parameterFilter).ToElements();
            } 
          
            // Serialized without the camelCase resolver, so property names keep
            // FamilyDataInstance's default JSON casing, unlike most methods here.
            var jsonData = JsonConvert.SerializeObject(instances.Select(element => new FamilyInstanceData(element)).ToList());

            Logger.Info("End GetAllFamilyInstances()");
            return jsonData;
        }

        /// <summary>
        /// Returns an empty string both when no document is active and when no family name matches.
        /// A null familyName matches nothing, because Name.Equals(null) is false.
        /// </summary>
        public string GetFamilyByName(string familyName = null)
        {
            Logger.Info("Start GetFamilyByName()");
            if (m_UIApplication.ActiveUIDocument == null)
            {
                return string.Empty;
            }

            FilteredElementCollector collector = new FilteredElementCollector(m_UIApplication.ActiveUIDocument.Document);
            List<Family> allFamilies = collector.OfClass(typeof(Family))
                                                .Cast<Family>()
                                                .ToList();

            // String.Equals here is ordinal and case-sensitive, and the first family in collector
            // order wins.
            Family matchingFamily = allFamilies.FirstOrDefault(f => f.Name.Equals(familyName));

            // This early return skips the end log line.
            if (matchingFamily == null) {
                return string.Empty;
            }
             
            // Uses default serialization casing like GetAllFamilyInstances, not the camelCase
            // settings.
            var jsonData = JsonConvert.SerializeObject(new FamilyData(matchingFamily));

            Logger.Info("End GetFamilyByName()");
            return jsonData;
        }

        /// <summary>
        /// Returns null rather than an empty string when no document is active, so callers must
        /// handle both kinds of "no data" result across these methods.
        /// </summary>
        public string GetActiveDocumentInfo()
        {
            Logger.Info("Start GetActiveDocumentInfo()");
            var doc = m_UIApplication.ActiveUIDocument?.Document;
            if (doc == null)
            {
                return null;
            }

            // PathName is empty for a document that has never been saved, and title is still
            // filled in.
            var datas = new { path = doc.PathName, title = doc.Title };
            return JsonConvert.SerializeObject(datas, new JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            });
        }

        /// <summary>
        /// Reports only whether the window reference is non-null, not whether the window is
        /// visible.
        /// </summary>
        public bool IsEditDialogOpen()
        {
            return EditInPlaceHostWindow != null;
        }

        /// <summary>
        /// Gathers a few project-level facts about the active document and returns them as
        /// camelCase JSON, or an empty string when there is no active document.
        /// </summary>
        public string GetRevitProjectInfo()
        {
            Logger.Info("Start GetRevitProjectInfo()");
            if (m_UIApplication.ActiveUIDocument == null || m_UIApplication.ActiveUIDocument.Document == null)
            {
                return string.Empty;
            }

            ProjectInfo projectInfo = m_UIApplication.ActiveUIDocument.Document.ProjectInformation;
            Parameter indSampleProjectParameter = projectInfo?.LookupParameter("INDSampleProject");
            // Counts the project as a sample project whenever a parameter named "INDSampleProject"
            // exists on the project information. Its value is not read.
            bool isSampleProject = indSampleProjectParameter != null;

            var data = new
            {
                isSampleProject = isSampleProject,
                cloudModelGuid = m_UIApplication.ActiveUIDocument.Document.CreationGUID,
                isCloudModel = m_UIApplication.ActiveUIDocument.Document.IsModelInCloud,
                cloudModelUrn = m_UIApplication.ActiveUIDocument.Document.GetCloudModelUrn()
            };

            var jsonString = JsonConvert.SerializeObject(data, new JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            });
            Logger.Info("End GetRevitProjectInfo()");
            return jsonString;
        }

        public string GetRevitFamilyData()
        {
            // The null-conditional chain can pass a null document to GetFamilyDocumentData.
            // Whatever that service returns is serialized as is.
            var family = FamilyDocumentService.GetFamilyDocumentData(m_UIApplication?.ActiveUIDocument?.Document);
            return JsonConvert.SerializeObject(family, new JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            });
        }
        /// <summary>
        /// Uses the TaskCompletionSource as a handshake with the external event handler. The
        /// handler completes, faults or cancels tcs when Revit runs the event.
        /// </summary>
        public async Task WriteFamilyRulesData(string familyRulesJson)
        {
            var tcs = new TaskCompletionSource<bool>();

            // Configure the handler with the request and completion source
            m_WriteFamilyRulesDataEventHandler.SetParameters(familyRulesJson, tcs);

            // Raise the external event and wait for completion
            m_WriteFamilyRulesDataExternalEvent.Raise();

            // Races the handler's task against a 30-second delay. The raised event is not
            // withdrawn on timeout, so the write can still run after the TimeoutException is
            // thrown.
            var completed = await Task.WhenAny(tcs.Task, Task.Delay(TimeSpan.FromSeconds(30)));
            if (completed == tcs.Task)
            {
                // Awaiting the finished task again rethrows any exception the handler set on tcs,
                // so handler failures reach the caller.
                await tcs.Task;
            }
            else
            {
                throw new TimeoutException("Operation timed out. Please close any open native Revit modals before retrying.");
            }
        }

        /// <summary>
        /// Reads the stored rules directly on the calling thread, with no external event round
        /// trip, and passes a possibly null document to FamilyRulesStorage.
        /// </summary>
        public string ReadFamilyRulesData()
        {
            var document = m_UIApplication?.ActiveUIDocument?.Document;
            
            return FamilyRulesStorage.ReadFamilyRulesData(document);
        }

        /// <summary>
        /// Same handshake as WriteFamilyRulesData. typeName is passed through to the handler; when
        /// it is null, the handler decides which type the parameters apply to.
        /// </summary>
        public async Task UpdateFamilyParameters(string parametersJson, string typeName = null)
        {
            var tcs = new TaskCompletionSource<bool>();

            // Configure the handler with the request and completion source
            m_UpdateFamilyParametersEventHandler.SetParameters(parametersJson, typeName, tcs);

            // Raise the external event and wait for completion
            m_UpdateFamilyParametersExternalEvent.Raise();

            // The 30-second wait applies from the moment the event is raised, including any time
            // Revit spends before it dispatches the event.
            var completed = await Task.WhenAny(tcs.Task, Task.Delay(TimeSpan.FromSeconds(30)));
            if (completed == tcs.Task)
            {
                await tcs.Task;
            }
            else
            {
                // The timeout does not cancel the raised event, so the parameter update may still
                // be applied later.
                throw new TimeoutException("Operation timed out. Please close any open native Revit modals before retrying.");
            }
        }
    }
}
