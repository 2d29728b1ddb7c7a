// Stand-in for Revit's Autodesk.Revit.DB.Document: an in-memory store of elements keyed by ElementId.
namespace Autodesk.Revit.DB
{
    public partial class Document : IDisposable
    {
        private static long s_nextId = 1000;
        private readonly Dictionary<ElementId, Element> m_elements = new Dictionary<ElementId, Element>();

        public Document(Autodesk.Revit.ApplicationServices.Application application, bool isFamilyDocument = false)
        {
            Application = application;
            IsFamilyDocument = isFamilyDocument;
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public bool IsFamilyDocument { get; }
        public string Title { get; set; } = "Project1";
        public string PathName { get; set; } = string.Empty;
        public bool IsModifiable => ActiveTransactions > 0;
        public bool IsReadOnly => false;
        internal int ActiveTransactions { get; set; }
        /// <summary>Set by the host: regenerating the document raises an error (e.g. unsatisfied constraints) that nobody resolves.</summary>
        public bool RegenerationFails { get; set; }

        /// <summary>Adds an element to the document, giving it the next id.</summary>
        public T AddElement<T>(T element) where T : Element
        {
            element.Id = new ElementId(Interlocked.Increment(ref s_nextId));
            element.Document = this;
            m_elements[element.Id] = element;
            return element;
        }

        public bool Contains(ElementId id) => id != null && m_elements.ContainsKey(id);

        public IEnumerable<Element> AllElements => m_elements.Values.ToList();

        public Element GetElement(ElementId id) => id != null && m_elements.TryGetValue(id, out var e) ? e : null;

        public ICollection<ElementId> Delete(ElementId id) => Delete(new List<ElementId> { id });

        /// <summary>
        /// Only the given ids are removed, even outside a transaction; Revit needs an open
        /// transaction and also deletes and returns dependent elements.
        /// </summary>
        public ICollection<ElementId> Delete(ICollection<ElementId> ids)
        {
            var deleted = new List<ElementId>();
            foreach (var id in ids)
            {
                if (id != null && m_elements.Remove(id))
                    deleted.Add(id);
            }
            return deleted;
        }

        public void Dispose() { }
    }
}
