// Stand-in for Revit's UIApplication, UIControlledApplication, UIDocument and Selection (RevitAPIUI).
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public partial class UIApplication
    {
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { Application = application; }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }

        /// <summary>The active document's UI; the host sets it when it opens or activates a document (one per session).</summary>
        public UIDocument ActiveUIDocument { get => Application.SessionActiveUIDocument; set => Application.SessionActiveUIDocument = value; }

        public event EventHandler<IdlingEventArgs> Idling
        {
            add => StandInHost.IdlingHandlers.Add(value);
            remove => StandInHost.IdlingHandlers.Remove(value);
        }
    }

    public partial class UIControlledApplication
    {
        public UIControlledApplication(UIApplication application)
        {
            UIApplication = application;
            ControlledApplication = new Autodesk.Revit.ApplicationServices.ControlledApplication(application.Application);
        }

        /// <summary>The session's UIApplication, which the host hands to events and commands.</summary>
        internal UIApplication UIApplication { get; }

        public Autodesk.Revit.ApplicationServices.ControlledApplication ControlledApplication { get; }

        public event EventHandler<IdlingEventArgs> Idling
        {
            add => StandInHost.IdlingHandlers.Add(value);
            remove => StandInHost.IdlingHandlers.Remove(value);
        }
    }

    public partial class UIDocument
    {
        public UIDocument(Document document) { Document = document; Selection = new Selection.Selection(); }

        public Document Document { get; }
        public Selection.Selection Selection { get; }
        public View ActiveView { get; set; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public partial class Selection
    {
        private List<ElementId> m_ids = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => m_ids.ToList();
        public void SetElementIds(ICollection<ElementId> ids) => m_ids = ids.ToList();
    }
}

namespace Autodesk.Revit.UI.Events
{
    public partial class IdlingEventArgs : EventArgs
    {
    }
}
