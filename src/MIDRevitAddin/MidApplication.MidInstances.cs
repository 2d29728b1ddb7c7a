/*
 * Answers web-panel requests and tracks Revit model changes for MID family instances, meaning
 * instances whose family type has the parameter "MID/isMIDElement" set to 1. Incoming commands are
 * looked up by name in a handler table that is built on first use. Each handler builds a reply
 * WebMessage that carries the request's Id and posts it back to the named messenger. The full
 * instance list is cached per document key, while a separate _midInstances list is kept in step
 * with added and deleted elements, and those changes are broadcast. Selection, placement and
 * project-browser actions all work on the active UI document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MID.AddIn.Common.Logger;
using MIDRevitAddin.Utils;
using MIDRevitAddinCore.Common.Utils;
using MIDRevitAddinCore.Common.WebMessage;
using Newtonsoft.Json;

namespace MIDRevitAddin
{
    partial class MidApplication : IExternalApplication
    {
        /// <summary>
        /// The table is built on first access and kept in _methodHandlers, so later reads reuse it.
        /// Synchronous handlers return Task.CompletedTask so that every entry fits the
        /// Func&lt;string, WebMessage, Task&gt; signature; only GET_BIM_PROPERTIES awaits before
        /// posting its reply.
        /// </summary>
        private Dictionary<string, Func<string, WebMessage, Task>> MethodHandlers =>
            this._methodHandlers ?? (this._methodHandlers = new()
            {
                {"GET_CURRENT_THEME", (messengerName, webMessage) => {
                    PostWebMessage(messengerName, GetCurrentThemeWebMessage(webMessage));
                    return Task.CompletedTask;
                }},
                { "GET_ALL_INSTANCE_DATA", (messengerName, webMessage) => {
                    PostWebMessage(messengerName, GetMidAllInstanceWebMessage(webMessage));
                    return Task.CompletedTask;
                }},
                { "GET_BIM_PROPERTIES", async (messengerName, webMessage) => {
                    var response = await GetBIMPropertiesWebMessage(webMessage);
                    PostWebMessage(messengerName, response);
                }},
                { "GET_ALLOWED_CATEGORIES", (messengerName, webMessage) => {
                    PostWebMessage(messengerName, GetAllowedCategoriesWebMessage(webMessage));
                    return Task.CompletedTask;
                }}
            });

        /// <summary>
        /// Created on first access and reused for every later BIM property request.
        /// </summary>
        private BIMPropertyService BimPropertyService
        {
            get
            {
                return this._bimPropertyService ?? (this._bimPropertyService = new BIMPropertyService());
            }
        }

        public bool IsMidElement(Element element)
        {
            // The check reads the family type (Symbol), not the instance. A missing parameter
            // gives null, which never equals 1, and any element that is not a FamilyInstance, null
            // included, returns false.
            return (element is FamilyInstance familyInstance) && familyInstance.Symbol.LookupParameter("MID/isMIDElement")?.AsInteger() == 1;
        }

        private List<MidInstanceData> FilterAndGetMidInstanceData(IEnumerable<ElementId> elementIds)
        {
            var midInstanceDatas = new List<MidInstanceData>();
            foreach (var id in elementIds)
            {
                // An id with no element in the document gives null here; IsMidElement then rejects
                // it, so such ids are skipped.
                var revitElement = this.m_UIApplication.ActiveUIDocument.Document.GetElement(id);

                if (IsMidElement(revitElement))
                {

                    midInstanceDatas.Add(new MidInstanceData(revitElement));
                }
            }



            // The list is passed through UpdateReleaseFamilyName, and the list it returns is what
            // the caller receives.
            midInstanceDatas = this.UpdateReleaseFamilyName(midInstanceDatas);

            return midInstanceDatas;
        }

        private List<MidInstanceData> GetMidInstancesDataFromDocumentCore()
        {
            // The collector keeps family instances to which the named shared parameter applies;
            // the value must still be 1 on the type, which IsMidElement checks below.
            var elementIterator = new FilteredElementCollector(this.m_UIApplication.ActiveUIDocument.Document)
    .OfClass(typeof(FamilyInstance))
    .WherePasses(new ElementParameterFilter(new SharedParameterApplicableRule("MID/isMIDElement")))
    .ToElements();

            var midInstanceDatas = new List<MidInstanceData>();
            foreach (var revitElement in elementIterator.Where(IsMidElement))
            {
                MidInstanceData info = new MidInstanceData(revitElement);
                midInstanceDatas.Add(info);
            }

            midInstanceDatas = UpdateReleaseFamilyName(midInstanceDatas);

            return midInstanceDatas;
        }
        private List<MidInstanceData> GetMidInstancesDataFromDocument(bool shouldRefresh = false)
        {
            // With no open document, an empty list is returned and the cache is left untouched.
            if (this.m_UIApplication.ActiveUIDocument == null)
            {
                return new();
            }

            var document = m_UIApplication.ActiveUIDocument.Document;
            // Cloud models are keyed by their project and model GUIDs, local models by
            // CreationGUID, so each model gets its own cache entry.
            string documentId = document.IsModelInCloud ? GetCloudModelUniquePath(document) : document.CreationGUID.ToString();
            // The document is scanned only on the first request for this key, or when
            // shouldRefresh asks for a rebuild that replaces the cached list.
            if (!_allMidInstances.ContainsKey(documentId) || shouldRefresh)
            {
                _allMidInstances[documentId] = GetMidInstancesDataFromDocumentCore();
            }
            return _allMidInstances[documentId];
        }
        private List<MidInstanceData> GetMidInstanceDatas(IEnumerable<string> elementIds)
        {
            // Reads _midInstances, not the per-document cache, and matches on string ids.
            // Requested ids with no match are left out, and the result keeps the order of
            // _midInstances.
            return _midInstances.Where(instance => elementIds.Contains(instance.ElementId)).ToList();
        }

        private string GetCloudModelUniquePath(Document document)
        {
            if (document.IsModelInCloud)
            {
                ModelPath cloudPath = document.GetCloudModelPath();
                // Produces a key of the form "projectGuid/modelGuid".
                return $"{cloudPath.GetProjectGUID()}/{cloudPath.GetModelGUID()}";
            }
            // GetMidInstancesDataFromDocument calls this only when IsModelInCloud is true.
            throw new ArgumentException("The document is not a cloud model.");
        }

        private WebMessage GetMidAllInstanceWebMessage(WebMessage message)
        {
            var isRefresh = false;
            if (message.Payload != null)
            {
                // Round-tripping the payload through JSON turns the untyped object into the typed
                // payload class. A null payload or a missing Refresh leaves isRefresh false.
                var payload = JsonConvert.DeserializeObject<GetAllInstanceDataPayload>(JsonConvert.SerializeObject(message.Payload));
                isRefresh = payload?.Refresh ?? false;
            }
            var elements = GetMidInstancesDataFromDocument(isRefresh);

            return new WebMessage
            {
                Command = "GET_ALL_INSTANCE_DATA",
                Id = message.Id,
                Payload = elements
            };
        }
        private WebMessage GetCurrentThemeWebMessage(WebMessage message)
        {
            // The theme enum name is lowercased, so a Dark theme is sent as "dark".
            var theme = UIThemeManager.CurrentTheme.ToString().ToLower();
            return new WebMessage
            {
                Command = "GET_CURRENT_THEME",
                Id = message.Id,
                Payload = theme
            };
        }

        private WebMessage GetAllowedCategoriesWebMessage(WebMessage message)
        {
            // Each mapping becomes an object with three fields: the mapping key as label, the
            // BuiltInCategory name as value, and that category's type id string as typeId.
            var categories = CategoryMappings.CategoryMapping.Select(mapping => new
            {
                label = mapping.Key,
                value = mapping.Value.ToString(),
                typeId = Category.GetBuiltInCategoryTypeId(mapping.Value).TypeId
            }).ToList();

            return new WebMessage
            {
                Command = "GET_ALLOWED_CATEGORIES",
                Id = message.Id,
                Payload = categories
            };
        }

        private async Task<WebMessage> GetBIMPropertiesWebMessage(WebMessage message)
        {
            // Whatever the service returns is wrapped as the payload of a new message with this
            // command name and the request's Id.
            var response = await BimPropertyService.GetBIMPropertiesWebMessage(message);
            return new WebMessage
            {
                Command = "GET_BIM_PROPERTIES",
                Id = message.Id,
                Payload = response
            };
        }

        private void SelectRevitInstances(List<string> instanceIds)
        {
            Logger.Info($"Start SelectRevitInstances -- {instanceIds.Count} elements");
            var elementIds = new List<ElementId>();
            foreach (string instanceId in instanceIds)
            {
                // Ids that are not numeric or that match no element are dropped without error, so
                // the count logged at the end can be smaller than the count at the start.
                if (long.TryParse(instanceId, out long result))
                {
                    var elementId = new ElementId(result);
                    var element = this.m_UIApplication.ActiveUIDocument.Document.GetElement(elementId);
                    if (element != null)
                    {
                        elementIds.Add(elementId);
                    }
                }
            }
            // Replaces the current selection; an empty list clears it.
            this.m_UIApplication.ActiveUIDocument.Selection.SetElementIds(elementIds);
            Logger.Info($"End SelectRevitInstances: {elementIds.Count} elements selected");
        }

        private void CreateRevitInstance(string elementId)
        {
            Logger.Info($"Create Revit instance base on elementId: {elementId}");

            // A non-numeric id is logged as an error, and nothing is placed.
            if (!long.TryParse(elementId, out long elementIdValue))
            {
                Logger.Error($"CreateRevitInstance, invalid elementId: {elementId}");
                return;
            }

            var element = this.m_UIApplication.ActiveUIDocument.Document.GetElement(new ElementId(elementIdValue));
            if (element is FamilyInstance familyInstance)
            {
                try
                {
                    // Starts interactive placement of a new instance of the same family type. If
                    // the user cancels, Revit throws OperationCanceledException, which is logged
                    // as info instead of propagating.
                    this.m_UIApplication.ActiveUIDocument.PromptForFamilyInstancePlacement(familyInstance.Symbol);
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    Logger.Info("CreateRevitInstance, operation canceled");
                }
            }
            else
            {
                Logger.Error($"{elementId} is not an family instance");
            }

            Logger.Info($"End create Revit instance");
        }

        private async Task FindInProjectBrowser(WebMessage webMessage)
        {
            // If the payload deserializes to null, or the project browser add-in is disabled, the
            // method does nothing.
            var payload = JsonConvert.DeserializeObject<FindInProjectBrowserPayload>(JsonConvert.SerializeObject(webMessage.Payload));

            if (payload != null && MIDRevitAddinCore.Common.Utils.ProjectBrowserService.Instance.IsProjectBrowserAddinEnabled())
            {
                if (!MIDRevitAddinCore.Common.Utils.ProjectBrowserService.Instance.IsProjectBrowserPaneVisible())
                {
                    MIDRevitAddinCore.Common.Utils.ProjectBrowserService.Instance.ShowProjectBrowserPane();
                    // When the pane had to be shown, FindAndSelect runs only after a 500 ms delay.
                    await Task.Delay(500);
                }
                MIDRevitAddinCore.Common.Utils.ProjectBrowserService.Instance.FindAndSelect(payload, m_UIApplication.ActiveUIDocument.Document);
            }
        }
        private void ElementsAdded(IEnumerable<ElementId> elements)
        {
            var midInstanceDatas = FilterAndGetMidInstanceData(elements);

            if (midInstanceDatas.Count > 0)
            {
                // New items are appended and the whole list is passed through
                // UpdateReleaseFamilyName again, but only the new items are broadcast. The
                // per-document cache changes only when a refresh is requested.
                this._midInstances.AddRange(midInstanceDatas);
                this._midInstances = this.UpdateReleaseFamilyName(_midInstances);
                BroadcastElementsAddedEventToMessenger(midInstanceDatas);
            }
        }

        private void ElementsDeleted(IEnumerable<ElementId> elements)
        {
            // Deleted ids are matched by comparing ElementId.ToString() with the stored string
            // ids. ToList fixes the matches up front, so the removals below do not alter the
            // sequence being looped over.
            var deletedMidElements = this._midInstances.Where(instance => elements.Any(id => id.ToString() == instance.ElementId)).ToList();

            // If none of the deleted elements were MID instances, nothing is removed or broadcast.
            if (deletedMidElements.Count() > 0)
            {
                var deletedElementIds = new List<string>();
                foreach (var deletedElement in deletedMidElements)
                {
                    this._midInstances.Remove(deletedElement);
                    deletedElementIds.Add(deletedElement.ElementId);
                }


                BroadcastElementsDeletedEventToMessenger(deletedElementIds);
            }
        }
    }
}
