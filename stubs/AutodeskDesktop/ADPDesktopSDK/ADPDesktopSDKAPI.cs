// Stand-in for the ADP desktop SDK's API (Autodesk.ADPDesktopSDK.ADPDesktopSDKAPI), the Autodesk Assistant's side:
// no assistant runs here; it keeps the MCP server configurations it is given, for the host to read.
namespace Autodesk.ADPDesktopSDK
{
    public static class ADPDesktopSDKAPI
    {
        public enum UpdateType { kAdd, Merge }

        public enum VersionType { Status }

        /// <summary>Every MCP server update given to the assistant in this session, oldest first.</summary>
        public static List<(JsonValue Request, UpdateType Type)> McpServerUpdates { get; } = new List<(JsonValue, UpdateType)>();

        /// <summary>Takes the assistant's MCP server configuration ({"mcpServers":{id:{title[,url]}}}); 0 is success.</summary>
        public static int UpdateMCPServer(JsonValue request, UpdateType type)
        {
            if (request?["mcpServers"] is not JsonValue)
                return 1;
            lock (McpServerUpdates) McpServerUpdates.Add((request, type));
            return 0;
        }

        public static bool IsADPDisabled() => false;

        /// <summary>No assistant web page runs here: gives no URL and a non-zero result.</summary>
        public static int GetAssistantURL(ref string url, string sessionId)
        {
            url = null;
            return 1;
        }

        public static void FlushEvent() { }

        public static void UnInitialize(string sessionId) { }

        public static void OnShutdown() { }

        public static string GetVersion(VersionType type, string sessionId, bool refresh) =>
            typeof(ADPDesktopSDKAPI).Assembly.GetName().Version?.ToString();
    }
}
