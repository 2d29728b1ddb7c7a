// Stand-in for AdWindows' ribbon (Autodesk.Windows: ComponentManager.Ribbon and its tabs, panels and buttons), which is
// WPF in Revit; here a plain in-memory tree. It starts with the piece of Revit's own ribbon that add-ins extend: the
// View tab's "Windows" panel with the User Interface list of pane toggles. Add-in tabs come from UIControlledApplication.
namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = RibbonControl.CreateRevitRibbon();
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();

        public RibbonTab FindTab(string id) => Tabs.FirstOrDefault(t => t.Id == id);

        internal static RibbonControl CreateRevitRibbon()
        {
            var userInterface = new RibbonChecklistButton { Id = "HID_APPLICATION_ELEMENTS_RibbonListButton", Text = "User Interface" };
            userInterface.Items.Add(new RibbonToggleButton { Id = "ID_VIEW_PROJECT_BROWSER", Text = "Project Browser", IsChecked = true });
            userInterface.Items.Add(new RibbonToggleButton { Id = "ID_VIEW_PROPERTIES", Text = "Properties", IsChecked = true });

            var windows = new RibbonPanel { Source = new RibbonPanelSource { Id = "manageviews_shr", Title = "Windows" } };
            windows.Source.Items.Add(userInterface);

            var view = new RibbonTab { Id = "View", Name = "View", Title = "View" };
            view.Panels.Add(windows);

            var ribbon = new RibbonControl();
            ribbon.Tabs.Add(view);
            return ribbon;
        }
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string KeyTip { get; set; }
        public bool IsVisible { get; set; } = true;
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public class RibbonItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string KeyTip { get; set; }
        public object ToolTip { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    public class RibbonButton : RibbonItem
    {
    }

    public class RibbonToggleButton : RibbonButton
    {
        private bool m_isChecked;

        /// <summary>Raised when IsChecked changes, whether by the user (the host) or by code.</summary>
        public event EventHandler CheckStateChanged;

        public bool IsChecked
        {
            get => m_isChecked;
            set
            {
                if (m_isChecked == value) return;
                m_isChecked = value;
                CheckStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class RibbonListButton : RibbonButton
    {
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();

        public event EventHandler DropDownOpened;
    }

    public class RibbonChecklistButton : RibbonListButton
    {
    }
}
