namespace MIDRevitAddin.Properties {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MIDRevitAddin.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Icon autodesk_informed_design_for_revit_product_icon {
            get {
                object obj = ResourceManager.GetObject("autodesk_informed_design_for_revit_product_icon", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Bitmap edit_dark_16 {
            get {
                object obj = ResourceManager.GetObject("edit_dark_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap edit_dark_32 {
            get {
                object obj = ResourceManager.GetObject("edit_dark_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap edit_light_16 {
            get {
                object obj = ResourceManager.GetObject("edit_light_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap edit_light_32 {
            get {
                object obj = ResourceManager.GetObject("edit_light_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string InformedDesignEditDialogTitleText {
            get {
                return ResourceManager.GetString("InformedDesignEditDialogTitleText", resourceCulture);
            }
        }

        internal static string InformedDesignEditSelectionText {
            get {
                return ResourceManager.GetString("InformedDesignEditSelectionText", resourceCulture);
            }
        }

        internal static string InformedDesignEditMultipleSelectionsText {
            get {
                return ResourceManager.GetString("InformedDesignEditMultipleSelectionsText", resourceCulture);
            }
        }

        internal static string InformedDesignInsertDialogTitleText {
            get {
                return ResourceManager.GetString("InformedDesignInsertDialogTitleText", resourceCulture);
            }
        }

        internal static string InformedDesignUpdateDialogTitleText {
            get {
                return ResourceManager.GetString("InformedDesignUpdateDialogTitleText", resourceCulture);
            }
        }

        internal static string InformedDesignGenerateOutputDialogTitleText {
            get {
                return ResourceManager.GetString("InformedDesignGenerateOutputDialogTitleText", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap product_dark_16 {
            get {
                object obj = ResourceManager.GetObject("product_dark_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap product_dark_32 {
            get {
                object obj = ResourceManager.GetObject("product_dark_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap product_light_16 {
            get {
                object obj = ResourceManager.GetObject("product_light_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap product_light_32 {
            get {
                object obj = ResourceManager.GetObject("product_light_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap family_rules_dark_16 {
            get {
                object obj = ResourceManager.GetObject("family_rules_dark_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap family_rules_dark_32 {
            get {
                object obj = ResourceManager.GetObject("family_rules_dark_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap family_rules_light_16 {
            get {
                object obj = ResourceManager.GetObject("family_rules_light_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap family_rules_light_32 {
            get {
                object obj = ResourceManager.GetObject("family_rules_light_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap productBrowser_dark_16 {
            get {
                object obj = ResourceManager.GetObject("productBrowser_dark_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap productBrowser_dark_32 {
            get {
                object obj = ResourceManager.GetObject("productBrowser_dark_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap productBrowser_light_16 {
            get {
                object obj = ResourceManager.GetObject("productBrowser_light_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap productBrowser_light_32 {
            get {
                object obj = ResourceManager.GetObject("productBrowser_light_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap detailsOfSelected_dark_16 {
            get {
                object obj = ResourceManager.GetObject("detailsOfSelected_dark_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap detailsOfSelected_dark_32 {
            get {
                object obj = ResourceManager.GetObject("detailsOfSelected_dark_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap detailsOfSelected_light_16 {
            get {
                object obj = ResourceManager.GetObject("detailsOfSelected_light_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap detailsOfSelected_light_32 {
            get {
                object obj = ResourceManager.GetObject("detailsOfSelected_light_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string RibbonButtonInformedDesignEditText {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignEditText", resourceCulture);
            }
        }

        internal static string RibbonButtonInformedDesignEditTooltip {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignEditTooltip", resourceCulture);
            }
        }

        internal static string RibbonButtonInformedDesignEditOldTooltip {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignEditOldTooltip", resourceCulture);
            }
        }

        internal static string RibbonButtonInformedDesignEditDisableTooltip {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignEditDisableTooltip", resourceCulture);
            }
        }

        internal static string RibbonButtonInformedDesignEditDisableOldTooltip {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignEditDisableOldTooltip", resourceCulture);
            }
        }

        internal static string RibbonButtonInformedDesignInsertText {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignInsertText", resourceCulture);
            }
        }

        internal static string RibbonButtonInformedDesignInsertTooltip {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignInsertTooltip", resourceCulture);
            }
        }

        internal static string RibbonButtonInformedDesignUpdateText {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignUpdateText", resourceCulture);
            }
        }

        internal static string RibbonButtonInformedDesignUpdateTooltip {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignUpdateTooltip", resourceCulture);
            }
        }

        internal static string RibbonButtonInformedDesignProductBrowserText {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignProductBrowserText", resourceCulture);
            }
        }

        internal static string RibbonButtonInformedDesignProductBrowserTooltip {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignProductBrowserTooltip", resourceCulture);
            }
        }

        internal static string RibbonButtonInformedDesignSelectedItemDetailText {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignSelectedItemDetailText", resourceCulture);
            }
        }

        internal static string RibbonButtonInformedDesignSelectedItemDetailTooltip {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignSelectedItemDetailTooltip", resourceCulture);
            }
        }

        internal static string RibbonToggleButtonInformedDesignProductBrowserText {
            get {
                return ResourceManager.GetString("RibbonToggleButtonInformedDesignProductBrowserText", resourceCulture);
            }
        }

        internal static string RibbonToggleButtonInformedDesignSelectedItemDetailText {
            get {
                return ResourceManager.GetString("RibbonToggleButtonInformedDesignSelectedItemDetailText", resourceCulture);
            }
        }

        internal static string RibbonButtonDevToolsImportBCDText {
            get {
                return ResourceManager.GetString("RibbonButtonDevToolsImportBCDText", resourceCulture);
            }
        }

        internal static string RibbonButtonDevToolsImportBCDTooltip {
            get {
                return ResourceManager.GetString("RibbonButtonDevToolsImportBCDTooltip", resourceCulture);
            }
        }

        internal static string RibbonPanelDesignEdit {
            get {
                return ResourceManager.GetString("RibbonPanelDesignEdit", resourceCulture);
            }
        }

        internal static string RibbonPanelDesignInsert {
            get {
                return ResourceManager.GetString("RibbonPanelDesignInsert", resourceCulture);
            }
        }

        internal static string RibbonPanelDevTools {
            get {
                return ResourceManager.GetString("RibbonPanelDevTools", resourceCulture);
            }
        }

        internal static string RibbonPanelDesignVerification {
            get {
                return ResourceManager.GetString("RibbonPanelDesignVerification", resourceCulture);
            }
        }

        internal static string RibbonPanelDesignGenerateOutput {
            get {
                return ResourceManager.GetString("RibbonPanelDesignRFO", resourceCulture);
            }
        }

        internal static string RibbonButtonGenerateOutputText {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignGenerateOutputText", resourceCulture);
            }
        }

        internal static string RibbonButtonGenerateOutputTooltip {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignGenerateOutputTooltip", resourceCulture);
            }
        }

        internal static string RibbonTab {
            get {
                return ResourceManager.GetString("RibbonTab", resourceCulture);
            }
        }

        internal static string ShowEditDialogErrorMessage {
            get {
                return ResourceManager.GetString("ShowEditDialogErrorMessage", resourceCulture);
            }
        }

        internal static string ShowEditDialogErrorTitle {
            get {
                return ResourceManager.GetString("ShowEditDialogErrorTitle", resourceCulture);
            }
        }

        internal static string ShowEditDialogReplaceErrorMessage {
            get {
                return ResourceManager.GetString("ShowEditDialogReplaceErrorMessage", resourceCulture);
            }
        }

        internal static string ReplaceLaunchMethodProductBrowser {
            get {
                return ResourceManager.GetString("ReplaceLaunchMethodProductBrowser", resourceCulture);
            }
        }

        internal static string ReplaceLaunchMethodRibbon {
            get {
                return ResourceManager.GetString("ReplaceLaunchMethodRibbon", resourceCulture);
            }
        }

        internal static string ShowEditDialogReplaceErrorTitle {
            get {
                return ResourceManager.GetString("ShowEditDialogReplaceErrorTitle", resourceCulture);
            }
        }

        internal static string ElementsInvalidForReplace {
            get {
                return ResourceManager.GetString("ElementsInvalidForReplace", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap update_dark_16 {
            get {
                object obj = ResourceManager.GetObject("update_dark_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap update_dark_32 {
            get {
                object obj = ResourceManager.GetObject("update_dark_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap update_light_16 {
            get {
                object obj = ResourceManager.GetObject("update_light_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap update_light_32 {
            get {
                object obj = ResourceManager.GetObject("update_light_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string InformedDesignVerifyFamilyDialogTitleText {
            get {
                return ResourceManager.GetString("InformedDesignVerifyFamilyDialogTitleText", resourceCulture);
            }
        }

        internal static string RibbonButtonInformedDesignVerifyFamilyText {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignVerifyFamilyText", resourceCulture);
            }
        }

        internal static string RibbonButtonInformedDesignVerifyFamilyTooltip {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignVerifyFamilyTooltip", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap verify_family_dark_16 {
            get {
                object obj = ResourceManager.GetObject("verify_family_dark_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap verify_family_dark_32 {
            get {
                object obj = ResourceManager.GetObject("verify_family_dark_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap verify_family_light_16 {
            get {
                object obj = ResourceManager.GetObject("verify_family_light_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap verify_family_light_32 {
            get {
                object obj = ResourceManager.GetObject("verify_family_light_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string RibbonButtonInformedDesignAssociateIndProductText {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignAssociateIndProductText", resourceCulture);
            }
        }

        internal static string RibbonButtonInformedDesignAssociateIndProductTooltip {
            get {
                return ResourceManager.GetString("RibbonButtonInformedDesignAssociateIndProductTooltip", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap associate_ind_product_dark_16 {
            get {
                object obj = ResourceManager.GetObject("associate_ind_product_dark_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap associate_ind_product_dark_32 {
            get {
                object obj = ResourceManager.GetObject("associate_ind_product_dark_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap associate_ind_product_light_16 {
            get {
                object obj = ResourceManager.GetObject("associate_ind_product_light_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap associate_ind_product_light_32 {
            get {
                object obj = ResourceManager.GetObject("associate_ind_product_light_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap import_bcd_dark_16 {
            get {
                object obj = ResourceManager.GetObject("import_bcd_dark_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap import_bcd_dark_32 {
            get {
                object obj = ResourceManager.GetObject("import_bcd_dark_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap import_bcd_light_16 {
            get {
                object obj = ResourceManager.GetObject("import_bcd_light_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap import_bcd_light_32 {
            get {
                object obj = ResourceManager.GetObject("import_bcd_light_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap generate_outputs_light_16 {
            get {
                object obj = ResourceManager.GetObject("generate_outputs_light_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap generate_outputs_light_32 {
            get {
                object obj = ResourceManager.GetObject("generate_outputs_light_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap generate_outputs_dark_32 {
            get {
                object obj = ResourceManager.GetObject("generate_outputs_dark_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap generate_outputs_dark_16 {
            get {
                object obj = ResourceManager.GetObject("generate_outputs_dark_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string ShowGenerateOutputDialogErrorMessage {
            get {
                return ResourceManager.GetString("ShowGenerateOutputDialogErrorMessage", resourceCulture);
            }
        }

        internal static string ShowGenerateOutputDialogErrorTitle {
            get {
                return ResourceManager.GetString("ShowGenerateOutputDialogErrorTitle", resourceCulture);
            }
        }

        internal static string RibbonPanelFamilyRules {
            get {
                return ResourceManager.GetString("RibbonPanelFamilyRules", resourceCulture);
            }
        }

        internal static string RibbonButtonFamilyRulesText {
            get {
                return ResourceManager.GetString("RibbonButtonFamilyRulesText", resourceCulture);
            }
        }

        internal static string RibbonButtonFamilyRulesTooltip {
            get {
                return ResourceManager.GetString("RibbonButtonFamilyRulesTooltip", resourceCulture);
            }
        }

        internal static string FamilyRulesDialogTitleText {
            get {
                return ResourceManager.GetString("FamilyRulesDialogTitleText", resourceCulture);
            }
        }

        internal static string FamilyRulesUnsavedDocumentTitle {
            get {
                return ResourceManager.GetString("FamilyRulesUnsavedDocumentTitle", resourceCulture);
            }
        }

        internal static string FamilyRulesUnsavedDocumentMainInstruction {
            get {
                return ResourceManager.GetString("FamilyRulesUnsavedDocumentMainInstruction", resourceCulture);
            }
        }

        internal static string FamilyRulesUnsavedDocumentMessage {
            get {
                return ResourceManager.GetString("FamilyRulesUnsavedDocumentMessage", resourceCulture);
            }
        }

        internal static string FamilyRulesIneligibleTitle {
            get {
                return ResourceManager.GetString("FamilyRulesIneligibleTitle", resourceCulture);
            }
        }

        internal static string FamilyRulesIneligibleMainInstruction {
            get {
                return ResourceManager.GetString("FamilyRulesIneligibleMainInstruction", resourceCulture);
            }
        }

        internal static string FamilyRulesIneligibleMessage {
            get {
                return ResourceManager.GetString("FamilyRulesIneligibleMessage", resourceCulture);
            }
        }

        internal static string FamilyRulesActiveTypeRequiredTitle {
            get {
                return ResourceManager.GetString("FamilyRulesActiveTypeRequiredTitle", resourceCulture);
            }
        }

        internal static string FamilyRulesActiveTypeRequiredMessage {
            get {
                return ResourceManager.GetString("FamilyRulesActiveTypeRequiredMessage", resourceCulture);
            }
        }

        internal static string RibbonButtonEditTypeText {
            get {
                return ResourceManager.GetString("RibbonButtonEditTypeText", resourceCulture);
            }
        }

        internal static string RibbonButtonEditTypeTooltip {
            get {
                return ResourceManager.GetString("RibbonButtonEditTypeTooltip", resourceCulture);
            }
        }

        internal static string EditTypePanelTitleText {
            get {
                return ResourceManager.GetString("EditTypePanelTitleText", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap create_type_dark_16 {
            get {
                object obj = ResourceManager.GetObject("create_type_dark_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap create_type_dark_32 {
            get {
                object obj = ResourceManager.GetObject("create_type_dark_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap create_type_light_16 {
            get {
                object obj = ResourceManager.GetObject("create_type_light_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap create_type_light_32 {
            get {
                object obj = ResourceManager.GetObject("create_type_light_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string RibbonButtonParameterStandardsText {
            get {
                return ResourceManager.GetString("RibbonButtonParameterStandardsText", resourceCulture);
            }
        }

        internal static string RibbonButtonParameterStandardsTooltip {
            get {
                return ResourceManager.GetString("RibbonButtonParameterStandardsTooltip", resourceCulture);
            }
        }

        internal static string ParameterStandardsDialogTitleText {
            get {
                return ResourceManager.GetString("ParameterStandardsDialogTitleText", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap parameter_standards_dark_16 {
            get {
                object obj = ResourceManager.GetObject("parameter_standards_dark_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap parameter_standards_dark_32 {
            get {
                object obj = ResourceManager.GetObject("parameter_standards_dark_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap parameter_standards_light_16 {
            get {
                object obj = ResourceManager.GetObject("parameter_standards_light_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap parameter_standards_light_32 {
            get {
                object obj = ResourceManager.GetObject("parameter_standards_light_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
