/*
 * Exposes MCP tools that select Informed Design elements in the Revit project, by product or by
 * level, and that list the project's levels. Every tool forwards to SelectionToolsImpl through
 * ToolHelper. The work therefore runs on Revit's API thread within a 30-second wait, and errors
 * come back as a JSON string.
 */
using System;
using System.ComponentModel;
using ModelContextProtocol.Server;
using Autodesk.Revit.UI;
using ElvoDor.Util;
using ElvoDor.ToolsApiWrapper;

namespace ElvoDor.Tools
{
    [McpServerToolType]
    public sealed class SelectionTools
    {
        #region Constant

        private const int m_defaultTimeoutMs = 30000; // 30 seconds
        #endregion

        #region Public methods
        /// <summary>
        /// Initialize the data that need all resources are ready.
        /// </summary>
        public static void Init()
        {
        }
        #endregion

        #region Private Methods
        private static string Execute(Func<UIApplication, string> action, int timeoutMs = m_defaultTimeoutMs)
        {
            return ToolHelper.ExecuteHelper(action, timeoutMs);
        }
        #endregion

        #region MCP Tools
        [McpServerTool(Name = "selectIndElements_InformedDesign")]
        [Description("Select all IND or Informed Design elements in the Project.")]
        public static string SelectIndElements()
        {
            // The method group is passed directly, so SelectIndElements must take a UIApplication
            // and return a string.
            return Execute(SelectionToolsImpl.SelectIndElements);
        }

        [McpServerTool(Name = "selectProducts_InformedDesign")]
        [Description("Select all products in the Revit project.")]
        public static string SelectProducts([Description("The specified product id or product name.")] string product)
        {
            return Execute(app => SelectionToolsImpl.SelectProducts(app, product));
        }

        [McpServerTool(Name = "getLevels_InformedDesign")]
        [Description("Get all levels in the Revit project.")]
        public static string GetLevels()
        {
            return Execute(SelectionToolsImpl.GetLevels);
        }

        [McpServerTool(Name = "selectIndInstancesInTheLevel_InformedDesign")]
        [Description("Select IND or Informed Design instances in the specified level.")]
        public static string SelectIndInstancesInTheLevel(
            [Description("The level name")] string level,
            [Description("product Name. This is optional")] string productName = null)
        {
            // level and productName are passed through unchanged. If a client leaves out
            // productName, it arrives as null.
            return Execute(app => SelectionToolsImpl.SelectIndInstancesInTheLevel(app, level, productName));
        }
        #endregion
    }
}
