// Stand-in for Revit's document identity and cloud-model members (CreationGUID, IsModelInCloud, GetCloudModelPath,
// GetCloudModelUrn, IsReadOnlyFile), the Project Information element, model groups, the document-level DocumentClosing
// event and Application.Documents. A stand-in document is a local one unless the host marks it as a cloud model
// (SetCloudModel); its DocumentClosing passes on the application's DocumentClosing for this document.
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        private readonly Guid m_creationGuid = Guid.NewGuid();
        private Guid m_cloudProjectGuid;
        private Guid m_cloudModelGuid;
        private ProjectInfo m_projectInformation;
        private EventHandler<DocumentClosingEventArgs> m_documentClosing;

        /// <summary>Given when the document is created; kept by its copies in Revit, new for each stand-in document. Not readable once closed.</summary>
        public Guid CreationGUID => IsClosed ? throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is closed.") : m_creationGuid;

        public bool IsModelInCloud => m_cloudModelGuid != Guid.Empty;

        public bool IsReadOnlyFile => !string.IsNullOrEmpty(PathName) && System.IO.File.Exists(PathName) && new System.IO.FileInfo(PathName).IsReadOnly;

        /// <summary>The host: the document is the cloud model of that project and model.</summary>
        public void SetCloudModel(Guid projectGuid, Guid modelGuid)
        {
            m_cloudProjectGuid = projectGuid;
            m_cloudModelGuid = modelGuid;
        }

        public ModelPath GetCloudModelPath()
        {
            if (!IsModelInCloud)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is not a cloud model.");
            return new ModelPath($"cloud://{m_cloudProjectGuid}/{m_cloudModelGuid}") { ProjectGuid = m_cloudProjectGuid, ModelGuid = m_cloudModelGuid };
        }

        /// <summary>The cloud model's URN; null for a local document.</summary>
        public string GetCloudModelUrn() => IsModelInCloud ? $"urn:adsk.wipprod:dm.lineage:{m_cloudModelGuid}" : null;

        /// <summary>The project's information element (made with the document's first request for it).</summary>
        public ProjectInfo ProjectInformation => m_projectInformation ??= AddElement(new ProjectInfo { Name = "Project Information" });

        public event EventHandler<DocumentClosingEventArgs> DocumentClosing
        {
            add
            {
                if (m_documentClosing == null && Application != null)
                    Application.DocumentClosing += ForwardDocumentClosing;
                m_documentClosing += value;
            }
            remove
            {
                m_documentClosing -= value;
                if (m_documentClosing == null && Application != null)
                    Application.DocumentClosing -= ForwardDocumentClosing;
            }
        }

        private void ForwardDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            if (e.Document == this)
                m_documentClosing?.Invoke(this, e);
        }
    }

    public partial class ModelPath
    {
        internal Guid ProjectGuid { get; init; }
        internal Guid ModelGuid { get; init; }

        public Guid GetProjectGUID() => ProjectGuid;
        public Guid GetModelGUID() => ModelGuid;
    }

    public partial class ProjectInfo : Element
    {
    }

    /// <summary>A model group: the ids of its members.</summary>
    public partial class Group : Element
    {
        private readonly List<ElementId> m_memberIds;

        public Group(IEnumerable<ElementId> memberIds) { m_memberIds = memberIds.ToList(); }

        public IList<ElementId> GetMemberIds() => m_memberIds.ToList();
    }

    public partial class DocumentSet : System.Collections.IEnumerable
    {
        private readonly List<Document> m_documents;

        internal DocumentSet(IEnumerable<Document> documents) { m_documents = documents.ToList(); }

        public bool IsEmpty => m_documents.Count == 0;
        public System.Collections.IEnumerator GetEnumerator() => m_documents.GetEnumerator();
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        /// <summary>The documents open in this session.</summary>
        public Autodesk.Revit.DB.DocumentSet Documents => new Autodesk.Revit.DB.DocumentSet(OpenDocuments);
    }
}
