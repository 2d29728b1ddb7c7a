/*
 * Turns Revit-side state changes and requests from the web UI into WebMessage objects, which are
 * either posted to one named web view ("REPLACE_WINDOW", "PRODUCT_BROWSER",
 * "GENERATE_OUTPUTS_WINDOW") or broadcast through BroadcastWebMessage. Handlers for web requests
 * first show the target window or pane and then post to it; the replace-window request is instead
 * handed to ExternalEventsService. Each outgoing message carries a command string and a fresh GUID
 * id. The panel helpers read the dock pane fields shared across this partial class to report which
 * panels are open.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

using Newtonsoft.Json.Linq;
using Microsoft.Web.WebView2.Core;
using System.Windows;

using MID.AddIn.Common.Logger;
using MIDRevitAddinCore.Common.WebMessage;
using MIDRevitAddin.Utils;
using MID.RevitAddin.Common.IdlingEvent;
using MID.AddIn.Common;
using MIDRevitAddinCore.Common.Utils;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using Autodesk.Revit.UI.Selection;
using System.IO.Compression;

namespace MIDRevitAddin
{
    internal partial class MidApplication : IExternalApplication
    {
        #region Event handlers

        /// <summary>
        /// Opens the replace window with the given payload
        /// </summary>
        /// <param name="webMessage">The WebMessage object.</param>
        private void OpenReplaceWindowWithPayload(WebMessage webMessage)
        {
            var payload = webMessage.Payload;

            // The payload is deserialized into the private DTO below and held as dynamic, so the
            // property reads that follow are bound at runtime. A null result or a null or empty
            // ElementIds list stops the request. An omitted elementIds key leaves the default
            // empty list, which also sends nothing.
            dynamic? dto = payload.ToObject<OpenReplaceWindowWithPayloadDto>();
            if (dto?.ElementIds != null && dto.ElementIds.Count > 0)
            {
                // Nothing opens here directly: the ids and the four optional scope/level values go
                // unchanged to ExternalEventsService, which raises the event that shows the
                // replace window.
                ExternalEventsService.RaiseShowReplaceWindowEvent(dto.ElementIds, dto.PbActionLevel, dto.PbActionScope, dto.DetailsAnchorScope, dto.DetailsAnchorLevel);
            }
        }

        /// <summary>
        /// Opens the generate outputs window with the given payload
        /// </summary>
        /// <param name="webMessage">The WebMessage object.</param>
        private void OpenGenerateOutputsWindowWithPayload(WebMessage webMessage)
        {
            // The host window is shown before the message is posted, so the web view receiving it
            // is already displayed. The outgoing message is built from the incoming one by
            // GetLoadWithPayloadMessage.
            ShowGenerateOutputsHostWindow();

            PostWebMessage("GENERATE_OUTPUTS_WINDOW", GetLoadWithPayloadMessage(webMessage));
        }

        /// <summary>
        /// Reveals an instance in the Product Browser tree. Shows the Product Browser pane and forwards the payload to it.
        /// </summary>
        private void RevealInProductBrowserTree(WebMessage webMessage)
        {
            ShowProductBrowserPane();

            // A new message with its own id and the REVEAL_IN_TREE command is built. The request's
            // payload is forwarded as-is, so the Product Browser receives exactly what the sender
            // supplied.
            PostWebMessage("PRODUCT_BROWSER", new WebMessage
            {
                Id = Guid.NewGuid().ToString(),
                Command = "REVEAL_IN_TREE",
                Payload = webMessage.Payload
            });
        }

        private void BroadcastThemeChangedEventToMessengers(UITheme theme)
        {
            var message = new WebMessage
            {
                Command = "THEME_CHANGED",
                Id = Guid.NewGuid().ToString(),
                Payload = theme.ToString().ToLower()
            };

            BroadcastWebMessage(message);
        }

        private void BroadcastDocumentViewActivedEventToMessengers(string activeDocumentPath, bool isFamilyDocument, bool isCloudModel)
        {
            // The payload tells receivers which document is active, and whether it is a family
            // document or a cloud model.
            var message = new WebMessage
            {
                Command = "DOCUMENT_VIEW_ACTIVATED",
                Id = Guid.NewGuid().ToString(),  // random one
                Payload = new DocumentViewActivatedEvent()
                {
                    DocumentPath = activeDocumentPath,
                    IsFamilyDocument = isFamilyDocument,
                    IsCloudModel = isCloudModel
                }
            };

            BroadcastWebMessage(message);
        }

        private void BroadcastSelectionChangedEventToMessenger(IEnumerable<ElementId> selectedElements)
        {
            var message = new WebMessage
            {
                Command = "SELECTION_CHANGED",
                Id = Guid.NewGuid().ToString(),
                Payload = selectedElements
                            .Select(elementId =>
                            {
                                // Each id is sent as its string form; the ! only silences the
                                // nullable warning. Unlike the element add/delete/modify
                                // broadcasts, an empty selection is still sent, as an empty list.
                                return elementId.ToString()!;
                            })
                            .ToList()
            };
            BroadcastWebMessage(message);
        }

        private void BroadcastElementsAddedEventToMessenger(IEnumerable<MidInstanceData> addedElements)
        {
            // Count() may enumerate the sequence; when it is empty, no ELEMENTS_ADDED message is
            // sent.
            if (addedElements.Count() > 0)
            {
                var message = new WebMessage
                {
                    Command = "ELEMENTS_ADDED",
                    Id = Guid.NewGuid().ToString(),
                    Payload = addedElements
                };

                BroadcastWebMessage(message);
            }
        }
              
        private void BroadcastElementsDeletedEventToMessenger(IEnumerable<string> deletedElements)
        {
            // An empty sequence of deleted ids sends nothing; the ids are passed through as
            // strings without conversion.
            if (deletedElements.Count() > 0)
            {
                var message = new WebMessage
                {
                    Command = "ELEMENTS_DELETED",
                    Id = Guid.NewGuid().ToString(),
                    Payload = deletedElements
                };

                BroadcastWebMessage(message);
            }
        }

        private void BroadcastElementsModifiedEventToMessenger(IEnumerable<MidInstanceData> modifiedElements)
        {
            // As with added elements, nothing is broadcast for an empty sequence.
            if (modifiedElements.Count() > 0)
            {
                var message = new WebMessage
                {
                    Command = "ELEMENTS_MODIFIED",
                    Id = Guid.NewGuid().ToString(),
                    Payload = modifiedElements
                };

                BroadcastWebMessage(message);
            }
        }

        /// <summary>
        /// Posts the MID instances data, together with the names of the open dock panels, to the replace window.
        /// </summary>
        private void PostMidInstancesDataToReplaceWindow(
            IEnumerable<MidInstanceData> midInstances,
            string launchMethod,
            int? pbActionLevel = null,
            string? pbActionScope = null,
            string? detailsAnchorScope = null,
            int? detailsAnchorLevel = null)
        {
            // Panel visibility is read at send time, so the replace window gets the layout as it
            // is when the message is posted.
            var openPanels = GetOpenPanelNames();

            var message = new WebMessage
            {
                Id = Guid.NewGuid().ToString(),
                Command = "LOAD_WITH_PAYLOAD",
                Payload = new
                {
                    midInstances = midInstances,
                    launchMethod = launchMethod,
                    pbActionLevel = pbActionLevel,
                    pbActionScope = pbActionScope,
                    detailsAnchorScope = detailsAnchorScope,
                    detailsAnchorLevel = detailsAnchorLevel,
                    openPanels = openPanels
                }
            };

            PostWebMessage("REPLACE_WINDOW", message);
        }

        /// <summary>
        /// Collects the names of the currently open dock panels from Revit API state.
        /// </summary>
        private List<string> GetOpenPanelNames()
        {
            var openPanels = new List<string>();

            // The `?.IsShown() == true` form treats a pane field that was never set (null) the
            // same as a hidden pane.
            if (productBrowserDockPane?.IsShown() == true)
                openPanels.Add(DockPaneService.ProductBrowserPaneName);

            if (detailsDockPane?.IsShown() == true)
                openPanels.Add(DockPaneService.DetailPaneName);

            try
            {
                // This check goes through ProjectBrowserService and any exception is swallowed. A
                // failure leaves the Project Browser out of the list rather than aborting the
                // message.
                if (ProjectBrowserService.Instance.IsProjectBrowserPaneVisible())
                    openPanels.Add(DockPaneService.ProjectBrowserPaneName);
            }
            catch
            {
                // Ignore — Project Browser UI may not be initialized
            }

            return openPanels;
        }

        /// <summary>
        /// Sends a DETAILS_PANEL_CLOSE message to the product-browser with a list of
        /// panel names collected from Revit's dock pane API.
        /// </summary>
        private void NotifyProductBrowserDetailsPanelClosed()
        {
            // The details pane name is always first in the list. After that the method checks the
            // Edit Type pane rather than detailsDockPane. Example: Product Browser shown, Edit
            // Type hidden, Project Browser shown gives [DetailPaneName, ProductBrowserPaneName,
            // ProjectBrowserPaneName].
            var openPanels = new List<string> { DockPaneService.DetailPaneName };

            // Product Browser
            if (productBrowserDockPane?.IsShown() == true)
                openPanels.Add(DockPaneService.ProductBrowserPaneName);

            // Edit Type / BIM Container (our dockable pane)
            if (EditTypeDockPane?.IsShown() == true)
                openPanels.Add(DockPaneService.EditTypePaneName);

            // Revit native Project Browser
            try
            {
                var pbPaneId = DockablePanes.BuiltInDockablePanes.ViewBrowser;
                // Unlike GetOpenPanelNames, this asks Revit directly for its built-in ViewBrowser
                // dockable pane.
                var pbPane = AddinUi.Application.GetDockablePane(pbPaneId);
                if (pbPane?.IsShown() == true)
                    openPanels.Add(DockPaneService.ProjectBrowserPaneName);
            }
            catch (Exception ex)
            {
                // A failed lookup is only logged at Info level, and the message is still sent
                // without the Project Browser entry.
                Logger.Info($"Could not check Project Browser visibility: {ex.Message}");
            }

            var message = new WebMessage
            {
                Id = Guid.NewGuid().ToString(),
                Command = "DETAILS_PANEL_CLOSE",
                Payload = new { openPanels }
            };

            PostWebMessage("PRODUCT_BROWSER", message);
        }

        #endregion

        /// <summary>
        /// Maps the payload of the open-replace-window request. The four nullable values stay null
        /// when absent and are passed through to RaiseShowReplaceWindowEvent.
        /// </summary>
        private class OpenReplaceWindowWithPayloadDto
        {
            public int? PbActionLevel { get; set; }

            public string? PbActionScope { get; set; }

            public string? DetailsAnchorScope { get; set; }

            public int? DetailsAnchorLevel { get; set; }

            /// <summary>
            /// Initialized to an empty list so a payload without elementIds produces a count of
            /// zero instead of a null list.
            /// </summary>
            public List<string> ElementIds { get; set; } = new List<string>();
        }
    }
}
