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
        private static Dictionary<string, ExternalEventDetail> Events = new Dictionary<string, ExternalEventDetail>();
        public static void Initialize()
        {
            var spDeletionEventHandler = new DeleteRevitElementsEventHandler();
            var spDeletionEvent = ExternalEvent.Create(spDeletionEventHandler);
            Events.Add("DELETE_INSTANCE", new ExternalEventDetail() {Handler=  spDeletionEventHandler, Event = spDeletionEvent });

            var findInProductBrowserEventHandler = new ShowInsertWindowEventHandler();
            var findInProductBrowserEvent = ExternalEvent.Create(findInProductBrowserEventHandler);
            Events.Add("OPEN_INSERT_WINDOW_WITH_PAYLOAD", new ExternalEventDetail() { Handler = findInProductBrowserEventHandler, Event = findInProductBrowserEvent});

            var showReplaceWindowEventHandler = new ShowReplaceWindowEventHandler();
            var showReplaceWindowEvent = ExternalEvent.Create(showReplaceWindowEventHandler);
            Events.Add("OPEN_REPLACE_WINDOW_WITH_PAYLOAD", new ExternalEventDetail() { Handler = showReplaceWindowEventHandler, Event = showReplaceWindowEvent });
        }

        public static void RaiseDeleteRevitElementsEvent(List<string> elementIds)
        {
            var content = Events["DELETE_INSTANCE"];
            if (content.Handler is DeleteRevitElementsEventHandler eventHandler)
            {
                eventHandler.DeleteElementIds.AddRange(elementIds);
                content.Event.Raise();
            }
        }
        public static void RaiseShowInsertWindowEvent()
        {
            Events["OPEN_INSERT_WINDOW_WITH_PAYLOAD"].Event.Raise();
        }

        public static void RaiseShowReplaceWindowEvent(List<string> elementIds, int ? pbActionLevel = null, string? pbActionScope = null, string? detailsAnchorScope = null, int? detailsAnchorLevel = null )
        {
            var content = Events["OPEN_REPLACE_WINDOW_WITH_PAYLOAD"];

            if (content.Handler is ShowReplaceWindowEventHandler eventHandler)
            {
                eventHandler.ElementIds = elementIds;
                eventHandler.PbActionLevel = pbActionLevel;
                eventHandler.PbActionScope = pbActionScope;
                eventHandler.DetailsAnchorScope = detailsAnchorScope;
                eventHandler.DetailsAnchorLevel = detailsAnchorLevel;
                content.Event.Raise();
            }
        }

        public static void DisposeAllEvents()
        {
            foreach( var content in Events.Values)
            {
                content.Event.Dispose();
            }
            Events.Clear();
        }
    }
}
