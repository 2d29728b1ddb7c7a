// Stand-in for Revit's FilteredElementCollector: filters over a stand-in document's elements in memory.
using System.Collections;

namespace Autodesk.Revit.DB
{
    public partial class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document m_document;
        private readonly List<Func<Element, bool>> m_filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document) { m_document = document; }

        /// <summary>Adds a predicate every element must pass.</summary>
        public FilteredElementCollector Where(Func<Element, bool> filter) { m_filters.Add(filter); return this; }

        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);

        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));

        public FilteredElementCollector Excluding(ICollection<ElementId> ids)
        {
            var excluded = new HashSet<ElementId>(ids);
            return Where(e => !excluded.Contains(e.Id));
        }

        public IList<Element> ToElements() => this.ToList();

        /// <summary>
        /// With no filter this stub yields every element, whereas Revit throws.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() =>
            m_document.AllElements.Where(e => m_filters.All(f => f(e))).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
