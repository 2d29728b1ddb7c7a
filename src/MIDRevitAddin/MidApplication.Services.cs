/*
 * Connects outside callers, web panes and Revit. It also runs feature-flag and analytics setup and
 * routes web messages. The two API methods hand their inputs to a handler, raise an external
 * event, and await a TaskCompletionSource with a 30-second limit. Connecting feature flags always
 * ends with a full refresh. That refresh applies every flag, updates the ribbon and then builds
 * any missing dock panes, each of which registers as a messenger. Outgoing web messages go through
 * the shared _registeredMessenger and _queuedMessages dictionaries, both keyed by register name. A
 * message is held in the queue until its messenger is CONNECTED, then flushed in order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using MID.AddIn.Common.Analytics;
using MID.AddIn.Common.FeatureFlags;
using MID.AddIn.Common.Identity;
using MID.AddIn.Common.Logger;
using MID.RevitAddin.Common;
using MIDRevitAddin.Analytics;
using MIDRevitAddin.ExternalEventHandlers;
using MIDRevitAddin.IdlingEvent;
using MIDRevitAddin.UI;
using MIDRevitAddinCore.Common.Panes;
using MIDRevitAddinCore.Common.WebMessage;
using MIDRevitAddinCore.Common.WebView;
using Newtonsoft.Json;
using MID.RevitAddin.Common.WebView;
using MID.RevitAddin.Common.Utils;

namespace MIDRevitAddin
{
    internal partial class MidApplication : IExternalApplication
    {
        #region API Methods for MCP Link Consumption

        /// <summary>
        /// Retrieves all family types in the current Revit family document with specified parameters.
        /// </summary>
        /// <param name="parameterNamesJson">JSON string representing an array of parameter names to retrieve for each family type.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a JSON string for all family types with the requested parameter values.</returns>
        public async Task<string> GetAllFamilyTypesWithParameters(string parameterNamesJson)
        {
            // The handler sends its result back only through this completion source, so it must
            // set a result or an exception on it for the await below to finish.
            var tcs = new TaskCompletionSource<string>();
            string[] parameterNames;
            try
            {
                // Expects a JSON array of strings, e.g. ["Width","Height"] gives two names; the
                // JSON literal null deserializes to null, which the next check rejects.
                parameterNames = JsonConvert.DeserializeObject<string[]>(parameterNamesJson);
                if (parameterNames == null)
                    throw new ArgumentException("Parameter names JSON deserialized to null");
            }
            catch (JsonException ex)
            {
                // Only JsonException is wrapped here; the ArgumentException thrown for a null
                // result is not a JsonException, so it passes out unchanged.
                throw new ArgumentException($"Invalid JSON format for parameter names: {ex.Message}", ex);
            }
            // Parameters must be handed to the handler before Raise so that the handler works on
            // this call's names and completion source.
            m_GetAllFamilyTypesWithParametersEventHandler.SetParameters(parameterNames, tcs);
            m_GetAllFamilyTypesWithParametersExternalEvent.Raise();

            // Nothing here cancels the raised event or the handler when the delay wins; only this
            // wait ends.
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            var completedTask = await Task.WhenAny(tcs.Task, timeoutTask);

            if (completedTask == tcs.Task)
            {
                // Awaiting the finished task rethrows a handler exception directly rather than
                // wrapped in an AggregateException.
                return await tcs.Task;
            }
            else
            {
                throw new TimeoutException("Operation timed out. Please close any open native Revit modals before retrying.");
            }
        }

        /// <summary>
        /// Creates a new family type in the current Revit family document with specified parameters.
        /// </summary>
        /// <param name="typeName">Name of the family type to create.</param>
        /// <param name="parametersJson">JSON string representing a dictionary of parameter names and their corresponding values to set.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async Task CreateNewFamilyType(string typeName, string parametersJson)
        {
            var tcs = new TaskCompletionSource<bool>();
            // The parameters JSON is passed through unparsed; unlike the method above, no format
            // check happens before raising.
            m_CreateNewFamilyTypeEventHandler.SetParameters(typeName, parametersJson, tcs);
            m_CreateNewFamilyTypeExternalEvent.Raise();

            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            var completedTask = await Task.WhenAny(tcs.Task, timeoutTask);

            if (completedTask == tcs.Task)
            {
                // Awaited only to surface a fault set by the handler; the bool result itself is
                // ignored.
                await tcs.Task;
            }
            else
            {
                throw new TimeoutException("Operation timed out. Please close any open native Revit modals before retrying.");
            }
        }
        #endregion

        /// <summary>
        /// Runs on each Revit Idling event and executes the pending request of each open host
        /// window with the current UIApplication.
        /// </summary>
        private void IdlingHandler(object sender, IdlingEventArgs args)
        {
            var uiapp = sender as UIApplication;

            // With none of the three windows open, the handler unsubscribes itself, so it stops
            // running until it is subscribed again.
            if (InsertHostWindow == null && EditInPlaceHostWindow == null && FamilyRulesHostWindow == null)
            {
                uiapp.Idling -= IdlingHandler;
                return;
            }

            if (InsertHostWindow != null)
            {
                // Windows are served in a fixed order (insert, edit-in-place, family rules), and
                // all open ones are handled in the same idle callback.
                RequestHandler.Execute(InsertHostWindow.GetRequest(), uiapp);
            }

            if (EditInPlaceHostWindow != null)
            {
                RequestHandler.Execute(EditInPlaceHostWindow.GetRequest(), uiapp);
            }

            if (FamilyRulesHostWindow != null)
            {
                RequestHandler.Execute(FamilyRulesHostWindow.GetRequest(), uiapp);
            }
        }

        #region Feature Flags

        private void ConnectFeatureFlagsService()
        {
            Logger.Info("Start ConnectFeatureFlagsService");

            try
            {
                // Disconnecting first disposes any earlier instance and removes its event
                // subscription, so a reconnect does not leave the change handler attached twice.
                DisconnectFeatureFlagsService();
                featureFlagsService = FeatureFlagsService.GetInstance();

                var loginService = AdWebServicesBase.GetInstance();
                var ldMobileKey = WebAppConfiguration.GetLdMobileKey(loginService.IsUsingStagingServer());
                // Stays empty when no user is logged in, and Init then receives the empty string
                // as the analytics ID.
                string analyticsId = string.Empty;

                if (loginService != null && loginService.IsLoggedIn())
                {
                    var idService = IdentityService.GetInstance();
                    idService.Init(loginService.IsUsingStagingServer());

                    string userId = loginService.GetUserId();
                    string auth0Jwt = loginService.GetOAuth2AccessToken();
                    // .Result blocks this thread until the ID lookup finishes; a failure there
                    // lands in the catch below, and the service is then not initialized.
                    analyticsId = idService.GetAnalyticsIdAsync(userId, auth0Jwt).Result;
                }

                Logger.Info($"Initialize featureFlagsService with analyticsId: {analyticsId}");
                featureFlagsService.Init(ldMobileKey, analyticsId);
                // Subscribed only after a successful Init; DisconnectFeatureFlagsService removes
                // this same handler.
                featureFlagsService.OnFeatureFlagValueChanged += FeatureFlagsService_OnFeatureFlagValueChanged;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to connect feature flag service: ", ex);
            }
            finally
            {
                // Runs even when connecting failed, so flags, ribbon panels and dock panes are
                // refreshed on every connect attempt.
                RefreshAllFeatureFlags();
            }

            Logger.Info("End ConnectFeatureFlagsService");
        }

        private void DisconnectFeatureFlagsService()
        {
            // Setting the field to null makes repeated calls no-ops and makes later ?. reads skip
            // the service.
            if (featureFlagsService != null)
            {
                featureFlagsService.OnFeatureFlagValueChanged -= FeatureFlagsService_OnFeatureFlagValueChanged;
                featureFlagsService.Dispose();
                featureFlagsService = null;
            }
        }

        /// <summary>
        /// Retrieves all feature flags and applies specific logic for each flag that has impact.
        /// </summary>
        private void RefreshAllFeatureFlags()
        {
            Logger.Info("Start RefreshAllFeatureFlags");

            // Get all static fields of FeatureFlags class
            var fields = typeof(FeatureFlags).GetFields(BindingFlags.Public | BindingFlags.Static);

            foreach (var field in fields)
            {
                var defaultValue = field.GetValue(null);
                var value = featureFlagsService?.GetFeatureFlagValue<object>(field.Name, defaultValue);
                // Every field goes through the toggle switch; keys without a matching case are
                // only logged.
                OnFeatureFlagToggled(field.Name, value);
            }

            RefreshRibbonPanelsVisibilityForDocumentType();
            // Panes are created after the flags are applied, so a newly built pane receives the
            // refreshed m_enableCDP value.
            CreateDockPanesIfNeeded();

            Logger.Info("End RefreshAllFeatureFlags");
        }

        /// <summary>
        /// Builds each of the three panes only if it does not exist yet; existing panes keep the
        /// URL and CDP setting they were built with.
        /// </summary>
        private void CreateDockPanesIfNeeded()
        {
            var loginService = AdWebServicesBase.GetInstance();
            if(productBrowserDockPane == null)
            {
                productBrowserDockPane =
                        new ProductBrowserPane(WebAppConfiguration.GetWebAppUrl(
                            loginService.IsUsingStagingServer(), BrowserHostWindowType.ProductBrowser), AddinUi, m_enableCDP);
                // Registration stores the pane under its register name with status REGISTERED, so
                // messages posted to it are queued until it becomes CONNECTED.
                RegisterAsMidMessenger(productBrowserDockPane);
            }

            if (detailsDockPane == null)
            {
                detailsDockPane =
                        new SelectedItemDetailPane(WebAppConfiguration.GetWebAppUrl(
                            loginService.IsUsingStagingServer(), BrowserHostWindowType.Details), AddinUi, m_enableCDP);
                RegisterAsMidMessenger(detailsDockPane);
            }

            if (EditTypeDockPane == null)
            {
                EditTypeDockPane =
                    new EditTypePane(WebAppConfiguration.GetWebAppUrl(
                        loginService.IsUsingStagingServer(), BrowserHostWindowType.EditType), AddinUi, m_enableCDP);
                RegisterAsMidMessenger(EditTypeDockPane);
            }
        }

        /// <summary>
        /// Centralized logic for when a flag is toggled
        /// </summary>
        /// <param name="featureFlagKey">The feature flag key</param>
        /// <param name="newValue">The flag value</param>
        private void OnFeatureFlagToggled(string featureFlagKey, object newValue)
        {
            Logger.Info($@"Toggle {featureFlagKey} with new value= {JsonConvert.SerializeObject(newValue)}");

            // Keys must match exactly, including case (for example "EnableEditMIDInstance" versus
            // the camelCase keys); each listed key expects a boolean value because of the (bool)
            // cast.
            switch (featureFlagKey)
            {
                case "EnableEditMIDInstance":
                    AddinUi?.ToggleInformedDesignEditButtonVisibility((bool)newValue);
                    break;
                case "enableDesignVerification":
                    AddinUi?.ToggleInformedDesignVerifyFamilyButtonVisibility((bool)newValue);
                    AddinUi?.ToggleInformedDesignAssociateIndProductButtonVisibility((bool)newValue);
                    break;
                case "enableNonblockingReplace":
                    // These m_ fields only store the flag value; nothing in this switch reapplies
                    // it to work already in progress.
                    m_useNonModalEditDialog = (bool)newValue;
                    break;
                case "enableCDP":
                    // Read when the dock panes are constructed, so a change affects only panes
                    // built afterwards.
                    m_enableCDP = (bool)newValue;
                    break;
                case "enableBCDImport":
                    AddinUi?.ToggleImportBCDButtonVisibility((bool)newValue);
                    break;
                case "enableRfoInRevit":
                    AddinUi?.ToggleGenerateOutputButtonVisibility((bool)newValue);
                    break;
                case "enableFreeFormConversionToAllGeometry":
                    m_enableConversionToFreeForm = (bool)newValue;
                    break;
                case "wrapFamilyParametersInFormula":
                    m_wrapFamilyParametersInFormula = (bool)newValue;
                    break;
                case "enableRefPlaneCreation":
                    m_enableRefPlaneCreation = (bool)newValue;
                    break;
                case "enableProductBrowser":
                    AddinUi?.ToggleInformedDesignProductBrowserButtonVisibility((bool)newValue);
                    AddinUi?.ToggleInformedDesignSelectedItemDetailButtonVisibility((bool)newValue);
                    AddinUi?.UpdateInformedDesignEditButtonTooltip(null);
                    break;
                case "enableINDRFAInRevit":
                    AddinUi?.ToggleInformedDesignRFAFeaturesVisibility((bool)newValue);
                    break;
                case "enableSharedParameterStandard":
                    AddinUi?.ToggleParameterStandardsButtonVisibility((bool)newValue);
                    break;
            }
        }

        /// <summary>
        /// Feature Flag value changed event handler
        /// </summary>
        private void FeatureFlagsService_OnFeatureFlagValueChanged(object sender,
            FeatureFlagEventArgs e)
        {
            // Applies just the one changed flag and refreshes ribbon visibility; unlike the full
            // refresh, it does not create missing dock panes.
            Logger.Info($@"{e.FeatureFlagData.Key} flag value changed to {JsonConvert.SerializeObject(e.FeatureFlagData.Value)}");
            OnFeatureFlagToggled(e.FeatureFlagData.Key, e.FeatureFlagData.Value);
            RefreshRibbonPanelsVisibilityForDocumentType();
        }

        #endregion

        #region Analytics

        /// <summary>
        /// Connects to analytics service and initializes with user ID, segment write key and addin version
        /// </summary>
        private void ConnectAnalyticsService()
        {
            Logger.Info("START ConnectAnalyticsService");

            var loginService = AdWebServicesBase.GetInstance();
            // Analytics is set up only for a logged-in user; otherwise nothing is initialized.
            if (loginService == null || !loginService.IsLoggedIn())
            {
                Logger.Info("No user is logged in.");
                return;
            }

            try
            {
                var userId = loginService.GetUserId();
                var segmentWriteKey = string.Empty;
                // The segment key and ADP switch come from the flag service, so if the flag
                // service is not connected first, the key stays empty and ADP stays false.
                if (featureFlagsService != null)
                {
                    segmentWriteKey = featureFlagsService.GetFeatureFlagValue("segmentKey",
                        string.Empty);
                }
                // Logs only whether the key is present, never its value.
                Logger.Info($@"ConnectAnalyticsService: segmentWriteKey retrieved: {(string.IsNullOrEmpty(segmentWriteKey) ? "EMPTY/NULL" : "PRESENT")}");
                var releaseId = string.Empty;
                releaseId = "2027";
                
                var masterVersion = Assembly.GetExecutingAssembly().GetName().Version;
                var masterId = $"{masterVersion.Major}.{masterVersion.Minor}";
                var buildId = $"{masterVersion.Build}.{masterVersion.Revision}";

                var enableAdp = false;
                if (featureFlagsService != null)
                {
                    enableAdp = featureFlagsService.GetFeatureFlagValue("enableAdpAnalytics", false);
                }
                
                Logger.Info($@"Initializing AnalyticsManager: userId={userId}, releaseId={releaseId}, masterId={masterId}, buildId={buildId}, enableAdpAnalytics={enableAdp}");
                
                // Get app config and initialize analytics manager
                var analyticsConfiguration = AnalyticsEvents.CreateConfiguration();
                AnalyticsManager.Initialize(userId, segmentWriteKey, releaseId, masterId, buildId, enableAdp, analyticsConfiguration);
                
                // Verify instance was created
                if (AnalyticsManager.Instance() == null)
                {
                    Logger.Error("AnalyticsManager.Initialize completed but Instance() is still null");
                }
                else
                {
                    Logger.Info("AnalyticsManager initialized successfully and Instance() is available");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to initialize AnalyticsManager", ex);
            }

            Logger.Info("END ConnectAnalyticsService");
        }

        /// <summary>
        /// Disconnects from analytics service. Shutdown and re-initialize when new user logs in.
        /// </summary>
        private void DisconnectAnalyticsService()
        {
            Logger.Info("START DisconnectAnalyticsService");
            // A shutdown failure is logged and not rethrown, so callers carry on after a failed
            // disconnect.
            try
            {
                AnalyticsManager.Shutdown();
                Logger.Info("AnalyticsManager shutdown successfully.");
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to shutdown AnalyticsManager", ex);
            }

            Logger.Info("END DisconnectAnalyticsService");
        }

        #endregion

        #region Web Messages

        private void RegisterAsMidMessenger(IMidWebMessenger midWebMessenger)
        {
            // Registering again under the same name replaces the stored messenger and sets the
            // status back to REGISTERED.
            midWebMessenger.Status = MessengerStatus.REGISTERED;
            _registeredMessenger[midWebMessenger.GetMessageRegisterName()] = midWebMessenger;
        }

        private void UnregisterMidMessenger(IMidWebMessenger midWebMessenger)
        {
            var registerName = midWebMessenger.GetMessageRegisterName();
            if (_registeredMessenger.ContainsKey(registerName))
            {
                _registeredMessenger.Remove(registerName);
            }

            // Queued messages for this name are discarded along with the registration, so they are
            // never delivered.
            if (_queuedMessages.ContainsKey(registerName))
            {
                _queuedMessages.Remove(registerName);
            }
        }

        /// <summary>
        /// Entry point for any incoming message from web app
        /// </summary>
        /// <param name="messengerName"></param>
        /// <param name="webMessage"></param>
        /// <returns></returns>
        /// <exception cref="KeyNotFoundException"></exception>
        public async Task HandleMidWebMessages(string messengerName, WebMessage webMessage)
        {
            // This check sits outside the try, so an unregistered sender gets the
            // KeyNotFoundException, while errors from handlers are logged and swallowed.
            if (!_registeredMessenger.ContainsKey(messengerName))
            {
                throw new KeyNotFoundException("Please register messenger with RegisterAsMidMessenger method");
            }

            try
            {
                //Check if the command is for triggering an API method.
                if (CommandHandlers.TryGetValue(webMessage.Command, out var commandHandler))
                {
                    await commandHandler(messengerName, webMessage);
                    return;
                }

                if (MethodHandlers.TryGetValue(webMessage.Command, out var methodHandler))
                {
                    await methodHandler(messengerName, webMessage);
                    return;
                }

                Logger.Warn($@"No handler found for command {webMessage.Command}");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Post web message to messenger, if messenger might not be ready for receiving messages yet,
        /// then it will be queued and wait for registration.
        /// </summary>
        /// <param name="messengerName"></param>
        /// <param name="webMessage"></param>
        private void PostWebMessage(string messengerName, WebMessage webMessage)
        {
            // The message is queued unless the messenger is both registered and CONNECTED, so
            // posting to an unknown name still queues it.
            var queueIt = true;

            if (_registeredMessenger.ContainsKey(messengerName))
            {
                var midWebMessenger = _registeredMessenger[messengerName];
                if (midWebMessenger.Status == MessengerStatus.CONNECTED)
                {
                    midWebMessenger.PostWebMessageAsJson(webMessage);
                    queueIt = false;
                }
            }

            if (queueIt)
            {
                //Queue it
                if (_queuedMessages.ContainsKey(messengerName))
                {
                    // Messages are appended, so a later flush delivers them in the order they were
                    // posted.
                    _queuedMessages[messengerName].Add(webMessage);
                }
                else
                {
                    _queuedMessages[messengerName] = new List<WebMessage> { webMessage };
                }
            }
        }

        /// <summary>
        /// Post message to any registered messenger
        /// </summary>
        /// <param name="webMessage"></param>
        private void BroadcastWebMessage(WebMessage webMessage)
        {
            // Broadcasts are sent only to CONNECTED messengers; nothing is queued for the others,
            // so they miss the message.
            foreach (var messenger in _registeredMessenger.Values)
            {
                if (messenger.Status == MessengerStatus.CONNECTED)
                {
                    messenger.PostWebMessageAsJson(webMessage);
                }
            }
        }

        private void PostQueuedMessageToMessenger(string messengerName)
        {
            if (_queuedMessages.ContainsKey(messengerName))
            {
                var messages = _queuedMessages[messengerName];
                // A queue under a name that has no registered messenger causes an exception rather
                // than being dropped.
                if (!_registeredMessenger.ContainsKey(messengerName))
                {
                    throw new KeyNotFoundException(
                        "Please register messenger with RegisterAsMidMessenger method");
                }

                var messenger = _registeredMessenger[messengerName];
                // If the messenger is not yet CONNECTED, the queue is left intact for a later
                // call.
                if (messenger.Status == MessengerStatus.CONNECTED)
                {
                    messages.ForEach(
                        message => { messenger.PostWebMessageAsJson(message); });
                    // The queue entry is removed only after every message in it has been posted.
                    _queuedMessages.Remove(messengerName);
                }
            }
        }

        private WebMessage GetLoadWithPayloadMessage(WebMessage webMessage)
        {
            // Each wrapper gets a fresh ID, while the incoming payload object is reused as-is.
            return new WebMessage
            {
                Id = Guid.NewGuid().ToString(),
                Command = "LOAD_WITH_PAYLOAD",
                Payload = webMessage.Payload,
            };
        }

        /// <summary>
        /// Update detail pane based on given PCI
        /// </summary>
        /// <param name="webMessage"></param>
        private void UpdateDetailPane(WebMessage webMessage)
        {
            // Delivered directly, or queued under this register name until the detail messenger is
            // connected and flushed.
            PostWebMessage(
                "SELECTED_ITEM_DETAIL",
                GetLoadWithPayloadMessage(webMessage)
            );
        }

        /// <summary>
        /// Open Insert Window With Specified MID
        /// </summary>
        /// <param name="webMessage"></param>
        private void OpenInsertWindowWithPayload(WebMessage webMessage)
        {
            // The insert window is requested first; if its messenger is not CONNECTED when the
            // message is posted, the message waits in the queue under INSERT_WINDOW.
            ExternalEventsService.RaiseShowInsertWindowEvent();
            PostWebMessage(
                "INSERT_WINDOW",
                GetLoadWithPayloadMessage(webMessage)
            );
        }
        #endregion
    }
}
