// Stand-in for Revit's application-level (DB) events on Application/ControlledApplication and their args
// (Autodesk.Revit.DB.Events), and the session state every UIApplication of one Revit session shares.
// The host raises the events through the public Raise... methods.
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

// Revit grants its own web Project Browser add-in access to its internal members.
[assembly: InternalsVisibleTo("ProjectBrowser")]

namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType { Unknown = -1, English_USA = 0 }

    public partial class Application
    {
        // One Revit session: every UIApplication made over this Application shares these.
        internal UIDocument SessionActiveUIDocument;
        internal readonly Dictionary<Guid, DockablePane> DockablePanes = new Dictionary<Guid, DockablePane>();
        internal EventHandler<ViewActivatedEventArgs> ViewActivatedHandlers;
        internal EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChangedHandlers;
        internal EventHandler<DockableFrameFocusChangedEventArgs> DockableFrameFocusChangedHandlers;
        internal EventHandler<ThemeChangedEventArgs> ThemeChangedHandlers;
        internal EventHandler<SelectionChangedEventArgs> SelectionChangedHandlers;

        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentSavedEventArgs> DocumentSaved;
        public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
        public event EventHandler<FamilyLoadedIntoDocumentEventArgs> FamilyLoadedIntoDocument;
        internal event EventHandler<ProjectBrowserDataChangedEventArgs> ProjectBrowserDataChanged;

        public void RaiseApplicationInitialized() => ApplicationInitialized?.Invoke(this, new ApplicationInitializedEventArgs());

        public void RaiseDocumentOpened(Document document) => DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));

        /// <summary>Raises DocumentChanged, then lets the Project Browser catch up with the changed elements.</summary>
        public void RaiseDocumentChanged(Document document, ICollection<ElementId> added, ICollection<ElementId> deleted, ICollection<ElementId> modified)
        {
            DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(document, added, deleted, modified));
            RaiseProjectBrowserDataChanged(false, false);
        }

        public void RaiseDocumentSaved(Document document) => DocumentSaved?.Invoke(this, new DocumentSavedEventArgs(document));

        public void RaiseDocumentSavedAs(Document document) => DocumentSavedAs?.Invoke(this, new DocumentSavedAsEventArgs(document));

        /// <summary>Raises DocumentClosing and DocumentClosed around taking the document out of the session.</summary>
        public void RaiseDocumentClosing(Document document)
        {
            DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document));
            OpenDocuments.Remove(document);
            document.IsClosed = true;
            if (SessionActiveUIDocument?.Document == document)
                SessionActiveUIDocument = null;
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs());
        }

        public void RaiseFamilyLoadedIntoDocument(Document document, string familyName, string familyPath, RevitAPIEventStatus status = RevitAPIEventStatus.Succeeded) =>
            FamilyLoadedIntoDocument?.Invoke(this, new FamilyLoadedIntoDocumentEventArgs(document, familyName, familyPath, status));

        /// <summary>The Project Browser's data (or only its status: selection, expansion, tab) has changed.</summary>
        public void RaiseProjectBrowserDataChanged(bool isStatusChanged, bool shouldScroll) =>
            ProjectBrowserDataChanged?.Invoke(this, new ProjectBrowserDataChangedEventArgs(isStatusChanged, shouldScroll));
    }

    public partial class ControlledApplication
    {
        public LanguageType Language => Enum.TryParse(Application.Language, out LanguageType language) ? language : LanguageType.Unknown;

        /// <summary>Journal comments written in this session (the stand-in's journal).</summary>
        public static List<string> Journal { get; } = new List<string>();

        public void WriteJournalComment(string comment, bool timeStamp)
        {
            lock (Journal) Journal.Add(comment);
        }

        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized { add => Application.ApplicationInitialized += value; remove => Application.ApplicationInitialized -= value; }
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged { add => Application.DocumentChanged += value; remove => Application.DocumentChanged -= value; }
        public event EventHandler<DocumentSavedEventArgs> DocumentSaved { add => Application.DocumentSaved += value; remove => Application.DocumentSaved -= value; }
        public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs { add => Application.DocumentSavedAs += value; remove => Application.DocumentSavedAs -= value; }
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing { add => Application.DocumentClosing += value; remove => Application.DocumentClosing -= value; }
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed { add => Application.DocumentClosed += value; remove => Application.DocumentClosed -= value; }
        public event EventHandler<FamilyLoadedIntoDocumentEventArgs> FamilyLoadedIntoDocument { add => Application.FamilyLoadedIntoDocument += value; remove => Application.FamilyLoadedIntoDocument -= value; }
        internal event EventHandler<ProjectBrowserDataChangedEventArgs> ProjectBrowserDataChanged { add => Application.ProjectBrowserDataChanged += value; remove => Application.ProjectBrowserDataChanged -= value; }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public enum RevitAPIEventStatus { Succeeded = 0 }

    public class RevitAPIEventArgs : EventArgs { }

    public class ApplicationInitializedEventArgs : RevitAPIEventArgs { }

    public class DocumentEventArgs : RevitAPIEventArgs
    {
        public DocumentEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentOpenedEventArgs : DocumentEventArgs { public DocumentOpenedEventArgs(Document document) : base(document) { } }
    public class DocumentSavedEventArgs : DocumentEventArgs { public DocumentSavedEventArgs(Document document) : base(document) { } }
    public class DocumentSavedAsEventArgs : DocumentEventArgs { public DocumentSavedAsEventArgs(Document document) : base(document) { } }
    public class DocumentClosingEventArgs : DocumentEventArgs { public DocumentClosingEventArgs(Document document) : base(document) { } }
    public class DocumentClosedEventArgs : RevitAPIEventArgs { }

    public class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        private readonly Document m_document;
        private readonly ICollection<ElementId> m_added, m_deleted, m_modified;

        public DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> deleted, ICollection<ElementId> modified)
        {
            m_document = document;
            m_added = added?.ToList() ?? new List<ElementId>();
            m_deleted = deleted?.ToList() ?? new List<ElementId>();
            m_modified = modified?.ToList() ?? new List<ElementId>();
        }

        public ICollection<ElementId> GetAddedElementIds() => m_added.ToList();
        public ICollection<ElementId> GetDeletedElementIds() => m_deleted.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => m_modified.ToList();
    }

    public class FamilyLoadedIntoDocumentEventArgs : DocumentEventArgs
    {
        public FamilyLoadedIntoDocumentEventArgs(Document document, string familyName, string familyPath, RevitAPIEventStatus status) : base(document)
        {
            FamilyName = familyName;
            FamilyPath = familyPath;
            Status = status;
        }

        public string FamilyName { get; }
        public string FamilyPath { get; }
        public RevitAPIEventStatus Status { get; }
    }

    /// <summary>Public in Revit but with no public members: only Revit's own Project Browser reads it.</summary>
    public class ProjectBrowserDataChangedEventArgs : RevitAPIEventArgs
    {
        internal ProjectBrowserDataChangedEventArgs(bool isStatusChanged, bool shouldScroll)
        {
            IsStatusChanged = isStatusChanged;
            ShouldScroll = shouldScroll;
        }

        internal bool IsStatusChanged { get; }
        internal bool ShouldScroll { get; }
    }
}
