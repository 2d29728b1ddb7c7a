// Stand-in for Revit's interactive UIDocument and Selection members (RevitAPIUI): placing a family instance, picking
// elements, refreshing the view. There is no user: placement puts one instance at the origin (and reports it, as
// Revit's placement does, through DocumentChanged); a pick takes the elements the host queued as the user's clicks
// (Selection.QueueUserPicks), and with none the user cancels (OperationCanceledException).
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public partial class UIDocument
    {
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            if (familySymbol == null)
                throw new ArgumentNullException(nameof(familySymbol));
            if (!familySymbol.IsActive)
                familySymbol.Activate();

            var instance = Document.AddElement(new FamilyInstance(familySymbol, XYZ.Zero));
            Document.Application?.RaiseDocumentChanged(Document, new List<ElementId> { instance.Id },
                new List<ElementId>(), new List<ElementId>());
        }

        public void RefreshActiveView() { }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing = 0, Element = 1 }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
    }

    public partial class Selection
    {
        private readonly Queue<ElementId> m_userPicks = new Queue<ElementId>();

        /// <summary>The host: the elements the user will click in the next picks, in order.</summary>
        public void QueueUserPicks(params ElementId[] ids)
        {
            lock (m_userPicks)
                foreach (var id in ids) m_userPicks.Enqueue(id);
        }

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            return NextPick(selectionFilter) ?? throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user cancelled the pick.");
        }

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt,
            IList<Reference> pPreSelected)
        {
            var picked = pPreSelected?.ToList() ?? new List<Reference>();
            for (var reference = NextPick(selectionFilter); reference != null; reference = NextPick(selectionFilter))
            {
                if (!picked.Any(r => r.ElementId == reference.ElementId))
                    picked.Add(reference);
            }

            return picked;
        }

        /// <summary>The next queued click on an element of the active document that the filter allows; clicks it refuses are ignored.</summary>
        private Reference NextPick(ISelectionFilter filter)
        {
            var document = StandInHost.UIApplication?.ActiveUIDocument?.Document;
            lock (m_userPicks)
            {
                while (m_userPicks.Count > 0)
                {
                    var element = document?.GetElement(m_userPicks.Dequeue());
                    if (element != null && (filter == null || filter.AllowElement(element)))
                        return new Reference(element);
                }
            }

            return null;
        }
    }
}
