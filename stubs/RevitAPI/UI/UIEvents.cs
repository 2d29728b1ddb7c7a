// Stand-in for Revit's UI events (ViewActivated, DockableFrame*, ThemeChanged, SelectionChanged) and their args
// (Autodesk.Revit.UI.Events), the UI theme, the double-click options, and UIControlledApplication.getUIApplication().
// Every UIApplication over one Application shares the session's handlers and active document, as in Revit;
// the host raises the events through the public Raise... methods of UIApplication.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum UITheme { Dark = 0, Light = 1 }

    public enum ThemeType { UITheme = 0, CanvasTheme = 1 }

    public static class UIThemeManager
    {
        public static UITheme CurrentTheme { get; set; } = UITheme.Light;

        /// <summary>The frame background of the current theme.</summary>
        internal static Color GetCurrentFrameBackgroundColor() =>
            CurrentTheme == UITheme.Dark ? new Color(59, 68, 83) : new Color(238, 238, 238);
    }

    public enum DoubleClickTarget { ProjectBrowserView = 0 }

    public enum DoubleClickAction { NoAction = 0, Rename = 1 }

    public partial class DoubleClickOptions
    {
        private static readonly DoubleClickOptions s_options = new DoubleClickOptions();
        private readonly Dictionary<DoubleClickTarget, DoubleClickAction> m_actions = new Dictionary<DoubleClickTarget, DoubleClickAction>();

        public static DoubleClickOptions GetDoubleClickOptions() => s_options;

        public DoubleClickAction GetAction(DoubleClickTarget target) =>
            m_actions.TryGetValue(target, out var action) ? action : DoubleClickAction.NoAction;
    }

    public partial class UIApplication
    {
        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        { add => Application.ViewActivatedHandlers += value; remove => Application.ViewActivatedHandlers -= value; }

        public event EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChanged
        { add => Application.DockableFrameVisibilityChangedHandlers += value; remove => Application.DockableFrameVisibilityChangedHandlers -= value; }

        public event EventHandler<DockableFrameFocusChangedEventArgs> DockableFrameFocusChanged
        { add => Application.DockableFrameFocusChangedHandlers += value; remove => Application.DockableFrameFocusChangedHandlers -= value; }

        public event EventHandler<ThemeChangedEventArgs> ThemeChanged
        { add => Application.ThemeChangedHandlers += value; remove => Application.ThemeChangedHandlers -= value; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged
        { add => Application.SelectionChangedHandlers += value; remove => Application.SelectionChangedHandlers -= value; }

        /// <summary>Revit's main window; the stand-in has none.</summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;

        /// <summary>Makes <paramref name="view"/> the active view (its document the active one) and raises ViewActivated.</summary>
        public void ActivateView(View view)
        {
            var previous = ActiveUIDocument?.ActiveView;
            if (ActiveUIDocument?.Document != view.Document)
                ActiveUIDocument = new UIDocument(view.Document);
            ActiveUIDocument.ActiveView = view;
            RaiseViewActivated(previous, view);
        }

        public void RaiseViewActivated(View previous, View current) =>
            Application.ViewActivatedHandlers?.Invoke(this, new ViewActivatedEventArgs(current?.Document, previous, current));

        public void RaiseDockableFrameVisibilityChanged(DockablePaneId paneId, bool shown) =>
            Application.DockableFrameVisibilityChangedHandlers?.Invoke(this, new DockableFrameVisibilityChangedEventArgs(paneId, shown));
        public void RaiseDockableFrameFocusChanged(DockablePaneId paneId, bool focusGained) =>
            Application.DockableFrameFocusChangedHandlers?.Invoke(this, new DockableFrameFocusChangedEventArgs(paneId, focusGained));

        /// <summary>Switches the theme and raises ThemeChanged.</summary>
        public void RaiseThemeChanged(ThemeType type, UITheme theme)
        {
            UIThemeManager.CurrentTheme = theme;
            Application.ThemeChangedHandlers?.Invoke(this, new ThemeChangedEventArgs(type));
        }

        /// <summary>Sets the active document's selection and raises SelectionChanged.</summary>
        public void RaiseSelectionChanged(ICollection<ElementId> ids)
        {
            ActiveUIDocument?.Selection.SetElementIds(ids);
            Application.SelectionChangedHandlers?.Invoke(this, new SelectionChangedEventArgs(ActiveUIDocument?.Document, ids));
        }
    }

    public partial class UIControlledApplication
    {
        /// <summary>Not public in Revit: the session's UIApplication.</summary>
        internal UIApplication getUIApplication() => UIApplication;

        public event EventHandler<ViewActivatedEventArgs> ViewActivated { add => UIApplication.ViewActivated += value; remove => UIApplication.ViewActivated -= value; }
        public event EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChanged { add => UIApplication.DockableFrameVisibilityChanged += value; remove => UIApplication.DockableFrameVisibilityChanged -= value; }
        public event EventHandler<DockableFrameFocusChangedEventArgs> DockableFrameFocusChanged { add => UIApplication.DockableFrameFocusChanged += value; remove => UIApplication.DockableFrameFocusChanged -= value; }
        public event EventHandler<ThemeChangedEventArgs> ThemeChanged { add => UIApplication.ThemeChanged += value; remove => UIApplication.ThemeChanged -= value; }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged { add => UIApplication.SelectionChanged += value; remove => UIApplication.SelectionChanged -= value; }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(Document document, View previous, View current)
        {
            Document = document;
            PreviousActiveView = previous;
            CurrentActiveView = current;
        }

        public Document Document { get; }
        public View PreviousActiveView { get; }
        public View CurrentActiveView { get; }
    }

    public class DockableFrameVisibilityChangedEventArgs : EventArgs
    {
        public DockableFrameVisibilityChangedEventArgs(DockablePaneId paneId, bool shown) { PaneId = paneId; DockableFrameShown = shown; }
        public DockablePaneId PaneId { get; }
        public bool DockableFrameShown { get; }
    }

    public class DockableFrameFocusChangedEventArgs : EventArgs
    {
        public DockableFrameFocusChangedEventArgs(DockablePaneId paneId, bool focusGained) { PaneId = paneId; FocusGained = focusGained; }
        public DockablePaneId PaneId { get; }
        public bool FocusGained { get; }
    }

    public class ThemeChangedEventArgs : EventArgs
    {
        public ThemeChangedEventArgs(ThemeType type) { ThemeChangedType = type; }
        public ThemeType ThemeChangedType { get; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        private readonly Document m_document;
        private readonly List<ElementId> m_ids;

        public SelectionChangedEventArgs(Document document, ICollection<ElementId> ids) { m_document = document; m_ids = ids?.ToList() ?? new List<ElementId>(); }

        public Document GetDocument() => m_document;
        public ISet<ElementId> GetSelectedElements() => new HashSet<ElementId>(m_ids);
    }
}
