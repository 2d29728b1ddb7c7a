// Stand-in for Revit's dockable panes (RevitAPIUI): pane ids, the built-in panes, registration by a provider,
// and DockablePane's shown state. No window: a pane is a record of its provider's setup and whether it is shown;
// Show()/Hide() raise DockableFrameVisibilityChanged.
namespace Autodesk.Revit.UI
{
    public enum DockPosition { Top = 0, Left = 1, Right = 2, Tabbed = 5 }

    public partial class DockablePaneId
    {
        public DockablePaneId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
        public override bool Equals(object obj) => obj is DockablePaneId other && other.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public static class DockablePanes
    {
        public static class BuiltInDockablePanes
        {
            /// <summary>The Project Browser.</summary>
            public static DockablePaneId ViewBrowser { get; } = new DockablePaneId(new Guid("b6c3bd9e-7a2f-4f38-9c51-0c2f1d6e5a01"));

            internal static IEnumerable<DockablePaneId> All => new[] { ViewBrowser };
        }
    }

    public partial class DockablePaneState
    {
        public DockPosition DockPosition { get; set; } = DockPosition.Tabbed;
        public int MinimumWidth { get; set; }
        public int MinimumHeight { get; set; }
    }

    public partial class DockablePaneProviderData
    {
        public System.Windows.FrameworkElement FrameworkElement { get; set; }
        public bool VisibleByDefault { get; set; } = true;
        public DockablePaneState InitialState { get; set; } = new DockablePaneState();
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public partial class DockablePane
    {
        private readonly UIApplication m_application;
        private bool m_shown;

        internal DockablePane(UIApplication application, DockablePaneId id, string title, bool shown)
        {
            m_application = application;
            Id = id;
            Title = title;
            m_shown = shown;
        }

        public DockablePaneId Id { get; }
        internal string Title { get; set; }

        /// <summary>What the provider set up, when an add-in registered the pane.</summary>
        internal DockablePaneProviderData Data { get; set; }

        public bool IsShown() => m_shown;
        public void Show() => SetShown(true);
        public void Hide() => SetShown(false);

        private void SetShown(bool shown)
        {
            if (m_shown == shown) return;
            m_shown = shown;
            m_application.RaiseDockableFrameVisibilityChanged(Id, shown);
        }
    }

    public partial class UIApplication
    {
        /// <summary>A registered or built-in pane; Revit throws for an id it does not know.</summary>
        public DockablePane GetDockablePane(DockablePaneId id)
        {
            var panes = Application.DockablePanes;
            if (panes.TryGetValue(id.Guid, out var pane))
                return pane;
            if (DockablePanes.BuiltInDockablePanes.All.Contains(id))
                return panes[id.Guid] = new DockablePane(this, id, "Project Browser", true);
            throw new Autodesk.Revit.Exceptions.ArgumentException($"No dockable pane is registered with the id {id.Guid}.");
        }

        /// <summary>Asks the provider for its setup and records the pane. A built-in id keeps its pane's shown state.</summary>
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            var panes = Application.DockablePanes;
            var builtIn = DockablePanes.BuiltInDockablePanes.All.Contains(id);
            if (panes.ContainsKey(id.Guid) && !builtIn)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException($"A dockable pane is already registered with the id {id.Guid}.");
            var data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            var pane = builtIn ? GetDockablePane(id) : new DockablePane(this, id, title, data.VisibleByDefault);
            pane.Title = title;
            pane.Data = data;
            panes[id.Guid] = pane;
        }
    }

    public partial class UIControlledApplication
    {
        public DockablePane GetDockablePane(DockablePaneId id) => UIApplication.GetDockablePane(id);

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider) =>
            UIApplication.RegisterDockablePane(id, title, provider);
    }
}
