/*
 * Exposes one MCP tool that applies a list of input parameters to the selected instances. The call
 * is sent through ToolHelper to Revit's API thread and is given a much longer wait than the query
 * and selection tools get.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json.Serialization;
using ModelContextProtocol.Server;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using ElvoDor.Util;
using ElvoDor.ToolsApiWrapper;
using ElvoDor.Entities;

namespace ElvoDor.Tools
{
    [McpServerToolType]
    public sealed class InsertAndUpdateTools
    {
        #region Constant

        /// <summary>
        /// 300000 ms is 5 × 60 × 1000, so when this limit runs out the tool returns "Error:
        /// Operation timed out after 300000ms".
        /// </summary>
        private const int m_defaultTimeoutMs = 300000; // 5 minutes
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
        [McpServerTool(Name = "updateSelectedInstances_InformedDesign")]
        [Description("Update the selected instances with the specified input parameters.")]
        public static string UpdateSelectedInstances(
        [Description("List of InputParams")] 
        List<InputParam> inputs)
        {
            // The lambda captures inputs and only runs later, when Revit calls the queued handler
            // on its API thread.
            return Execute(app => InsertAndUpdateToolsImpl.UpdateSelectedInstances(app, inputs));
        }

        #endregion
    }
}
