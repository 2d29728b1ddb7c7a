// Stand-in for Revit's ribbon API (RevitAPIUI): the tabs, panels and push buttons an add-in creates, kept in memory.
// As in Revit, each is also an item of the AdWindows ribbon (Autodesk.Windows.ComponentManager.Ribbon), where the
// host finds a button by its text and runs the command class the button names.
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public partial class UIControlledApplication
    {
        /// <summary>Revit's main window; the stand-in has none.</summary>
        public IntPtr MainWindowHandle => UIApplication.MainWindowHandle;

        public void CreateRibbonTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName))
                throw new ArgumentNullException(nameof(tabName));
            var ribbon = Autodesk.Windows.ComponentManager.Ribbon;
            if (ribbon.FindTab(tabName) != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException($"A ribbon tab named {tabName} already exists.");
            ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = tabName, Name = tabName, Title = tabName });
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var tab = Autodesk.Windows.ComponentManager.Ribbon.FindTab(tabName)
                ?? throw new Autodesk.Revit.Exceptions.ArgumentException($"No ribbon tab named {tabName}.");
            if (RibbonPanel.Of(tabName).Any(p => p.Name == panelName))
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The tab {tabName} already has a panel named {panelName}.");
            var panel = new RibbonPanel(tabName, panelName);
            tab.Panels.Add(panel.AdWindowsPanel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => RibbonPanel.Of(tabName).ToList();
    }

    public partial class RibbonPanel
    {
        private static readonly List<RibbonPanel> s_panels = new List<RibbonPanel>();
        private readonly List<RibbonItem> m_items = new List<RibbonItem>();

        internal RibbonPanel(string tabName, string name)
        {
            TabName = tabName;
            Name = name;
            Title = name;
            AdWindowsPanel = new Autodesk.Windows.RibbonPanel
            {
                Source = new Autodesk.Windows.RibbonPanelSource { Id = name, Title = name }
            };
            lock (s_panels) s_panels.Add(this);
        }

        internal static IEnumerable<RibbonPanel> Of(string tabName)
        {
            lock (s_panels) return s_panels.Where(p => p.TabName == tabName).ToList();
        }

        internal Autodesk.Windows.RibbonPanel AdWindowsPanel { get; }

        internal string TabName { get; }
        public string Name { get; }
        public string Title { get; set; }

        public bool Visible
        {
            get => AdWindowsPanel.IsVisible;
            set => AdWindowsPanel.IsVisible = value;
        }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (m_items.Any(i => i.Name == itemData.Name))
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The panel {Name} already has an item named {itemData.Name}.");
            if (itemData is not PushButtonData data)
                throw new NotSupportedException("The stand-in ribbon holds push buttons only.");

            var button = new PushButton(data, new Autodesk.Windows.RibbonButton { Id = data.Name, Name = data.Name, Text = data.Text });
            AdWindowsPanel.Source.Items.Add(button.AdWindowsButton);
            m_items.Add(button);
            return button;
        }

        public IList<RibbonItem> GetItems() => m_items.ToList();
    }

    public abstract partial class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }

        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
    }

    public abstract partial class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public partial class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
            : base(name, text, assemblyName, className)
        {
        }
    }

    public abstract partial class RibbonItem
    {
        protected RibbonItem(string name, string itemText, Autodesk.Windows.RibbonItem adWindowsItem)
        {
            Name = name;
            AdWindowsItem = adWindowsItem;
            ItemText = itemText;
        }

        internal Autodesk.Windows.RibbonItem AdWindowsItem { get; }

        public string Name { get; }

        public string ItemText
        {
            get => AdWindowsItem.Text;
            set => AdWindowsItem.Text = value;
        }

        public string ToolTip { get; set; }
        public bool Enabled { get; set; } = true;

        public bool Visible
        {
            get => AdWindowsItem.IsVisible;
            set => AdWindowsItem.IsVisible = value;
        }
    }

    public abstract partial class RibbonButton : RibbonItem
    {
        protected RibbonButton(string name, string itemText, Autodesk.Windows.RibbonItem adWindowsItem)
            : base(name, itemText, adWindowsItem)
        {
        }

        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public partial class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data, Autodesk.Windows.RibbonButton adWindowsButton)
            : base(data.Name, data.Text, adWindowsButton)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            ToolTip = data.ToolTip;
            Image = data.Image;
            LargeImage = data.LargeImage;
        }

        internal Autodesk.Windows.RibbonButton AdWindowsButton => (Autodesk.Windows.RibbonButton)AdWindowsItem;

        public string AssemblyName { get; }
        public string ClassName { get; }
    }
}
