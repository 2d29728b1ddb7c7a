/*
 * Keeps one Revit external event per web command, so that other code can trigger work from outside
 * the API context. Initialize creates each handler with its ExternalEvent and stores the pair
 * under its WebMessageCommand key. The Raise methods copy their arguments onto the matching
 * handler and call Raise, and Revit later runs that handler's Execute. DisposeAllEvents disposes
 * every event and empties the table.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using MID.AddIn.Common.Logger;
using MIDRevitAddin;
using MIDRevitAddinCore.Common.WebMessage.EventHandlers;
using System.Collections.Generic;

namespace MIDRevitAddinCore.Common.WebMessage
{
   
    static class ExternalEventsService
    {
        /// <summary>
        /// The table is keyed by command constant, and the Raise methods index it directly. Calling
        /// them before Initialize, or after DisposeAllEvents, throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, ExternalEventDetail> Events = new Dictionary<string, ExternalEventDetail>();
        /// <summary>
        /// Entries are added with Dictionary.Add, so a second call without DisposeAllEvents in
        /// between throws on the duplicate key.
        /// </summary>
        public static void Initialize()
        {
            var deleteElementsEventHandler = new DeleteRevitElementsEventHandler();
            var deleteElementsEvent = ExternalEvent.Create(deleteElementsEventHandler);
            Events.Add(WebMessageCommand.DELETE_INSTANCE, new ExternalEventDetail() {Handler=  deleteElementsEventHandler, Event = deleteElementsEvent });

            var showInsertWindowEventHandler = new ShowInsertWindowEventHandler();
            var showInsertWindowEvent = ExternalEvent.Create(showInsertWindowEventHandler);
            Events.Add(WebMessageCommand.OPEN_INSERT_WINDOW_WITH_PAYLOAD, new ExternalEventDetail() { Handler = showInsertWindowEventHandler, Event = showInsertWindowEvent});

            var showReplaceWindowEventHandler = new ShowReplaceWindowEventHandler();
            var showReplaceWindowEvent = ExternalEvent.Create(showReplaceWindowEventHandler);
            Events.Add(WebMessageCommand.OPEN_REPLACE_WINDOW_WITH_PAYLOAD, new ExternalEventDetail() { Handler = showReplaceWindowEventHandler, Event = showReplaceWindowEvent });
        }

        public static void RaiseDeleteRevitElementsEvent(List<string> elementIds)
        {
            var eventDetail = Events[WebMessageCommand.DELETE_INSTANCE];
            if (eventDetail.Handler is DeleteRevitElementsEventHandler eventHandler)
            {
                // IDs are appended, not replaced, so several raises before Revit runs the handler
                // are merged into one deletion.
                eventHandler.DeleteElementIds.AddRange(elementIds);
                eventDetail.Event.Raise();
            }
        }
        public static void RaiseShowInsertWindowEvent()
        {
            Events[WebMessageCommand.OPEN_INSERT_WINDOW_WITH_PAYLOAD].Event.Raise();
        }

        public static void RaiseShowReplaceWindowEvent(List<string> elementIds, int ? pbActionLevel = null, string? pbActionScope = null, string? detailsAnchorScope = null, int? detailsAnchorLevel = null )
        {
            var eventDetail = Events[WebMessageCommand.OPEN_REPLACE_WINDOW_WITH_PAYLOAD];

            if (eventDetail.Handler is ShowReplaceWindowEventHandler eventHandler)
            {
                // These values overwrite the previous request, so if two raises happen before
                // Execute runs, only the last set of arguments is used. The caller's list is
                // assigned by reference, not copied.
                eventHandler.ElementIds = elementIds;
                eventHandler.PbActionLevel = pbActionLevel;
                eventHandler.PbActionScope = pbActionScope;
                eventHandler.DetailsAnchorScope = detailsAnchorScope;
                eventHandler.DetailsAnchorLevel = detailsAnchorLevel;
                eventDetail.Event.Raise();
            }
        }

        public static void DisposeAllEvents()
        {
            foreach( var eventDetail in Events.Values)
            {
                eventDetail.Event.Dispose();
            }
            // Clearing the table lets Initialize run again without duplicate-key failures.
            Events.Clear();
        }
    }
}
