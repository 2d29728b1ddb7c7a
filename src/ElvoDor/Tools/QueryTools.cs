/*
 * Publishes read-only query tools to MCP clients: publishers, products, releases, variants, geo
 * tags and details of the selected instances. Each tool wraps its QueryToolsImpl call in a lambda
 * and passes it to ToolHelper.ExecuteHelper. ExecuteHelper queues the call for Revit's API thread
 * and blocks the calling thread until a string comes back or 30 seconds pass. Failures and
 * timeouts come back as the same JSON error string, not as exceptions.
 */
using System;
using System.ComponentModel;
using ModelContextProtocol.Server;
using Autodesk.Revit.UI;
using ElvoDor.Util;
using ElvoDor.ToolsApiWrapper;
using Autodesk.Revit.DB;
using ElvoDor.Entities;

namespace ElvoDor.Tools
{
    /// <summary>
    /// This attribute lets WithToolsFromAssembly, used when the in-process MCP host is built, find
    /// the static tool methods of this class.
    /// </summary>
    [McpServerToolType]
    public sealed class QueryTools
    {
        #region Constant

        /// <summary>
        /// Every tool in this class uses this limit, because none of them passes its own timeout.
        /// </summary>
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

        #region Query Tools

        /// <summary>
        /// Clients call the tool by the Name string, not by the method name. A client may leave out
        /// productName, and it then reaches the implementation as null.
        /// </summary>
        [McpServerTool(Name = "getPublisherGeoLocation_InformedDesign")]
        [Description("Get the Geo tags for the first product with Geo tags for the given publisher.")]
        public static string GetPublisherGeoLocation(
        [Description("The publisher id")] 
        string publisherId,
        [Description("Optional product name to filter geo location")] 
        string productName = null)
     {
            return Execute(app => QueryToolsImpl.GetPublisherGeoLocation(app, publisherId, productName));
        }

        [McpServerTool(Name = "getPublishers_InformedDesign")]
        [Description("Get the list of publishers.")]
        public static string GetPublishersList()
        {
            return Execute(app => QueryToolsImpl.GetPublishers(app));
        }
        
        [McpServerTool(Name = "getProducts_InformedDesign")]
        [Description("Get the list of products for the selected publisher.")]
        public static string GetProductsList([Description("The publisher id")] string publisherId)
        {
            return Execute(app => QueryToolsImpl.GetProducts(app, publisherId));
        }

        [McpServerTool(Name = "getReleases_InformedDesign")]
        [Description("Get the list of releases for the selected product.")]
        public static string GetReleasesList([Description("The product id")] string productId)
        {
            return Execute(app => QueryToolsImpl.GetReleases(app, productId));
        }

        [McpServerTool(Name = "getVariants_InformedDesign")]
        [Description("Get the list of variants for the selected product.")]
        public static string GetVariantsList([Description("The product default release id")] string releaseId)
        {
            return Execute(app => QueryToolsImpl.GetVariants(app, releaseId));
        }

        [McpServerTool(Name = "getDetailsOfSelectedInstances_InformedDesign")]
        [Description("Get the details of the selected instances.")]
        public static string GetDetailsOfSelectedInstances()
        {
            // The lambda reads whatever is selected in Revit when the queued work actually runs,
            // not what was selected when the request arrived.
            return Execute(app => QueryToolsImpl.GetDetailsOfSelectedInstances(app));
        }
        #endregion

        #endregion
    }
}
