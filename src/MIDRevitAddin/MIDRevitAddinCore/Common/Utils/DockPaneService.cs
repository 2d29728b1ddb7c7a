using System;
using Autodesk.Revit.UI;

namespace MIDRevitAddinCore.Common.Utils
{
    /// <summary>
    /// Identifiers and names of the dockable panes (Product Browser, Detail Pane, and Edit Type Pane).
    /// </summary>
    internal static class DockPaneService
    {
        /// <summary>
        /// These Guids identify the dockable panes to Revit. Changing one makes Revit treat it as a
        /// different pane.
        /// </summary>
        internal static readonly Guid ProductBrowserPaneId = new Guid("4C9AF576-112F-4427-B34B-50E40909F482");
        internal static readonly string ProductBrowserPaneName = "Product Browser";
        internal static readonly string ProjectBrowserPaneName = "Project Browser";

        internal static readonly Guid DetailPaneId = new Guid("2D2A6B38-7D13-4803-8CAA-13323F9CD0BB");
        internal static readonly string DetailPaneName = "Details of Selected Product";

        internal static readonly Guid EditTypePaneId = new Guid("8F3D2A1B-5C4E-4D7F-9A8E-6B2C1D0E3F4A");
        internal static readonly string EditTypePaneName = "Type Editor";
    }
}
