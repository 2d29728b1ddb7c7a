using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.SSONET;
using MID.AddIn.Common;
using MID.AddIn.Common.FeatureFlags;
using MID.AddIn.Common.Logger;
using MID.RevitAddin.Common;
using MID.RevitAddin.Common.Utils;
using MID.RevitAddin.Common.WebView;
using MIDRevitAddin.Utils;
using MIDRevitAddin.Windows;
using MIDRevitAddin.ExternalEventHandlers;
using MIDRevitAddinCore.Common.Panes;
using MIDRevitAddin.UI;
using MIDRevitAddinCore.Common.WebMessage;
using MIDRevitAddinCore.Common.Utils;
using MIDRevitAddin.Analytics;
using ElvoDor;
using SpecialFolder = System.Environment.SpecialFolder;

namespace MIDRevitAddin
{
    internal partial class MidApplication : IExternalApplication
    {
        public static MidApplication Instance { get; private set; }
        public MidApplicationUI AddinUi { get; private set; }
        public System.Windows.Threading.Dispatcher CurrentDispatcher { get; private set; }
        public InsertHostWindow InsertHostWindow { get; private set; }
        public EditInPlaceHostWindow EditInPlaceHostWindow { get; private set; }
        public ProductBrowserPane productBrowserDockPane { get; private set; }
        public SelectedItemDetailPane detailsDockPane { get; private set; }
        public EditTypePane EditTypeDockPane { get; private set; }
        public VerifyFamilyHostWindow VerifyFamilyHostWindow { get; private set; }
        public GenerateOutputHostWindow GenerateOutputHostWindow { get; private set; }
        public FamilyRulesHostWindow FamilyRulesHostWindow { get; private set; }
        public ParameterStandardsHostWindow ParameterStandardsHostWindow { get; private set; }

        private readonly Dictionary<string, List<MidInstanceData>> _allMidInstances = new Dictionary<string, List<MidInstanceData>>();
        private List<MidInstanceData> _midInstances = new List<MidInstanceData>();
        private readonly Dictionary<string, IMidWebMessenger> _registeredMessenger = new Dictionary<string, IMidWebMessenger>();
        private readonly Dictionary<string, List<WebMessage>> _queuedMessages = new Dictionary<string, List<WebMessage>>();

        private void ElementsModified(IEnumerable<ElementId> elements)
        {
            var impactedMidElements = _midInstances.Where(instance => elements.Any(id => id.ToString() == instance.ElementId)).ToList();
            if (impactedMidElements.Count() > 0)
            {
                List<MidInstanceData> modifiedInstances = new List<MidInstanceData>();

                var doc = m_UIApplication.ActiveUIDocument.Document;
                foreach (var currentMidInstance in impactedMidElements)
                {
                    var elementId = new ElementId(long.Parse(currentMidInstance.ElementId));
                    var element = doc.GetElement(elementId);
                    bool changed = false;

                    if (element is FamilyInstance familyInstance)
                    {
                        var level = familyInstance.Document.GetElement(familyInstance.LevelId) as Level;
                        var symbol = familyInstance.Symbol;
                        if (currentMidInstance.VariantId != symbol.LookupParameter("MID/variantId")?.AsValueString() ||
                            currentMidInstance.Representation != symbol.LookupParameter("MID/representation")?.AsValueString() ||
                            currentMidInstance.ModelState != symbol.LookupParameter("MID/modelState")?.AsValueString() ||
                            currentMidInstance.RevitVersion != symbol.LookupParameter("MID/revitVersion")?.AsValueString())
                        {
                            // The MID identity changed, so replace the registered instance with a freshly read one.
                            var refreshedInstance = new MidInstanceData(element);
                            _midInstances.Remove(currentMidInstance);
                            _midInstances.Add(refreshedInstance);
                            modifiedInstances.Add(refreshedInstance);
                        }
                        else
                        {
                            if (currentMidInstance.Category != symbol.Category.Name)
                            {
                                changed = true;
                                currentMidInstance.Category = symbol.Category.Name;
                            }
                            if (currentMidInstance.FamilyName != symbol.FamilyName)
                            {
                                changed = true;
                                currentMidInstance.FamilyName = symbol.FamilyName;
                            }
                            if (currentMidInstance.FamilyTypeName != familyInstance.Name)
                            {
                                changed = true;
                                currentMidInstance.FamilyTypeName = familyInstance.Name;
                            }
                            var levelName = level != null ? level.Name : null;
                            if (currentMidInstance.LevelName != levelName)
                            {
                                changed = true;
                                currentMidInstance.LevelName = levelName;
                            }
                            if (changed)
                            {
                                modifiedInstances.Add(currentMidInstance);
                            }
                        }
                    }
                }
                if (modifiedInstances.Count() > 0)
                {
                    modifiedInstances = UpdateReleaseFamilyName(modifiedInstances);
                    BroadcastElementsModifiedEventToMessenger(modifiedInstances);
                }
            }
        }

        public bool ConvertAllGeometryToFreeForm => m_enableConversionToFreeForm;
        public bool WrapFamilyParametersInFormula => m_wrapFamilyParametersInFormula;
        public bool EnableRefPlaneCreation => m_enableRefPlaneCreation;

        public MidApplication()
        {
            AssemblyResolver.RedirectAssembly("System.Resources.Extensions", new Version("6.0.0"),
                "cc7b13ffcd2ddd51");
            
            string revitVersionNumber = "2027";
#if REVIT2024
            revitVersionNumber = "2024";
#elif REVIT2025
            revitVersionNumber = "2025";
#elif REVIT2026
            revitVersionNumber = "2026";
#else
            revitVersionNumber = "2027";
#endif
            Logger.InitializeLogsFolder(
                Path.Combine(Environment.GetFolderPath(
                    SpecialFolder.LocalApplicationData), $@"Autodesk\MID\Revit\{revitVersionNumber}\Logs"));
        }

        public Result OnStartup(UIControlledApplication application)
        {
            Logger.Info("Start up add-in");
            Instance = this;
            
            CreateUI(application);
            InitAdSSOLoginManager();
            
            ConnectFeatureFlagsService();
            // Connect Analytics Service should run after Feature Flags service setup. So that Analytics Service service can be switched accordingly to the Feature Flags setup.
            ConnectAnalyticsService();
            bool enableIndMcp = false;
            if (featureFlagsService != null)
            {
                enableIndMcp = featureFlagsService.GetFeatureFlagValue("enableIndMcp", false);
            }

            if (enableIndMcp)
            {
                // Add additional logic to start the Revit MCP server
                var mcpServer = new McpServer();
                mcpServer.ConnectIndRevitMcpServer();
            }

            Logger.Info("End start up add-in");
            return Result.Succeeded;
        }

        private void CreateUI(UIControlledApplication application)
        {
            Logger.Info("Start CreateUI");
            AddinUi = new MidApplicationUI(application);
            Logger.Info("Call MidApplicationUI.CreateUI to create ui");
            AddinUi.CreateUI();
            AddinUi.InformedDesignInsertButton.Enabled = true;
            AddinUi.InformedDesignEditButton.Enabled = true;
            SubscribeRevitEvents();
                var onShowEditInPlaceExternalEventHandler = new EditInPlaceExternalEventHandler();
            m_OnShowEditInPlaceExternalEvent =
                ExternalEvent.Create(onShowEditInPlaceExternalEventHandler);
            var onShowGenerateOutputsExternalEventHandler = new GenerateOutputExternalEventHandler();
            m_OnShowGenerateOutputsExternalEvent =
                ExternalEvent.Create(onShowGenerateOutputsExternalEventHandler);
            SetStatusBarTextEventHandler = new InformedDesignStatusBarExternalEventHandler();
            SetStatusBarTextExternalEvent = ExternalEvent.Create(SetStatusBarTextEventHandler);

            // Initializes the ExternalEvent for creating new family types
            m_CreateNewFamilyTypeEventHandler = new CreateNewFamilyTypeExternalEventHandler();
            m_CreateNewFamilyTypeExternalEvent = ExternalEvent.Create(m_CreateNewFamilyTypeEventHandler);

            // Initializes the ExternalEvent for writing family rules data
            m_WriteFamilyRulesDataEventHandler = new WriteFamilyRulesDataExternalEventHandler();
            m_WriteFamilyRulesDataExternalEvent = ExternalEvent.Create(m_WriteFamilyRulesDataEventHandler);

            m_UpdateFamilyParametersEventHandler = new UpdateFamilyParametersExternalEventHandler();
            m_UpdateFamilyParametersExternalEvent = ExternalEvent.Create(m_UpdateFamilyParametersEventHandler);

            m_GetAllFamilyTypesWithParametersEventHandler = new GetAllFamilyTypesWithParametersExternalEventHandler();
            m_GetAllFamilyTypesWithParametersExternalEvent = ExternalEvent.Create(m_GetAllFamilyTypesWithParametersEventHandler);
            
            ExternalEventsService.Initialize();

            Logger.Info("End CreateUI");
        }
        
        private void RefreshRibbonPanelsVisibilityForDocumentType()
        {
            var activeDocument = m_UIApplication?.ActiveUIDocument?.Document;
            if (activeDocument != null)
            {
                AddinUi?.SetPanelsVisibility(activeDocument.IsFamilyDocument);                
            }
        }
        
        /// <summary>
        /// Verify and show Insert Host Window. Insert panel will show in MID_Ribbons tab. Browse panel shows with MID Browser button.
        /// </summary>
        internal void ShowInsertHostWindow()
        {
            AdWebServicesBaseUI baseUI = AdWebServicesBaseUI.GetInstance();
            if (!baseUI.IsLoggedIn())
            {
                if (!baseUI.Login())
                {
                    return;
                }
            }

            var baseUrl = WebAppConfiguration.GetWebAppUrl(AdWebServicesBase.GetInstance().IsUsingStagingServer(), BrowserHostWindowType.Insert);
            
            if (InsertHostWindow == null)
            {
                // Make sure to unsubscribe from 'Idling' to prevent currentMidInstance not updating when the selected MID instance is removed
                AddinUi.Application.Idling -= IdlingHandler;

                // subscribe to view activation
                AddinUi.Application.Idling += IdlingHandler;
                InsertHostWindow = new InsertHostWindow(AddinUi, baseUrl, m_enableCDP);
                InsertHostWindow.Closed += HostWindow_Closed;
                RegisterAsMidMessenger(InsertHostWindow);
            }

            InsertHostWindow.Show();
        }

        /// <summary>
        /// Verify and show Product Browser Pane
        /// </summary>
        internal void ShowProductBrowserPane()
        {
            AdWebServicesBaseUI baseUI = AdWebServicesBaseUI.GetInstance();
            if (!baseUI.IsLoggedIn())
            {
                if (!baseUI.Login())
                {
                    return;
                }
            }
            
            productBrowserDockPane?.Show();
        }

        /// <summary>
        /// Verify and show Details Pane
        /// </summary>
        internal void ShowDetailsPane()
        {
            AdWebServicesBaseUI baseUI = AdWebServicesBaseUI.GetInstance();
            if (!baseUI.IsLoggedIn())
            {
                if (!baseUI.Login())
                {
                    return;
                }
            }
            
            detailsDockPane?.Show();
        }

        /// <summary>
        /// Verify and show Edit Type Pane
        /// </summary>
        internal void ShowEditTypePane()
        {
            AdWebServicesBaseUI baseUI = AdWebServicesBaseUI.GetInstance();
            if (!baseUI.IsLoggedIn())
            {
                if (!baseUI.Login())
                {
                    return;
                }
            }
            
            EditTypeDockPane?.Show();
        }

        /// <summary>
        /// Show Edit-In-Place host window
        /// </summary>
        /// <param name="elementIds"></param>
        /// <param name="launchMethod">Indicates how user opening the Edit In-Place panel. From ribbon, the launchMethod = Ribbon.  From Product Browser, the launchMethod = Browser</param>
        /// <param name="pbActionScope"></param>
        /// <param name="detailsAnchorScope"></param>
        internal void ShowEditInPlaceHostWindow(List<ElementId> elementIds = null, string launchMethod = null, int? pbActionLevel = null, string pbActionScope = null, string detailsAnchorScope = null, int? detailsAnchorLevel = null)
        {
            AdWebServicesBaseUI baseUI = AdWebServicesBaseUI.GetInstance();
            if (!baseUI.IsLoggedIn())
            {
                if (!baseUI.Login())
                {
                    return;
                }
            }
            
            var baseUrl = WebAppConfiguration.GetWebAppUrl(AdWebServicesBase.GetInstance().IsUsingStagingServer(), BrowserHostWindowType.Edit);
            UIDocument uiDocument = m_UIApplication.ActiveUIDocument;
            string launchMethodValue = launchMethod ?? Properties.Resources.ReplaceLaunchMethodRibbon;
            List<ElementId> selectedIds = elementIds ?? uiDocument.Selection.GetElementIds().ToList();
            Logger.Info($"Get {selectedIds.Count} selected ids");
            
            var midInstancesData = GetMidInstanceDatas(selectedIds.Select(id => id.ToString()));
            bool isSingleInstanceOfElement = MidMultipleInstancesSelectionFilter.AllowElements(midInstancesData);
            
            if (selectedIds.Count > 0 && selectedIds.Count == midInstancesData.Count && isSingleInstanceOfElement)
            {
                if (EditInPlaceHostWindow == null)
                {
                    // Make sure to unsubscribe from 'Idling' to prevent currentMidInstance not updating when the selected MID instance is removed
                    AddinUi.Application.Idling -= IdlingHandler;

                    // subscribe to view activation
                    AddinUi.Application.Idling += IdlingHandler;
                    EditInPlaceHostWindow = new EditInPlaceHostWindow(AddinUi, baseUrl, selectedIds, uiDocument.Document, m_enableCDP);
                    EditInPlaceHostWindow.Closed += HostWindow_Closed;
                    RegisterAsMidMessenger(EditInPlaceHostWindow);
                }
                else
                {
                    // Editing a different document so close the first and apply the edit on a new one.
                    EditInPlaceHostWindow.DocumentForEdit.DocumentClosing -= DocumentForEdit_DocumentClosing;
                    EditInPlaceHostWindow.ResetEditDetails(uiDocument.Document, selectedIds);
                }

                EditInPlaceHostWindow.DocumentForEdit.DocumentClosing -= DocumentForEdit_DocumentClosing;
                EditInPlaceHostWindow.DocumentForEdit.DocumentClosing += DocumentForEdit_DocumentClosing;

                
                PostMidInstancesDataToReplaceWindow(midInstancesData, launchMethodValue, pbActionLevel, pbActionScope, detailsAnchorScope, detailsAnchorLevel);
                EditInPlaceHostWindow?.Show(m_useNonModalEditDialog);
            }
            else
            {
                TaskDialog.Show(Properties.Resources.ShowEditDialogReplaceErrorTitle,
                    Properties.Resources.ElementsInvalidForReplace);
            }
        }

        /// <summary>
        /// Verify and show Verify Family Host Window
        /// </summary>
        internal void ShowVerifyFamilyHostWindow()
        {
            AdWebServicesBaseUI baseUI = AdWebServicesBaseUI.GetInstance();
            if (!baseUI.IsLoggedIn())
            {
                if (!baseUI.Login())
                {
                    return;
                }
            }
            
            var baseUrl = WebAppConfiguration.GetWebAppUrl(AdWebServicesBase.GetInstance().IsUsingStagingServer(), BrowserHostWindowType.VerifyFamily);
            if (VerifyFamilyHostWindow == null)
            {
                VerifyFamilyHostWindow = new VerifyFamilyHostWindow(AddinUi, baseUrl, m_enableCDP);
                VerifyFamilyHostWindow.Closed += HostWindow_Closed;
            }

            VerifyFamilyHostWindow.Show();
        }

        /// <summary>
        /// Verify and show Generate Outputs Host Window
        /// </summary>
        internal void ShowGenerateOutputsHostWindow()
        {
            AdWebServicesBaseUI baseUI = AdWebServicesBaseUI.GetInstance();
            if (!baseUI.IsLoggedIn())
            {
                if (!baseUI.Login())
                {
                    return;
                }
            }
            
            var baseUrl = WebAppConfiguration.GetWebAppUrl(AdWebServicesBase.GetInstance().IsUsingStagingServer(), BrowserHostWindowType.GenerateOutput);
            if (GenerateOutputHostWindow == null)
            {
                GenerateOutputHostWindow = new GenerateOutputHostWindow(AddinUi, baseUrl, m_enableCDP);
                GenerateOutputHostWindow.Closed += HostWindow_Closed;
                RegisterAsMidMessenger(GenerateOutputHostWindow);
            }

            GenerateOutputHostWindow.Show();
        }
        /// <summary>
        /// Verify and show Family Rules Host Window
        /// </summary>
        internal void ShowFamilyRulesHostWindow()
        {
            AdWebServicesBaseUI baseUI = AdWebServicesBaseUI.GetInstance();
            if (!baseUI.IsLoggedIn())
            {
                if (!baseUI.Login())
                {
                    return;
                }
            }

            var baseUrl = WebAppConfiguration.GetWebAppUrl(AdWebServicesBase.GetInstance().IsUsingStagingServer(), BrowserHostWindowType.FamilyRules);
            if (FamilyRulesHostWindow == null)
            {
                AddinUi.Application.Idling -= IdlingHandler;
                AddinUi.Application.Idling += IdlingHandler;
                FamilyRulesHostWindow = new FamilyRulesHostWindow(AddinUi, baseUrl, m_enableCDP);
                FamilyRulesHostWindow.Closed += HostWindow_Closed;
                RegisterAsMidMessenger(FamilyRulesHostWindow);
            }

            FamilyRulesHostWindow.Show();
        }

        internal void ShowParameterStandardsHostWindow()
        {
            AdWebServicesBaseUI baseUI = AdWebServicesBaseUI.GetInstance();
            if (!baseUI.IsLoggedIn())
            {
                if (!baseUI.Login())
                {
                    return;
                }
            }
            
            var baseUrl = WebAppConfiguration.GetWebAppUrl(AdWebServicesBase.GetInstance().IsUsingStagingServer(), BrowserHostWindowType.ParameterStandards);
            if (ParameterStandardsHostWindow == null)
            {
                ParameterStandardsHostWindow = new ParameterStandardsHostWindow(AddinUi, baseUrl, m_enableCDP);
                ParameterStandardsHostWindow.Closed += HostWindow_Closed;
                RegisterAsMidMessenger(ParameterStandardsHostWindow);
            }

            ParameterStandardsHostWindow.Show();
        }

        private void DocumentForEdit_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            if (EditInPlaceHostWindow != null && EditInPlaceHostWindow.DocumentForEdit != null)
            {
                EditInPlaceHostWindow.DocumentForEdit.DocumentClosing -= DocumentForEdit_DocumentClosing;
            }
            EditInPlaceHostWindow?.Close();
        }
        
        /// <summary>
        /// Close all host windows
        /// </summary>
        private void CloseAllHostWindows()
        {
            InsertHostWindow?.Close();
            EditInPlaceHostWindow?.Close();
            VerifyFamilyHostWindow?.Close();
            GenerateOutputHostWindow?.Close();
            FamilyRulesHostWindow?.Close();
            ParameterStandardsHostWindow?.Close();
        }

        /// <summary>
        /// Hide dockable panes
        /// </summary>
        private void HideAllDockPanes()
        {
            productBrowserDockPane?.Hide();
            detailsDockPane?.Hide();
            EditTypeDockPane?.Hide();
        }

        /// <summary>
        /// Update base url for dockable panes
        /// </summary>
        private void UpdateAllDockPanesBaseUrl()
        {
            var useStaging = AdWebServicesBase.GetInstance().IsUsingStagingServer();
            if (productBrowserDockPane != null)
            {
                var productBrowserBaseUrl = WebAppConfiguration.GetWebAppUrl(useStaging, BrowserHostWindowType.ProductBrowser);
                productBrowserDockPane.SetBaseUrl(productBrowserBaseUrl);
            }

            if (detailsDockPane != null)
            {
                var detailsBaseUrl = WebAppConfiguration.GetWebAppUrl(useStaging, BrowserHostWindowType.Details);
                detailsDockPane.SetBaseUrl(detailsBaseUrl);
            }

            if (EditTypeDockPane != null)
            {
                var editTypeBaseUrl = WebAppConfiguration.GetWebAppUrl(useStaging, BrowserHostWindowType.EditType);
                EditTypeDockPane.SetBaseUrl(editTypeBaseUrl);
            }
        }

        /// <summary>
        /// Dispose a host window and remove it's reference from MIDApplication
        /// </summary>
        /// <param name="hostWindow">The host window need to dispose</param>
        private void DisposeHostWindow(IHostWindow hostWindow)
        {
            if (hostWindow != null)
            {
                Logger.Info($"Disposing {hostWindow.GetType()}");
                hostWindow.Closed -= HostWindow_Closed;
                hostWindow.Dispose();
                if (hostWindow is InsertHostWindow)
                {
                    InsertHostWindow = null;
                }
                else if (hostWindow is EditInPlaceHostWindow)
                {
                    EditInPlaceHostWindow = null;
                }
                else if (hostWindow is VerifyFamilyHostWindow)
                {
                    VerifyFamilyHostWindow = null;
                }
                else if (hostWindow is GenerateOutputHostWindow)
                {
                    GenerateOutputHostWindow = null;
                }
                else if (hostWindow is FamilyRulesHostWindow)
                {
                    FamilyRulesHostWindow = null;
                }
                else if (hostWindow is ParameterStandardsHostWindow)
                {
                    ParameterStandardsHostWindow = null;
                }
            }
        }

        private void HostWindow_Closed(object sender, EventArgs e)
        {
            if (sender is IMidWebMessenger)
            {
                UnregisterMidMessenger(sender as IMidWebMessenger);
            }

            if (sender is IHostWindow)
            {
                DisposeHostWindow(sender as IHostWindow);

                if (sender is FamilyRulesHostWindow)
                {
                    AnalyticsEvents.TrackINDRFARulesClose(m_UIApplication.ActiveUIDocument?.Document);
                }
            }
        }

        /// <summary>
        /// Listen the Login/Logout event and subscribe/unsubscribe idling event
        /// </summary>
        private void InitAdSSOLoginManager()
        {
            Logger.Info("Start InitAdSSOLoginManager");
            var baseInstance = AdWebServicesBase.GetInstance();
            var observer = AdWebServicesObserver.GetInstance();
            baseInstance.AddObserver(observer);
            observer.OnUserLoggedIn += AdWebServicesObserver_OnUserLoggedIn;
            observer.OnUserLoggedOut += AdWebServicesObserver_OnUserLoggedOut;
            Logger.Info($"Current login status, isLoggedIn: {baseInstance.IsLoggedIn()}");

            if (baseInstance.IsLoggedIn() == true)
            {
                SetLoggedInState();
            }
            else
            {
                SetLoggedOutState();
            }
            Logger.Info("End InitAdSSOLoginManager");
        }

        private void AdWebServicesObserver_OnUserLoggedIn(object sender, EventArgs e)
        {
            Logger.Info("User logged in");
            UpdateAllDockPanesBaseUrl();
            ConnectFeatureFlagsService();
            ConnectAnalyticsService();
        }

        private void AdWebServicesObserver_OnUserLoggedOut(object sender, EventArgs e)
        {
            Logger.Info("User logged out");
            CloseAllHostWindows();
            HideAllDockPanes();
            ConnectFeatureFlagsService();
            DisconnectAnalyticsService();
        }

        private void SetLoggedInState()
        {
            RefreshToken();
        }

        private void SetLoggedOutState()
        {
        }

        private void RefreshToken()
        {
            AdWebServicesBase adWebServicesBase = AdWebServicesBase.GetInstance();
            adWebServicesBase.GetOAuth2AccessToken();
        }

        /// <summary>
        /// Returns either "prd" or "stg" depending on the current AdSSO server;
        /// </summary>
        /// <returns></returns>
        public string GetServer()
        {
            return AdWebServicesBase.GetInstance().IsUsingStagingServer() ? "stg" : "prd";
        }

        /// <summary>
        /// Returns the user access token in string.
        /// </summary>
        /// <returns></returns>
        public string GetOAuth2AccessToken() => AdWebServicesBase.GetInstance().GetOAuth2AccessToken();

        /// <summary>
        /// This method is called when Revit is shutting down
        /// </summary>
        /// <param name="application"></param>
        public Result OnShutdown(UIControlledApplication application)
        {
            Logger.Info("Start shutdown add-in");
            UnsubscribeRevitEvents();
            AddinUi.Application.Idling -= IdlingHandler;
            if (m_UIApplication != null)
            {
                m_UIApplication.ViewActivated -= UIApplication_ViewActivated;
                m_UIApplication.DockableFrameVisibilityChanged -= UIApplication_DockableFrameVisibilityChanged;
            }

            if (EditInPlaceHostWindow != null && EditInPlaceHostWindow.DocumentForEdit != null)
            {
                EditInPlaceHostWindow.DocumentForEdit.DocumentClosing -= DocumentForEdit_DocumentClosing;
            }
            CloseAllHostWindows();
            DisconnectAnalyticsService();
            m_OnShowEditInPlaceExternalEvent?.Dispose();
            m_OnShowEditInPlaceExternalEvent = null;
            m_OnShowGenerateOutputsExternalEvent?.Dispose();
            m_OnShowGenerateOutputsExternalEvent = null;
            SetStatusBarTextExternalEvent?.Dispose();
            SetStatusBarTextExternalEvent = null;
            m_CreateNewFamilyTypeExternalEvent?.Dispose();
            m_CreateNewFamilyTypeExternalEvent = null;
            m_WriteFamilyRulesDataExternalEvent?.Dispose();
            m_WriteFamilyRulesDataExternalEvent = null;
            m_UpdateFamilyParametersExternalEvent?.Dispose();
            m_UpdateFamilyParametersExternalEvent = null;
            m_GetAllFamilyTypesWithParametersExternalEvent?.Dispose();
            m_GetAllFamilyTypesWithParametersExternalEvent = null;

            ExternalEventsService.DisposeAllEvents();
            DisconnectFeatureFlagsService();
            DisconnectAnalyticsService();
            Logger.Info("End shutdown add-in");

            return Result.Succeeded;
        }

        public string GetApplicationVersionNumber()
        {
            string versionNumber = AddinUi.Application.ControlledApplication.VersionNumber;
            if (!string.IsNullOrEmpty(versionNumber) && versionNumber.Length > 4)
            {
                versionNumber = versionNumber.Remove(4);
            }

            return versionNumber;
        }

        public string GetSelectedRFAInstanceData()
        {
            return SelectedMidInstance.GetData(m_UIApplication.ActiveUIDocument);
        }

        public string GetSelectedRFACategoryAndFamilyData()
        {
            return SelectedMidInstance.GetCategoryAndFamily(m_UIApplication.ActiveUIDocument);
        }
    }
}
