/*
 * String constants naming the commands carried in web messages; each value is the same text as its
 * constant name, so a command can be sent and matched as plain text. Since they are const, the
 * values are compiled into every referencing assembly, so changing one means rebuilding those
 * callers.
 */
using System.Runtime.InteropServices.ComTypes;

namespace MIDRevitAddinCore.Common.WebMessage
{
    internal static class WebMessageCommand
    {
        /// <summary>
        /// Any code that compares incoming text against these constants must use exactly this
        /// spelling and case.
        /// </summary>
        public const string GET_ALL_INSTANCE_DATA = "GET_ALL_INSTANCE_DATA";
        public const string GET_CURRENT_THEME = "GET_CURRENT_THEME";
        public const string GET_BIM_PROPERTIES = "GET_BIM_PROPERTIES";
        public const string GET_ALLOWED_CATEGORIES = "GET_ALLOWED_CATEGORIES";
        public const string CLIENT_CONNECTED = "CLIENT_CONNECTED";
        public const string SELECT_INSTANCE = "SELECT_INSTANCE";
        public const string DELETE_INSTANCE = "DELETE_INSTANCE";
        public const string CREATE_INSTANCE = "CREATE_INSTANCE";
        public const string FIND_IN_PROJECT_BROWSER = "FIND_IN_PROJECT_BROWSER";
        public const string SET_STATUS_BAR_TEXT = "SET_STATUS_BAR_TEXT";
        public const string REVEAL_IN_TREE = "REVEAL_IN_TREE";
        public const string UPDATE_ITEM_DETAIL_PANE = "UPDATE_ITEM_DETAIL_PANE";
        /// <summary>
        /// These three OPEN_..._WITH_PAYLOAD commands differ only in the window named, so the
        /// values must stay distinct for a string comparison to pick one.
        /// </summary>
        public const string OPEN_INSERT_WINDOW_WITH_PAYLOAD = "OPEN_INSERT_WINDOW_WITH_PAYLOAD";
        public const string OPEN_GENERATE_OUTPUTS_WINDOW_WITH_PAYLOAD = "OPEN_GENERATE_OUTPUTS_WINDOW_WITH_PAYLOAD";
        public const string OPEN_REPLACE_WINDOW_WITH_PAYLOAD = "OPEN_REPLACE_WINDOW_WITH_PAYLOAD";
        public const string LOAD_WITH_PAYLOAD = "LOAD_WITH_PAYLOAD";
        public const string THEME_CHANGED = "THEME_CHANGED";
        public const string DOCUMENT_VIEW_ACTIVATED = "DOCUMENT_VIEW_ACTIVATED";
        /// <summary>
        /// Added, deleted and modified are separate commands, so code matching on the text must
        /// handle each one.
        /// </summary>
        public const string ELEMENTS_ADDED = "ELEMENTS_ADDED";
        public const string ELEMENTS_DELETED = "ELEMENTS_DELETED";
        public const string ELEMENTS_MODIFIED = "ELEMENTS_MODIFIED";
        public const string SELECTION_CHANGED = "SELECTION_CHANGED";
        public const string DETAILS_PANEL_CLOSE = "DETAILS_PANEL_CLOSE";
    }
}
