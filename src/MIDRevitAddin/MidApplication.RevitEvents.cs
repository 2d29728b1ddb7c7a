/*
 * Connects the add-in to Revit and to its own UI. It subscribes handlers to Revit's application,
 * document, selection and theme events and to two ribbon toggle buttons, and it keeps a table that
 * routes web messages from named messengers to host actions. When the selection changes, the
 * handler sets the state of the edit button and sends the selected ids, with the members of any
 * selected groups added, to the messengers. When a view is activated, the handler refreshes the
 * ribbon, closes or reloads host windows depending on which kind of document came before, and
 * caches instance data for each project document; closing a document drops that cache entry.
 * ControlledApplication_ApplicationInitialized must run before the view, selection and family-load
 * handlers, because it creates the m_UIApplication they read.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using MID.AddIn.Common.FeatureFlags;
using MIDRevitAddin.Analytics;
using MIDRevitAddin.Utils;
using MIDRevitAddinCore.Common.Utils;
using MIDRevitAddinCore.Common.WebMessage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MIDRevitAddin
{
    /// <summary>
    /// This class is the entry point of the external application.
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    internal partial class MidApplication : IExternalApplication
    {
        /// <summary>
        /// Backing store for CommandHandlers. It stays null until the property is first read.
        /// </summary>
        private Dictionary<string, Func<string, WebMessage, Task>> _commandHandlers;

        /// <summary>
        /// Maps a message type string to a handler that takes the sending messenger's name and the
        /// message. The table is built once, on first access, through ??=, and is reused
        /// afterwards. It uses the default Dictionary comparer, so keys match by exact,
        /// case-sensitive string. Synchronous handlers return Task.CompletedTask so that every
        /// entry has the same awaitable shape.
        /// </summary>
        private Dictionary<string, Func<string, WebMessage, Task>> CommandHandlers =>
            _commandHandlers ??= new Dictionary<string, Func<string, WebMessage, Task>>
            {
            ["CLIENT_CONNECTED"] = (messengerName, webMessage) =>
                {
                    // The messenger is marked connected first, and only then are its queued
                    // messages posted. Flushing happens on the client's connect message, not when
                    // the messenger is registered.
                    _registeredMessenger[messengerName].Status = MessengerStatus.CONNECTED;
                    PostQueuedMessageToMessenger(messengerName);
                    return Task.CompletedTask;
                },
            ["SELECT_INSTANCE"] = (messengerName, webMessage) =>
                {
                    // The payload is converted to a list of id strings. If the conversion yields
                    // null, no selection is attempted and the handler still completes normally.
                    var instanceIds = webMessage.Payload.ToObject<List<string>>();
                    if (instanceIds != null)
                    {
                        SelectRevitInstances(instanceIds);
                    }
                    return Task.CompletedTask;
                },
            ["DELETE_INSTANCE"] = (messengerName, webMessage) =>
                {
                    var instanceIds = webMessage.Payload.ToObject<List<string>>();
                    if(instanceIds != null)
                    {
                        // This only raises the delete event through ExternalEventsService, so the
                        // elements are not deleted by the time this handler returns its completed
                        // task.
                        ExternalEventsService.RaiseDeleteRevitElementsEvent(instanceIds);
                    }
                    return Task.CompletedTask;
                },
            ["CREATE_INSTANCE"] = (messengerName, webMessage) =>
                {
                    // The 'as string' cast gives null when the payload is not a string, for
                    // example a JSON object, so CreateRevitInstance must tolerate a null argument.
                    CreateRevitInstance(webMessage.Payload as string);
                    return Task.CompletedTask;
                },
            ["FIND_IN_PROJECT_BROWSER"] = async (messengerName, webMessage) =>
                    await FindInProjectBrowser(webMessage),
            ["SET_STATUS_BAR_TEXT"] = (messengerName, webMessage) =>
                {
                    // As with CREATE_INSTANCE, a payload that is not a string reaches the status
                    // bar as null.
                    AddinUi.SetInformedDesignStatusBarText(webMessage.Payload as string);
                    return Task.CompletedTask;
                },
            ["REVEAL_IN_TREE"] = (messengerName, webMessage) =>
                {
                    // This and the remaining entries pass the whole message on, leaving each
                    // target method to read and validate the payload itself.
                    RevealInProductBrowserTree(webMessage);
                    return Task.CompletedTask;
                },
            ["UPDATE_ITEM_DETAIL_PANE"] = (messengerName, webMessage) =>
                {
                    UpdateDetailPane(webMessage);
                    return Task.CompletedTask;
                },
            ["OPEN_INSERT_WINDOW_WITH_PAYLOAD"] = (messengerName, webMessage) =>
                {
                    OpenInsertWindowWithPayload(webMessage);
                    return Task.CompletedTask;
                },
            ["OPEN_REPLACE_WINDOW_WITH_PAYLOAD"] = (messengerName, webMessage) =>
                {
                    OpenReplaceWindowWithPayload(webMessage);
                    return Task.CompletedTask;
                },
            ["OPEN_GENERATE_OUTPUTS_WINDOW_WITH_PAYLOAD"] = (messengerName, webMessage) =>
                {
                    OpenGenerateOutputsWindowWithPayload(webMessage);
                    return Task.CompletedTask;
                },
            };

        #region Private Fields

        /// <summary>
        /// The list of messenger methods indexed by their names.
        /// </summary>
        private Dictionary<string, Func<string, WebMessage, Task>> _methodHandlers;

        /// <summary>
        /// BIM property service.
        /// </summary>
        private BIMPropertyService _bimPropertyService;

        #region Revit API Objects
        /// <summary>
        /// Revit version objects
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application m_RevitApplication;
        /// <summary>
        /// Null until ControlledApplication_ApplicationInitialized creates it. The selection, view
        /// activation and family-load handlers dereference it without a null check.
        /// </summary>
        private UIApplication m_UIApplication;
        #endregion

        private IFeatureFlagsService featureFlagsService;

        #region Family Parameters Page External Events - START
        /// <summary>
        /// External Event to Edit In Place family Element
        /// </summary>
        private ExternalEvent m_OnShowEditInPlaceExternalEvent;
        /// <summary>
        /// External Event to Show the Generate Outputs page
        /// </summary>
        private ExternalEvent m_OnShowGenerateOutputsExternalEvent;
        /// <summary>
        /// External Event Handler for CreateNewFamilyType
        /// </summary>
        private MIDRevitAddin.ExternalEventHandlers.CreateNewFamilyTypeExternalEventHandler m_CreateNewFamilyTypeEventHandler;
        /// <summary>
        /// Each handler field in this region is declared next to the ExternalEvent field for the
        /// same operation; neither is assigned in this part of the class.
        /// </summary>
        private ExternalEvent m_CreateNewFamilyTypeExternalEvent;
        /// <summary>
        /// External Event Handler for WriteFamilyRulesDataExternalEvent
        /// </summary>
        private MIDRevitAddin.ExternalEventHandlers.WriteFamilyRulesDataExternalEventHandler m_WriteFamilyRulesDataEventHandler;
        private ExternalEvent m_WriteFamilyRulesDataExternalEvent;
        /// <summary>
        /// External Event Handler for CreateUpdateFamilyParameter
        /// </summary>
        private MIDRevitAddin.ExternalEventHandlers.UpdateFamilyParametersExternalEventHandler m_UpdateFamilyParametersEventHandler;
        private ExternalEvent m_UpdateFamilyParametersExternalEvent;
        /// <summary>
        /// External Event Handler for GetTableDataOfAllFamilyTypes
        /// </summary>
        private MIDRevitAddin.ExternalEventHandlers.GetAllFamilyTypesWithParametersExternalEventHandler m_GetAllFamilyTypesWithParametersEventHandler;
        private ExternalEvent m_GetAllFamilyTypesWithParametersExternalEvent;
        #endregion

        /// <summary>
        /// When this value is true, we will show up the modeless dialog Edit to Form.
        /// Otherwise, we will show up the modal dialog.
        /// </summary>
        private bool m_useNonModalEditDialog;

        /// <summary>
        /// Determine if the form property UI would be shown.
        /// </summary>
        private bool m_enableConversionToFreeForm;

        /// <summary>
        /// Determine if the value of the family parameter should be wrapped in a formula to get around Revit's data limits.
        /// </summary>
        private bool m_wrapFamilyParametersInFormula;

        /// <summary>
        /// Determine if we always create reference plane on current workplane in the family context while copy-place
        /// an element in different direction.
        /// </summary>
        private bool m_enableRefPlaneCreation;

        /// <summary>
        /// Determines whether CDP should be displayed or not
        /// </summary>
        private bool m_enableCDP;

        #region Status Bar External Event
        /// <summary>
        /// Status bar text that will be consumed via the external event handler.
        /// </summary>
        public ExternalEvent SetStatusBarTextExternalEvent;

        /// <summary>
        /// External Event Handler for the Status Bar Text.
        /// </summary>
        public IExternalEventHandlerExtended SetStatusBarTextEventHandler;
        #endregion
        #endregion

        #region SubscribeEvent
        /// <summary>
        /// Attaches eleven handlers, and UnsubscribeRevitEvents removes exactly the same eleven.
        /// Any handler added here needs a matching removal there, or it keeps firing and keeps this
        /// instance referenced. ViewActivated and DockableFrameVisibilityChanged are not attached
        /// here; they are attached in ControlledApplication_ApplicationInitialized, on the
        /// UIApplication created there.
        /// </summary>
        private void SubscribeRevitEvents()
        {
            // AddinUi and its Application must already be set when this runs, because every line
            // dereferences them.
            AddinUi.Application.ThemeChanged += Application_ThemeChanged;
            AddinUi.Application.ControlledApplication.ApplicationInitialized += ControlledApplication_ApplicationInitialized;
            AddinUi.Application.ControlledApplication.DocumentChanged += ControlledApplication_DocumentChanged;
            AddinUi.Application.ControlledApplication.DocumentClosing += ControlledApplication_DocumentClosing;
            AddinUi.Application.ControlledApplication.DocumentClosed += ControlledApplication_DocumentClosed;
            AddinUi.Application.ControlledApplication.DocumentSavedAs += ControlledApplication_DocumentSavedAs;
            AddinUi.Application.ControlledApplication.DocumentSaved += ControlledApplication_DocumentSaved;
            AddinUi.Application.ControlledApplication.FamilyLoadedIntoDocument += ControlledApplication_FamilyLoadedIntoDocument;
            AddinUi.Application.SelectionChanged += Application_SelectionChanged;

            // The two ribbon toggle buttons drive the visibility of their dock panes through the
            // handlers at the end of this class.
            AddinUi.ProductBrowserToggleButton.CheckStateChanged += ProductBrowserToggleButton_CheckStateChanged;
            AddinUi.SelectedItemDetailToggleButton.CheckStateChanged += SelectedItemDetalToggleButton_CheckStateChanged;
        }

        /// <summary>
        /// Must stay symmetric with SubscribeRevitEvents, using the same method references, so that
        /// each -= removes the delegate that was added.
        /// </summary>
        private void UnsubscribeRevitEvents()
        {
            AddinUi.Application.ThemeChanged -= Application_ThemeChanged;
            AddinUi.Application.ControlledApplication.ApplicationInitialized -= ControlledApplication_ApplicationInitialized;
            AddinUi.Application.ControlledApplication.DocumentChanged -= ControlledApplication_DocumentChanged;
            AddinUi.Application.ControlledApplication.DocumentClosing -= ControlledApplication_DocumentClosing;
            AddinUi.Application.ControlledApplication.DocumentClosed -= ControlledApplication_DocumentClosed;
            AddinUi.Application.ControlledApplication.DocumentSavedAs -= ControlledApplication_DocumentSavedAs;
            AddinUi.Application.ControlledApplication.DocumentSaved -= ControlledApplication_DocumentSaved;
            AddinUi.Application.ControlledApplication.FamilyLoadedIntoDocument -= ControlledApplication_FamilyLoadedIntoDocument;
            AddinUi.Application.SelectionChanged -= Application_SelectionChanged;

            AddinUi.ProductBrowserToggleButton.CheckStateChanged -= ProductBrowserToggleButton_CheckStateChanged;
            AddinUi.SelectedItemDetailToggleButton.CheckStateChanged -= SelectedItemDetalToggleButton_CheckStateChanged;
        }


        /// <summary>
        /// An event that indicates Revit theme has changed.
        /// </summary>
        private void Application_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            // Only canvas theme changes are handled; any other ThemeType is ignored. The add-in UI
            // is restyled first, and then the current theme is broadcast to the messengers.
            if (e.ThemeChangedType == ThemeType.CanvasTheme)
            {
                AddinUi?.ApplyTheme();
                BroadcastThemeChangedEventToMessengers(UIThemeManager.CurrentTheme);
            }
        }
        #region Application Event

        /// <summary>
        /// An event that indicates that selection of the application has been changed.
        /// </summary>
        private void Application_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Starts as false, so while an edit dialog is open the edit button stays disabled
            // whatever is selected.
            var enableInformedDesign = false;
            var selection = e.GetSelectedElements();
            if (!IsEditDialogOpen())
            {
                // An empty selection enables the button.
                if (selection.Count == 0)
                {
                    enableInformedDesign = true;
                }
                else
                {
                    // With a non-empty selection, the filter decides from all selected elements,
                    // each resolved through the event's own document.
                    enableInformedDesign = MidMultipleInstancesSelectionFilter.AllowElements(
                               selection.Select(id => e.GetDocument().GetElement(id)));
                }
            }

            string informedDesignTooltip = string.Empty;
            if (enableInformedDesign)
            {
                // The tooltip is one of four resources, chosen on two axes: whether the button is
                // enabled, and whether the product browser button is visible (the newer texts) or
                // not (the "Old" texts).
                informedDesignTooltip = AddinUi.InformedDesignProductBrowserButton.Visible ? Properties.Resources.RibbonButtonInformedDesignEditTooltip :
                    Properties.Resources.RibbonButtonInformedDesignEditOldTooltip;
            }
            else
            {
                informedDesignTooltip = AddinUi.InformedDesignProductBrowserButton.Visible ? Properties.Resources.RibbonButtonInformedDesignEditDisableTooltip :
                    Properties.Resources.RibbonButtonInformedDesignEditDisableOldTooltip;
            }

            AddinUi.SetInformedDesignEditButtonState(enableInformedDesign, informedDesignTooltip);

            // Group members are added to a copy of the selection. Selecting one group with three
            // members sends four ids: the group id, then its three members. Only the originally
            // selected ids are scanned, so groups nested inside a group are not expanded, and a
            // member selected both directly and through its group appears twice.
            var elementIds = selection.ToList();
            foreach (ElementId elementId in selection)
            {
                // Elements are looked up in the active UI document here, not in e.GetDocument() as
                // the filter above does.
                if (m_UIApplication.ActiveUIDocument.Document.GetElement(elementId) is Group group)
                {
                    IList<ElementId> memberIds = group.GetMemberIds();
                    elementIds.AddRange(memberIds);
                }
            }

            BroadcastSelectionChangedEventToMessenger(elementIds);
        }
        #endregion

        #region Revit Document Events
        /// <summary>
        /// An event that indicates the application's initialization has been completed.
        /// </summary>
        private void ControlledApplication_ApplicationInitialized(object sender, ApplicationInitializedEventArgs e)
        {
            // The sender is the Revit application, and the UIApplication is built from it. The two
            // UI events are attached here because they need that UIApplication.
            m_RevitApplication = sender as Autodesk.Revit.ApplicationServices.Application;

            m_UIApplication = new UIApplication(m_RevitApplication);
            m_UIApplication.ViewActivated += UIApplication_ViewActivated;
            m_UIApplication.DockableFrameVisibilityChanged += UIApplication_DockableFrameVisibilityChanged;
        }

        private void UIApplication_ViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // Without an active document there is nothing to refresh, so the handler does nothing.
            Document doc = m_UIApplication.ActiveUIDocument?.Document;
            if (doc == null)
                return;

            Document oldDoc = e.PreviousActiveView?.Document;
            // The document counts as new on the first activation, when there is no previous view,
            // or when the previous view belonged to a different document.
            bool isNewDocument = oldDoc == null || !oldDoc.Equals(doc);

            // Capture which host windows were open before
            // RefreshRibbonPanelsVisibilityForDocumentType reassigns EditTypeDockPane.
            bool wasRulesWindowOpen = FamilyRulesHostWindow?.IsOpen() == true;
            bool wasEditTypeTabEnabled = EditTypeDockPane?.IsShown() == true;

            // This must run after the two "was open" flags are captured and before the pane logic
            // below, which acts on the panes as reassigned here.
            RefreshRibbonPanelsVisibilityForDocumentType();

            // Worked cases: project A to project B gives isProjectToProject true, so the windows
            // stay open. Project to family leaves both flags false, so all host windows close. The
            // first activation has oldDoc null, so both flags are false and all host windows
            // close.
            bool isProjectToProject =
                oldDoc != null && !oldDoc.IsFamilyDocument && !doc.IsFamilyDocument;

            bool isFamilyToFamily =
                oldDoc != null && oldDoc.IsFamilyDocument && doc.IsFamilyDocument;

            // Close all host windows when there was no previous document or when
            // switching between a project document and a family document.
            if (isNewDocument && !isProjectToProject && !isFamilyToFamily)
            {
                CloseAllHostWindows();
            }

            if (!doc.IsFamilyDocument)
            {
                // Not in a family — always clean up family-only panes.
                EditTypeDockPane?.Hide();
                FamilyRulesHostWindow?.Close();
            }
            else if (isNewDocument)
            {
                // Switched to another family document — reload with fresh data
                // but ONLY the panes that were already open.
                if (wasEditTypeTabEnabled)
                {
                    // Show comes before Reload, so the pane is visible before it is repopulated
                    // for the newly active family.
                    EditTypeDockPane?.Show();
                    EditTypeDockPane?.Reload();
                }

                if (wasRulesWindowOpen)
                {
                    ShowFamilyRulesHostWindow();
                    FamilyRulesHostWindow?.Reload();
                }
            }
            // Cloud models are keyed by their unique cloud path, and local models by CreationGUID
            // rather than by file path. The path sent to the messengers is still PathName for
            // local files.
            bool isCloudModel = doc.IsModelInCloud;
            string docPath = isCloudModel ? GetCloudModelUniquePath(doc) : doc.PathName;
            string docKey = isCloudModel ? docPath : doc.CreationGUID.ToString();
            bool isFamilyDocument = doc.IsFamilyDocument;
            // Family documents are never cached. A project's instance data is read once, on the
            // first activation under its key, and reused on later activations until
            // ControlledApplication_DocumentClosing removes it.
            if (!isFamilyDocument && !_allMidInstances.ContainsKey(docKey))
            {
                _allMidInstances[docKey] = GetMidInstancesDataFromDocumentCore();
            }
            // Family documents get a new empty list, so _midInstances never refers to another
            // document's cached data while a family is active.
            _midInstances = isFamilyDocument ? new List<MidInstanceData>() : _allMidInstances[docKey];
            BroadcastDocumentViewActivedEventToMessengers(docPath, isFamilyDocument, isCloudModel);
        }

        private void UIApplication_DockableFrameVisibilityChanged(object sender, DockableFrameVisibilityChangedEventArgs e)
        {
            // Only the details pane is watched, and only its hiding triggers the notification;
            // showing it does nothing here.
            if (e.PaneId.Guid == DockPaneService.DetailPaneId)
            {
                if (e.DockableFrameShown == false)
                {
                    NotifyProductBrowserDetailsPanelClosed();
                }
            }
        }

        /// <summary>
        /// An event that indicates that a document is changed. If any element added, deleted or modified, this event will be triggered.
        /// </summary>
        private void ControlledApplication_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // get added
            ICollection<ElementId> addedElementID = e.GetAddedElementIds();
            // The three id sets are checked independently, so one change can call all three
            // methods, in the order added, deleted, modified. Empty sets are skipped.
            if (addedElementID.Count > 0)
            {
                ElementsAdded(addedElementID);
            }

            // get deleted
            ICollection<ElementId> deletedElementID = e.GetDeletedElementIds();
            if (deletedElementID.Count > 0)
            {
                ElementsDeleted(deletedElementID);
            }

            // get modified
            ICollection<ElementId> modifiedElementID = e.GetModifiedElementIds();
            if (modifiedElementID.Count > 0)
            {
                ElementsModified(modifiedElementID);
            }
        }

        private void ControlledApplication_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            // Family documents are skipped because they never get a cache entry.
            if (e.Document.IsFamilyDocument) return;
            // This key must be computed the same way as docKey in UIApplication_ViewActivated: the
            // cloud unique path for cloud models, otherwise the CreationGUID string. If the two
            // differ, the cache entry is never removed.
            string docPath = e.Document.IsModelInCloud ? GetCloudModelUniquePath(e.Document) : e.Document.CreationGUID.ToString();
            if (_allMidInstances.ContainsKey(docPath))
            {
                _allMidInstances.Remove(docPath);
            }
        }

        private void ControlledApplication_DocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            // The application counts as empty when either no documents remain or no UI document is
            // active. If both Revit objects are still null, the result is false and the windows
            // stay open.
            bool isAppEmpty = (m_RevitApplication != null && m_RevitApplication.Documents.IsEmpty) ||
                               (m_UIApplication != null && m_UIApplication.ActiveUIDocument == null);
            if (isAppEmpty)
            {
                CloseAllHostWindows();
            }
        }

        private void ControlledApplication_DocumentSavedAs(object sender, DocumentSavedAsEventArgs e)
        {
            // Save As and Save report the same analytics call, with the saved document.
            AnalyticsEvents.TrackRevitFamilySave(e.Document);
        }

        private void ControlledApplication_DocumentSaved(object sender, DocumentSavedEventArgs e)
        {
            AnalyticsEvents.TrackRevitFamilySave(e.Document);
        }

        private void ControlledApplication_FamilyLoadedIntoDocument(object sender, FamilyLoadedIntoDocumentEventArgs e)
        {
            // Only successful loads that carry a family path are tracked. A load without a path,
            // or a failed load, is ignored.
            if (e.Status == RevitAPIEventStatus.Succeeded && !string.IsNullOrEmpty(e.FamilyPath))
            {
                var projectDoc = e.Document;
                // The family file is reopened from disk using the path, the name and ".rfa". For
                // example, FamilyPath "Lib" and FamilyName "Door" give "Lib\Door.rfa".
                var familyDoc = m_UIApplication.Application.OpenDocumentFile(Path.Combine(e.FamilyPath, e.FamilyName + ".rfa"));
                AnalyticsEvents.TrackINDRFALoad(projectDoc, familyDoc);
                // The family file is closed without saving, after the analytics call has read it.
                familyDoc.Close(false);
            }
        }
        #endregion

        #region UI Event handler
        private void SelectedItemDetalToggleButton_CheckStateChanged(object sender, EventArgs e)
        {
            // The button's checked state after the change decides the action. If the details pane
            // does not exist, the ?. calls do nothing.
            if (AddinUi.SelectedItemDetailToggleButton.IsChecked)
            {
                detailsDockPane?.Show();
            }
            else
            {
                detailsDockPane?.Hide();
            }
        }
        private void ProductBrowserToggleButton_CheckStateChanged(object sender, EventArgs e)
        {
            // This mirrors the details toggle for the product browser pane.
            if (AddinUi.ProductBrowserToggleButton.IsChecked)
            {
                productBrowserDockPane?.Show();
            }
            else
            {
                productBrowserDockPane?.Hide();
            }
        }

        #endregion
        #endregion
    }
}
