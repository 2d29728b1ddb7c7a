/*
 * String constants naming registration targets, one per window or panel; each value repeats its
 * constant name.
 */
namespace MIDRevitAddinCore.Common.WebMessage
{
    internal static class WebMessageRegister
    {
        /// <summary>
        /// Values must stay unique, or two targets could not be told apart by their names.
        /// </summary>
        public const string PRODUCT_BROWSER = "PRODUCT_BROWSER";
        public const string SELECTED_ITEM_DETAIL = "SELECTED_ITEM_DETAIL";
        public const string INSERT_WINDOW = "INSERT_WINDOW";
        public const string REPLACE_WINDOW = "REPLACE_WINDOW";
        public const string GENERATE_OUTPUTS_WINDOW = "GENERATE_OUTPUTS_WINDOW";
        public const string FAMILY_RULES_WINDOW = "FAMILY_RULES_WINDOW";
        public const string EDIT_TYPE = "EDIT_TYPE";
        public const string PARAMETER_STANDARDS_WINDOW = "PARAMETER_STANDARDS_WINDOW";
    }
}
