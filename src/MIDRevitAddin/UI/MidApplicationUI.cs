/*
 * Builds and maintains the add-in's ribbon tab in Revit. CreateUI creates the tab and six panels
 * and adds one push button per command. It reads each button back from its panel by position, then
 * assigns key tips, inserts two toggle entries into a list button on the built-in View tab, and
 * sets theme icons. Afterwards the public Set and Toggle methods change visibility, enabled state,
 * tooltips and status text, each run through the dispatcher captured in the constructor. Panel and
 * tab visibility in SetPanelsVisibility are derived from the buttons' current visibility, so
 * per-button toggles only show up at the next call to it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using RibbonButton = Autodesk.Windows.RibbonButton;
using RibbonPanel = Autodesk.Revit.UI.RibbonPanel;

namespace MIDRevitAddin.UI;

internal class MidApplicationUI
{
    /// <summary>
    /// Key tips keyed by button text; AddKeyTips looks up each ribbon button's Text here, which
    /// matches because CreatePushButtonData is given the same resource string for name and text.
    /// The collection initializer calls Add, so two resources with equal text would make this
    /// static initializer throw.
    /// </summary>
    private static readonly Dictionary<string, string> ButtonKeyTips = new()
    {
        { Properties.Resources.RibbonButtonInformedDesignInsertText, "P" }, { Properties.Resources.RibbonButtonInformedDesignProductBrowserText, "PB" }, { Properties.Resources.RibbonButtonInformedDesignSelectedItemDetailText, "OD" }, { Properties.Resources.RibbonButtonInformedDesignEditText, "R" }, { Properties.Resources.RibbonButtonInformedDesignAssociateIndProductText, "AP" }, { Properties.Resources.RibbonButtonInformedDesignVerifyFamilyText, "VF" }, { Properties.Resources.RibbonButtonDevToolsImportBCDText, "BCD" }, { Properties.Resources.RibbonButtonGenerateOutputText, "GO" }, { Properties.Resources.RibbonButtonFamilyRulesText, "FR" }, { Properties.Resources.RibbonButtonEditTypeText, "ET" }, { Properties.Resources.RibbonButtonParameterStandardsText, "PS" }
    };

    /// <summary>
    /// Read once when the instance is created. This is the underlying ribbon object model, used
    /// here for key tips, for the tab's own visibility and for reaching the built-in View tab.
    /// </summary>
    private readonly RibbonControl ApplicationRibbon = ComponentManager.Ribbon;

    /// <summary>
    /// Dispatcher.CurrentDispatcher belongs to the calling thread, so construct this on the thread
    /// that owns the ribbon; every later Invoke runs its change on that thread and blocks the
    /// caller until it finishes.
    /// </summary>
    public MidApplicationUI(UIControlledApplication application)
    {
        Application = application;

        CurrentDispatcher = Dispatcher.CurrentDispatcher;
    }

    public UIControlledApplication Application { get; private set; }

    public RibbonPanel DesignInsertPanel { get; private set; }

    public RibbonPanel DesignEditPanel { get; private set; }

    public RibbonPanel DesignRFOPanel { get; private set; }

    public RibbonPanel DevToolsPanel { get; private set; }

    /// <summary>
    /// This and the other button properties stay null until CreateUI assigns them; the Toggle and
    /// theme methods dereference them without checks.
    /// </summary>
    public PushButton InformedDesignInsertButton { get; private set; }

    public PushButton InformedDesignEditButton { get; private set; }

    public PushButton InformedDesignProductBrowserButton { get; private set; }

    public PushButton InformedDesignSelectedItemDetailButton { get; private set; }

    public PushButton InformedDesignGenerateOutputButton { get; private set; }

    public RibbonPanel DesignVerificationPanel { get; private set; }

    public RibbonPanel FamilyRulesPanel { get; private set; }

    public PushButton InformedDesignAssociateIndProductButton { get; private set; }

    public PushButton InformedDesignVerifyFamilyButton { get; private set; }

    public PushButton InformedDesignFamilyRulesButton { get; private set; }

    public PushButton InformedDesignEditTypeButton { get; private set; }

    public PushButton ParameterStandardsButton { get; private set; }

    public PushButton ImportBCDButton { get; private set; }

    public Dispatcher CurrentDispatcher { get; private set; }

    public RibbonToggleButton ProductBrowserToggleButton { get; private set; }

    public RibbonToggleButton SelectedItemDetailToggleButton { get; private set; }

    /// <summary>
    /// Order matters: all eleven buttons must be added and captured before AddKeyTips,
    /// AddToggleButtonsToUserInterfaces and ApplyTheme run, since ApplyTheme dereferences every
    /// button property.
    /// </summary>
    public void CreateUI()
    {
        Application.CreateRibbonTab(Properties.Resources.RibbonTab);

        DesignInsertPanel = Application.CreateRibbonPanel(Properties.Resources.RibbonTab, Properties.Resources.RibbonPanelDesignInsert);

        DesignEditPanel = Application.CreateRibbonPanel(Properties.Resources.RibbonTab, Properties.Resources.RibbonPanelDesignEdit);

        DesignVerificationPanel = Application.CreateRibbonPanel(Properties.Resources.RibbonTab, Properties.Resources.RibbonPanelDesignVerification);

        DevToolsPanel = Application.CreateRibbonPanel(Properties.Resources.RibbonTab, Properties.Resources.RibbonPanelDevTools);

        DesignRFOPanel = Application.CreateRibbonPanel(Properties.Resources.RibbonTab, Properties.Resources.RibbonPanelDesignGenerateOutput);

        FamilyRulesPanel = Application.CreateRibbonPanel(Properties.Resources.RibbonTab, Properties.Resources.RibbonPanelFamilyRules);

        var InformedDesignInsert = CreatePushButtonData
        (
            Properties.Resources.RibbonButtonInformedDesignInsertText,
            Properties.Resources.RibbonButtonInformedDesignInsertText,
            typeof(InformedDesignInsertCommand),
            Properties.Resources.RibbonButtonInformedDesignInsertTooltip
        );

        _ = DesignInsertPanel.AddItem(InformedDesignInsert);

        // GetItems returns the panel's items in the order they were added, so index 0 is the first
        // button added to this panel.
        InformedDesignInsertButton = DesignInsertPanel.GetItems()[0] as PushButton;

        var InformedDesignProductBrowser = CreatePushButtonData
        (
            Properties.Resources.RibbonButtonInformedDesignProductBrowserText,
            Properties.Resources.RibbonButtonInformedDesignProductBrowserText,
            typeof(InformedDesignOpenProductBrowserCommand),
            Properties.Resources.RibbonButtonInformedDesignProductBrowserTooltip
        );

        _ = DesignEditPanel.AddItem(InformedDesignProductBrowser);

        // The DesignEditPanel indices 0 to 3 follow the order of its four AddItem calls; adding or
        // moving a button here means renumbering every later index.
        InformedDesignProductBrowserButton = DesignEditPanel.GetItems()[0] as PushButton;

        var InformedDesignSelectedItemDetails = CreatePushButtonData
        (
            Properties.Resources.RibbonButtonInformedDesignSelectedItemDetailText,
            Properties.Resources.RibbonButtonInformedDesignSelectedItemDetailText,
            typeof(InformedDesignOpenDetailsCommand),
            Properties.Resources.RibbonButtonInformedDesignSelectedItemDetailTooltip
        );

        _ = DesignEditPanel.AddItem(InformedDesignSelectedItemDetails);

        InformedDesignSelectedItemDetailButton = DesignEditPanel.GetItems()[1] as PushButton;

        var InformedDesignEdit = CreatePushButtonData
        (
            Properties.Resources.RibbonButtonInformedDesignEditText,
            Properties.Resources.RibbonButtonInformedDesignEditText,
            typeof(InformedDesignEditCommand),
            Properties.Resources.RibbonButtonInformedDesignEditTooltip
        );

        _ = DesignEditPanel.AddItem(InformedDesignEdit);

        InformedDesignEditButton = DesignEditPanel.GetItems()[2] as PushButton;

        var ParameterStandards = CreatePushButtonData
        (
            Properties.Resources.RibbonButtonParameterStandardsText,
            Properties.Resources.RibbonButtonParameterStandardsText,
            typeof(InformedDesignParameterStandardsCommand),
            Properties.Resources.RibbonButtonParameterStandardsTooltip
        );

        _ = DesignEditPanel.AddItem(ParameterStandards);

        ParameterStandardsButton = DesignEditPanel.GetItems()[3] as PushButton;

        var InformedDesignAssociateIndProduct = CreatePushButtonData
        (
            Properties.Resources.RibbonButtonInformedDesignAssociateIndProductText,
            Properties.Resources.RibbonButtonInformedDesignAssociateIndProductText,
            typeof(InformedDesignAssociateIndProductCommand),
            Properties.Resources.RibbonButtonInformedDesignAssociateIndProductTooltip
        );

        _ = DesignVerificationPanel.AddItem(InformedDesignAssociateIndProduct);

        InformedDesignAssociateIndProductButton = DesignVerificationPanel.GetItems()[0] as PushButton;

        var InformedDesignVerifyFamily = CreatePushButtonData
        (
            Properties.Resources.RibbonButtonInformedDesignVerifyFamilyText,
            Properties.Resources.RibbonButtonInformedDesignVerifyFamilyText,
            typeof(InformedDesignVerifyFamilyCommand),
            Properties.Resources.RibbonButtonInformedDesignVerifyFamilyTooltip
        );

        _ = DesignVerificationPanel.AddItem(InformedDesignVerifyFamily);

        InformedDesignVerifyFamilyButton = DesignVerificationPanel.GetItems()[1] as PushButton;

        var ImportBCD = CreatePushButtonData
(
Properties.Resources.RibbonButtonDevToolsImportBCDText,
Properties.Resources.RibbonButtonDevToolsImportBCDText,
typeof(ImportBCDCommand),
Properties.Resources.RibbonButtonDevToolsImportBCDTooltip
);

        _ = DevToolsPanel.AddItem(ImportBCD);

        ImportBCDButton = DevToolsPanel.GetItems()[0] as PushButton;

        var InformedDesignGenerateOutput = CreatePushButtonData
(
Properties.Resources.RibbonButtonGenerateOutputText,
Properties.Resources.RibbonButtonGenerateOutputText,
typeof(InformedDesignGenerateOutputCommand),
Properties.Resources.RibbonButtonGenerateOutputTooltip
);

        _ = DesignRFOPanel.AddItem(InformedDesignGenerateOutput);

        InformedDesignGenerateOutputButton = DesignRFOPanel.GetItems()[0] as PushButton;

        var InformedDesignFamilyRules = CreatePushButtonData
        (
            Properties.Resources.RibbonButtonFamilyRulesText,
            Properties.Resources.RibbonButtonFamilyRulesText,
            typeof(InformedDesignFamilyRulesCommand),
            Properties.Resources.RibbonButtonFamilyRulesTooltip
        );

        _ = FamilyRulesPanel.AddItem(InformedDesignFamilyRules);

        InformedDesignFamilyRulesButton = FamilyRulesPanel.GetItems()[0] as PushButton;

        var InformedDesignEditType = CreatePushButtonData
        (
            Properties.Resources.RibbonButtonEditTypeText,
            Properties.Resources.RibbonButtonEditTypeText,
            typeof(InformedDesignEditTypeCommand),
            Properties.Resources.RibbonButtonEditTypeTooltip
        );

        _ = FamilyRulesPanel.AddItem(InformedDesignEditType);

        InformedDesignEditTypeButton = FamilyRulesPanel.GetItems()[1] as PushButton;

        AddKeyTips();

        AddToggleButtonsToUserInterfaces();

        ApplyTheme();
    }

    /// <summary>
    /// The message is stored on the handler first, then the external event is raised so Revit runs
    /// the handler later in a valid API context; the returned request status is discarded.
    /// </summary>
    public void SetInformedDesignStatusBarText(string message)
    {
        CurrentDispatcher.Invoke(() =>
        {
            MidApplication.Instance.SetStatusBarTextEventHandler.SetStatusBarText(message);

            _ = MidApplication.Instance.SetStatusBarTextExternalEvent.Raise();
        });
    }

    /// <summary>
    /// Sets enabled state and tooltip together; the nested Invoke in
    /// UpdateInformedDesignEditButtonTooltip runs directly because it is already on the dispatcher
    /// thread. Does nothing before CreateUI has assigned the button.
    /// </summary>
    public void SetInformedDesignEditButtonState
(
bool isEnabled,
string tooltip = null
)
    {
        CurrentDispatcher.Invoke(() =>
        {
            if (InformedDesignEditButton is not null)
            {
                InformedDesignEditButton.Enabled = isEnabled;

                UpdateInformedDesignEditButtonTooltip(tooltip);
            }
        });
    }

    /// <summary>
    /// A null tooltip falls back to a default chosen by the product browser button's visibility.
    /// For example, with the browser button hidden and no tooltip given, the old-style edit tooltip
    /// is used.
    /// </summary>
    public void UpdateInformedDesignEditButtonTooltip
        (
                string tooltip = null
                                    )
    {
        CurrentDispatcher.Invoke(() =>
        {
            if (InformedDesignEditButton is not null)
            {
                InformedDesignEditButton.ToolTip = tooltip ?? (InformedDesignProductBrowserButton.Visible ? Properties.Resources.RibbonButtonInformedDesignEditTooltip : Properties.Resources.RibbonButtonInformedDesignEditOldTooltip);
            }
        });
    }

    /// <summary>
    /// Panels other than DesignInsertPanel appear only if at least one of their items is currently
    /// visible. For example, with isFamilyDocument true and both family-rules buttons hidden, every
    /// panel is hidden, and the tab then hides too. Call this after the per-button toggles so
    /// panels reflect them.
    /// </summary>
    public void SetPanelsVisibility(bool isFamilyDocument)
    {
        CurrentDispatcher.Invoke(() =>
        {
            FamilyRulesPanel.Visible = isFamilyDocument && FamilyRulesPanel.GetItems().Any(x => x.Visible);

            DesignInsertPanel.Visible = !isFamilyDocument;

            DesignEditPanel.Visible = !isFamilyDocument && DesignEditPanel.GetItems().Any(x => x.Visible);

            DesignRFOPanel.Visible = !isFamilyDocument && DesignRFOPanel.GetItems().Any(x => x.Visible);

            DesignVerificationPanel.Visible = !isFamilyDocument && DesignVerificationPanel.GetItems().Any(x => x.Visible);

            DevToolsPanel.Visible = !isFamilyDocument && DevToolsPanel.GetItems().Any(x => x.Visible);

            // The tab is looked up by its display name through the underlying ribbon because the
            // Revit UI API gives no handle to the tab object itself.
            var RibbonTab = ApplicationRibbon.FindTab(Properties.Resources.RibbonTab);

            // Hides the whole tab when none of its panels are visible, so an empty tab never
            // shows.
            RibbonTab.IsVisible = RibbonTab.Panels.Any(x => x.IsVisible);
        });
    }

    /// <summary>
    /// Keeps the ribbon push button and its View-tab toggle in step; needs
    /// AddToggleButtonsToUserInterfaces to have created the toggle.
    /// </summary>
    public void ToggleInformedDesignProductBrowserButtonVisibility
(
bool isVisible
)
    {
        CurrentDispatcher.Invoke(() =>
        {
            InformedDesignProductBrowserButton.Visible = isVisible;

            ProductBrowserToggleButton.IsVisible = isVisible;
        });
    }

    /// <summary>
    /// Same pairing as the product browser: the push button and the View-tab toggle are shown or
    /// hidden together.
    /// </summary>
    public void ToggleInformedDesignSelectedItemDetailButtonVisibility
(
bool isVisible
)
    {
        CurrentDispatcher.Invoke(() =>
        {
            InformedDesignSelectedItemDetailButton.Visible = isVisible;

            SelectedItemDetailToggleButton.IsVisible = isVisible;
        });
    }

    /// <summary>
    /// The edit tooltip default depends on the product browser button's visibility, so changing
    /// that visibility does not refresh this tooltip until UpdateInformedDesignEditButtonTooltip
    /// runs again.
    /// </summary>
    public void ToggleInformedDesignEditButtonVisibility
(
bool isVisible
)
    {
        CurrentDispatcher.Invoke(() =>
        {
            InformedDesignEditButton.Visible = isVisible;
        });
    }

    public void ToggleInformedDesignVerifyFamilyButtonVisibility
   (
   bool isVisible
   )
    {
        CurrentDispatcher.Invoke(() =>
        {
            InformedDesignVerifyFamilyButton.Visible = isVisible;
        });
    }

    public void ToggleInformedDesignAssociateIndProductButtonVisibility
   (
   bool isVisible
   )
    {
        CurrentDispatcher.Invoke(() =>
        {
            InformedDesignAssociateIndProductButton.Visible = isVisible;
        });
    }

    public void ToggleImportBCDButtonVisibility
    (
        bool isVisible
    )
    {
        CurrentDispatcher.Invoke(() =>
        {
            ImportBCDButton.Visible = isVisible;
        });
    }


    public void ToggleGenerateOutputButtonVisibility
(
bool isVisible
)
    {
        CurrentDispatcher.Invoke(() =>
        {
            InformedDesignGenerateOutputButton.Visible = isVisible;
        });
    }
    /// <summary>
    /// Both buttons are the only items in FamilyRulesPanel, so hiding them hides that panel at the
    /// next SetPanelsVisibility.
    /// </summary>
    public void ToggleInformedDesignRFAFeaturesVisibility
(
bool isVisible
)
    {
        CurrentDispatcher.Invoke(() =>
        {
            InformedDesignFamilyRulesButton.Visible = isVisible;

            InformedDesignEditTypeButton.Visible = isVisible;
        });
    }


    public void ToggleParameterStandardsButtonVisibility
(
bool isVisible
)
    {
        CurrentDispatcher.Invoke(() =>
        {
            ParameterStandardsButton.Visible = isVisible;
        });
    }

    /// <summary>
    /// Chooses the dark icon set only for the dark theme and the light set for every other theme.
    /// The 16-pixel bitmap goes to Image and the 32-pixel one to LargeImage. Each call converts 22
    /// bitmaps.
    /// </summary>
    public void ApplyTheme()
    {
        if (UIThemeManager.CurrentTheme is UITheme.Dark)
        {
            InformedDesignInsertButton.Image = ToBitmapSource(Properties.Resources.product_dark_16);

            InformedDesignInsertButton.LargeImage = ToBitmapSource(Properties.Resources.product_dark_32);

            InformedDesignProductBrowserButton.Image = ToBitmapSource(Properties.Resources.productBrowser_dark_16);

            InformedDesignProductBrowserButton.LargeImage = ToBitmapSource(Properties.Resources.productBrowser_dark_32);

            InformedDesignSelectedItemDetailButton.Image = ToBitmapSource(Properties.Resources.detailsOfSelected_dark_16);

            InformedDesignSelectedItemDetailButton.LargeImage = ToBitmapSource(Properties.Resources.detailsOfSelected_dark_32);

            InformedDesignEditButton.Image = ToBitmapSource(Properties.Resources.edit_dark_16);

            InformedDesignEditButton.LargeImage = ToBitmapSource(Properties.Resources.edit_dark_32);

            ParameterStandardsButton.Image = ToBitmapSource(Properties.Resources.parameter_standards_dark_16);

            ParameterStandardsButton.LargeImage = ToBitmapSource(Properties.Resources.parameter_standards_dark_32);

            InformedDesignVerifyFamilyButton.Image = ToBitmapSource(Properties.Resources.verify_family_dark_16);

            InformedDesignVerifyFamilyButton.LargeImage = ToBitmapSource(Properties.Resources.verify_family_dark_32);

            InformedDesignAssociateIndProductButton.Image = ToBitmapSource(Properties.Resources.associate_ind_product_dark_16);

            InformedDesignAssociateIndProductButton.LargeImage = ToBitmapSource(Properties.Resources.associate_ind_product_dark_32);

            ImportBCDButton.Image = ToBitmapSource(Properties.Resources.import_bcd_dark_16);

            ImportBCDButton.LargeImage = ToBitmapSource(Properties.Resources.import_bcd_dark_32);

            InformedDesignGenerateOutputButton.Image = ToBitmapSource(Properties.Resources.generate_outputs_dark_16);

            InformedDesignGenerateOutputButton.LargeImage = ToBitmapSource(Properties.Resources.generate_outputs_dark_32);

            InformedDesignFamilyRulesButton.Image = ToBitmapSource(Properties.Resources.family_rules_dark_16);

            InformedDesignFamilyRulesButton.LargeImage = ToBitmapSource(Properties.Resources.family_rules_dark_32);

            InformedDesignEditTypeButton.Image = ToBitmapSource(Properties.Resources.create_type_dark_16);

            InformedDesignEditTypeButton.LargeImage = ToBitmapSource(Properties.Resources.create_type_dark_32);
        }
        else
        {
            InformedDesignInsertButton.Image = ToBitmapSource(Properties.Resources.product_light_16);

            InformedDesignInsertButton.LargeImage = ToBitmapSource(Properties.Resources.product_light_32);

            InformedDesignProductBrowserButton.Image = ToBitmapSource(Properties.Resources.productBrowser_light_16);

            InformedDesignProductBrowserButton.LargeImage = ToBitmapSource(Properties.Resources.productBrowser_light_32);

            InformedDesignSelectedItemDetailButton.Image = ToBitmapSource(Properties.Resources.detailsOfSelected_light_16);

            InformedDesignSelectedItemDetailButton.LargeImage = ToBitmapSource(Properties.Resources.detailsOfSelected_light_32);

            InformedDesignEditButton.Image = ToBitmapSource(Properties.Resources.edit_light_16);

            InformedDesignEditButton.LargeImage = ToBitmapSource(Properties.Resources.edit_light_32);

            ParameterStandardsButton.Image = ToBitmapSource(Properties.Resources.parameter_standards_light_16);

            ParameterStandardsButton.LargeImage = ToBitmapSource(Properties.Resources.parameter_standards_light_32);

            InformedDesignVerifyFamilyButton.Image = ToBitmapSource(Properties.Resources.verify_family_light_16);

            InformedDesignVerifyFamilyButton.LargeImage = ToBitmapSource(Properties.Resources.verify_family_light_32);

            InformedDesignAssociateIndProductButton.Image = ToBitmapSource(Properties.Resources.associate_ind_product_light_16);

            InformedDesignAssociateIndProductButton.LargeImage = ToBitmapSource(Properties.Resources.associate_ind_product_light_32);

            ImportBCDButton.Image = ToBitmapSource(Properties.Resources.import_bcd_light_16);

            ImportBCDButton.LargeImage = ToBitmapSource(Properties.Resources.import_bcd_light_32);

            InformedDesignGenerateOutputButton.Image = ToBitmapSource(Properties.Resources.generate_outputs_light_16);

            InformedDesignGenerateOutputButton.LargeImage = ToBitmapSource(Properties.Resources.generate_outputs_light_32);

            InformedDesignFamilyRulesButton.Image = ToBitmapSource(Properties.Resources.family_rules_light_16);

            InformedDesignFamilyRulesButton.LargeImage = ToBitmapSource(Properties.Resources.family_rules_light_32);

            InformedDesignEditTypeButton.Image = ToBitmapSource(Properties.Resources.create_type_light_16);

            InformedDesignEditTypeButton.LargeImage = ToBitmapSource(Properties.Resources.create_type_light_32);
        }
    }

    /// <summary>
    /// Builds button data that Revit binds to a command class by its full type name inside this
    /// assembly's file.
    /// </summary>
    private static PushButtonData CreatePushButtonData
(
string name,
string text,
Type command,
string tooltip
)
    {
        // A null command type gives an empty class name instead of throwing here.
        var commandClassName = command is null ? string.Empty : command.FullName;

        // The assembly location is the file Revit loads the command class from when the button is
        // clicked.
        return
        new PushButtonData
        (
            name,
            text,
            Assembly.GetExecutingAssembly().Location,
            commandClassName
        )
        {
            ToolTip = tooltip
        };
    }

    /// <summary>
    /// Imported from GDI so the handle created by GetHbitmap can be released.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("gdi32.dll")]
    private static extern bool DeleteObject(IntPtr hObject);

    private static BitmapSource ToBitmapSource
        (
            Bitmap image
        )
    {
        // GetHbitmap creates a new GDI bitmap handle on every call, separate from the managed
        // Bitmap.
        var hBitmap = image.GetHbitmap();
        // An empty rectangle converts the whole bitmap, and the null palette handle means no
        // palette is applied.
        var source = Imaging.CreateBitmapSourceFromHBitmap
        (
            hBitmap,
            IntPtr.Zero,
            Int32Rect.Empty,
            BitmapSizeOptions.FromEmptyOptions()
        );
        // The bitmap source holds its own copy; the GDI bitmap is ours to free
        DeleteObject(hBitmap);
        return source;
    }

    /// <summary>
    /// Works on the underlying ribbon because key tips are not set through the Revit push-button
    /// API. Returns quietly if the tab has not been created yet.
    /// </summary>
    private void AddKeyTips()
    {
        var TargetTab = ApplicationRibbon.Tabs.FirstOrDefault(x => x.Name == MIDRevitAddin.Properties.Resources.RibbonTab);

        if (TargetTab is null)
        {
            return;
        }

        // The tab key tip is typed first, and the per-button tips from ButtonKeyTips follow within
        // it.
        TargetTab.KeyTip = "PD";

        foreach (var panel in TargetTab.Panels)
        {
            // Panels without a source or item list are skipped instead of throwing.
            if (panel.Source?.Items is not null)
            {
                foreach (var item in panel.Source.Items)
                {
                    // Only top-level items that are ribbon buttons and whose text is a dictionary
                    // key get a tip; any other item keeps whatever it had.
                    if (item is RibbonButton button && ButtonKeyTips.TryGetValue(button.Text, out var keyTip))
                    {
                        button.KeyTip = keyTip;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds the add-in's two dock panes as entries in a list button on the built-in View tab, next
    /// to the host's own toggle entries.
    /// </summary>
    private void AddToggleButtonsToUserInterfaces()
    {
        // First throws InvalidOperationException if the View tab, the panel or the list button is
        // not found, which stops CreateUI before ApplyTheme runs.
        var ApplicationTab = ApplicationRibbon.Tabs.Where(x => x.Id == "View").First();

        var ApplicationPanel = ApplicationTab.Panels.Where(x => x.Source.Id == "manageviews_shr").First();

        // The as cast yields null if the item is not a checklist button, in which case no toggles
        // are created and both toggle properties stay null.
        var ApplicationListButton = ApplicationPanel.Source.Items.Where(x => x.Id == "HID_APPLICATION_ELEMENTS_RibbonListButton").First() as RibbonChecklistButton;

        if (ApplicationListButton is not null)
        {
            // Subscribed once so the check marks can be refreshed from the dock panes each time
            // the list opens.
            ApplicationListButton.DropDownOpened += ListButton_DropDownOpened;

            // Inserting at the count of existing toggle items places the new entries right after
            // them when those items lead the list. For example, with 5 toggle items the product
            // browser entry goes to index 5 and the details entry to 6.
            var index = ApplicationListButton.Items.Count(x => x is RibbonToggleButton);

            ProductBrowserToggleButton = new RibbonToggleButton
            {
                Text = Properties.Resources.RibbonToggleButtonInformedDesignProductBrowserText,

                ToolTip = CreateToolTip(Properties.Resources.RibbonToggleButtonInformedDesignProductBrowserText, Properties.Resources.RibbonButtonInformedDesignProductBrowserTooltip)
            };

            ApplicationListButton.Items.Insert(index, ProductBrowserToggleButton);

            SelectedItemDetailToggleButton = new RibbonToggleButton
            {
                Text = Properties.Resources.RibbonToggleButtonInformedDesignSelectedItemDetailText,

                ToolTip = CreateToolTip(Properties.Resources.RibbonToggleButtonInformedDesignSelectedItemDetailText, Properties.Resources.RibbonButtonInformedDesignSelectedItemDetailTooltip)
            };

            ApplicationListButton.Items.Insert(index + 1, SelectedItemDetailToggleButton);
        }
    }

    /// <summary>
    /// Returns a WPF element used as rich tooltip content: a bold title over body text that wraps
    /// at 300 units wide.
    /// </summary>
    private object CreateToolTip
(
string title,
string content
)
    {
        var panel = new StackPanel
        {
            Margin = new Thickness(8)
        };

        var titleTextBlock = new TextBlock
        {
            Text = title,

            FontWeight = FontWeights.Bold,

            Margin = new Thickness(0, 0, 0, 5)
        };

        var contentTextBlock = new TextBlock
        {
            Text = content,

            TextWrapping = TextWrapping.Wrap,

            MaxWidth = 300
        };

        panel.Children.Add(titleTextBlock);

        panel.Children.Add(contentTextBlock);

        return panel;
    }

    /// <summary>
    /// The toggles do not track the dock panes on their own, so their checked state is read from
    /// the panes' IsShown each time the drop-down opens.
    /// </summary>
    private void ListButton_DropDownOpened
    (
            object sender,
            EventArgs e
    )
    {
        ProductBrowserToggleButton.IsChecked = MidApplication.Instance.productBrowserDockPane.IsShown();

        SelectedItemDetailToggleButton.IsChecked = MidApplication.Instance.detailsDockPane.IsShown();
    }
}
