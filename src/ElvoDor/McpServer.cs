#region Namespaces
using System;
using System.Reflection;
using System.Diagnostics;
using Autodesk.ADPDesktopSDK;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElvoDor.Util;
using Autodesk.Assistant.ServerRegistry;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ModelContextProtocol.AspNetCore;
#endregion

namespace ElvoDor
{
    /// <summary>
    /// Connects the Informed Design tools to Revit's MCP server registry. When m_UseCustomTransport
    /// is false, it instead serves them over HTTP and registers that endpoint with the ADP
    /// assistant.
    /// </summary>
    public class McpServer
    {   
        private string m_AdpSessionId;
        private bool m_IsADPInitialized;
        private bool m_ShouldReleaseSessionOnShutdown;
        private bool m_IsMcpServerRegistered;
        private bool m_UseADPDirectly;
        private IndCustomTransportServer m_CustomTransportServer;
        private readonly bool m_UseCustomTransport = true; 

        #region Public Properties
        public static McpServer Instance { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Handlers and selection tools are set up even when registration then fails.
        /// </summary>
        public void ConnectIndRevitMcpServer()
        {
            // register external event handlers for Revit API operations
            ExternalEventsManager.Instance.RegisterHandlers(false);
            Tools.SelectionTools.Init();
            
            if (m_UseCustomTransport)
            {
                // Try to register with native Revit MCP Server Registry first
                if (!TryRegisterWithNativeServerRegistry())
                {
                    // Registration failed, so Instance is left unset and no HTTP server is
                    // started.
                    return;
                }
            }

            Instance = this;
            if (!m_UseCustomTransport)
            {
                // Create an HTTP-based MCP server transport running on port 5000
                var builder = WebApplication.CreateBuilder();
                
                // Add CORS services to allow CEF WebView to connect
                builder.Services.AddCors(options =>
                {
                    options.AddPolicy("AllowAssistantUI", policy =>
                    {
                        // ASP.NET Core refuses AllowCredentials together with any-origin, so each
                        // allowed origin is listed explicitly.
                        policy.WithOrigins(
                                "https://localhost.assistant.example:3000",
                                "https://ui-dev.example",
                                "https://ui-stg.example",
                                "https://ui-prd.example",
                                "http://localhost:3000",
                                "https://localhost:3000")
                               .AllowAnyMethod()
                               .AllowAnyHeader()
                               .AllowCredentials();
                    });
                });
                
                builder.Services.AddMcpServer()
                    .WithHttpTransport()
                    .WithPromptsFromAssembly()
                    .WithToolsFromAssembly();

                var app = builder.Build();
                
                // Applies the named policy to every request, including /mcp. RunAsync below is not
                // awaited: the server keeps listening in the background, and a bind failure shows
                // only on the returned task.
                app.UseCors("AllowAssistantUI");
                
                // Map MCP endpoints to /mcp
                app.MapMcp("/mcp");

                // Start listening on port 5000
                app.RunAsync("http://localhost:5000");

                // Always true inside this block, so the HTTP path always initializes ADP.
                if (!m_UseCustomTransport)
                {
                    m_UseADPDirectly = true;
                }
                
                if (m_UseADPDirectly)
                {
                    // Initialize ADP SDK with Revit's session
                    InitializeADPSDK();
                }
            }
        }

        /// <summary>
        /// Try to register with native Revit MCP Server Registry (@mcp-server-registry@)
        /// ADP will only communicate with the native Revit MCP Server Registry
        /// </summary>
        private bool TryRegisterWithNativeServerRegistry()
        {
            try
            {
                // Use the SDK's ServerRegistry.Instance to access native Revit MCP registry
                m_CustomTransportServer = new IndCustomTransportServer();
                // If StartServer or AddCustomServer throws, the catch stops the started server so
                // no listener is left unregistered. The ?. covers a failed constructor.
                m_CustomTransportServer.StartServer();
            
                // Register our server with the native registry
                ServerRegistry.Instance.AddCustomServer(
                    "informed-design",                           
                    "Informed Design Revit MCP Server",                 
                    m_CustomTransportServer);
                
                return true;
            }
            catch (Exception)
            {
                m_CustomTransportServer?.StopServer();
                return false;
            }
        }

        /// <summary>
        /// Initialize ADP SDK with session discovered through Revit/McpServer
        /// </summary>
        private void InitializeADPSDK()
        {
            // Runs at most once while initialized. A failed or disabled attempt leaves the flag
            // false, so a later call tries again.
            if (m_IsADPInitialized)
                return;

            try
            {
                if (ADPDesktopSDKAPI.IsADPDisabled())
                {
                    m_IsADPInitialized = false;
                    return;
                }

                if (TryGetRevitAdpSessionId(out string revitSessionId))
                {
                    // Try to use Revit's session (preferred approach)
                    m_AdpSessionId = revitSessionId;
                    m_IsADPInitialized = true;
                    // Revit owns this session, so the add-in must not release it on shutdown.
                    m_ShouldReleaseSessionOnShutdown = false;

                    // Optional: Get assistant URL for informational purposes
                    string assistantUrl = null;
                    int urlResult = ADPDesktopSDKAPI.GetAssistantURL(ref assistantUrl, null);
                    if (urlResult == 0 && !string.IsNullOrEmpty(assistantUrl))
                    {
                        // Assistant discovered successfully
                    }

                    // Register our MCP Server configuration with the Assistant
                    RegisterMcpServerConfiguration();
                }
                else
                {
                    m_IsADPInitialized = false;
                    m_AdpSessionId = null;
                    m_ShouldReleaseSessionOnShutdown = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                // Every failure path resets the session state, so GetADPSessionId returns null
                // afterwards.
                Trace.WriteLine($"Exception while initializing ADP SDK: {ex.Message}\nStack Trace: {ex.StackTrace}");
                TaskDialog.Show("ADP Initialization Error", $"Exception while initializing ADP SDK:\n{ex.Message}");
                
                m_IsADPInitialized = false;
                m_AdpSessionId = null;
                m_ShouldReleaseSessionOnShutdown = false;
            }
        }

        /// <summary>
        /// Cleanup ADP SDK when add-in is destroyed
        /// </summary>
        private void UninitializeADPSDK()
        {
            try
            {
                if (!m_IsADPInitialized)
                    return;

                // Only uninitialize if we created our own session (not Revit's)
                if (m_ShouldReleaseSessionOnShutdown && !string.IsNullOrEmpty(m_AdpSessionId))
                {
                    // Releases the session only when the add-in owns it. A host session is left
                    // open.
                    try
                    {
                        // Flush events and cleanup
                        ADPDesktopSDKAPI.FlushEvent();
                        ADPDesktopSDKAPI.UnInitialize(m_AdpSessionId);
                        ADPDesktopSDKAPI.OnShutdown();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
            finally
            {
                // Always clear state
                m_AdpSessionId = null;
                // The finally block runs even after the early return, so every flag is reset,
                // registration included. The next initialization then registers again.
                m_IsADPInitialized = false;
                m_ShouldReleaseSessionOnShutdown = false;
                m_IsMcpServerRegistered = false;
            }
        }

        /// <summary>
        /// Register our MCP Server configuration with the ADP Assistant
        /// </summary>
        private void RegisterMcpServerConfiguration()
        {
            if (!m_IsADPInitialized || string.IsNullOrEmpty(m_AdpSessionId))
                return;

            if (m_IsMcpServerRegistered)
                return; // Already registered

            try
            {
                // Create the MCP configuration JSON
                var mcpConfig = new JsonValue();
                var mcpServers = new JsonValue();
                var indApsRevitMcpServer = new JsonValue();
                
                // Configure our MCP server settings
                indApsRevitMcpServer["url"] = "http://localhost:5000/mcp";
                indApsRevitMcpServer["title"] = "Informed Design Revit MCP Server";
                
                // Register with the MCP servers configuration
                mcpServers["informed-design"] = indApsRevitMcpServer;
                mcpConfig["mcpServers"] = mcpServers;
                
                // Update the MCP Server configuration in the Desktop Assistant
                int result = ADPDesktopSDKAPI.UpdateMCPServer(mcpConfig, 
                    ADPDesktopSDKAPI.UpdateType.Merge);
                // Only a zero result marks the server registered, so a failed update is retried on
                // a later call.
                if (result == 0)
                {
                    m_IsMcpServerRegistered = true;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Try to get Revit ADP session using Autodesk.Revit.ADPInformation.SessionId
        /// Uses Revit API only - fails if not available
        /// </summary>
        private bool TryGetRevitAdpSessionId(out string sessionId)
        {
            sessionId = null;
            
            try
            {
                // Search through all loaded assemblies for Autodesk.Revit.ADPInformation
                var possibleTypeNames = new[]
                {
                    "Autodesk.Revit.ADPInformation",
                    "Autodesk.Revit.DB.ADPInformation",
                    "Autodesk.Revit.DB.Internal.ADPInformation", 
                    "Autodesk.Revit.ApplicationServices.ADPInformation"
                };

                Type adpInfoType = null;
                
                // Search through all loaded assemblies
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                // The first candidate name found in any loaded assembly wins. The lookup is
                // case-sensitive, and GetType returns null rather than throwing on a miss.
                foreach (var assembly in assemblies)
                {
                    foreach (var typeName in possibleTypeNames)
                    {
                        adpInfoType = assembly.GetType(typeName, false, false);
                        if (adpInfoType != null)
                            break;
                    }
                    
                    if (adpInfoType != null)
                        break;
                }

                if (adpInfoType == null)
                {
                    return false;
                }

                // Get the SessionId static property/method
                var sessionIdMethod = adpInfoType.GetMethod("SessionId", 
                    BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                // GetMethod does not find a property, whose getter is named get_SessionId. That
                // case falls through to the property lookup below.
                if (sessionIdMethod != null)
                {
                    // Invoke passes no arguments, so a method with parameters throws and the catch
                    // turns that into false. A blank id also counts as failure.
                    sessionId = sessionIdMethod.Invoke(null, null) as string;
                    return !string.IsNullOrWhiteSpace(sessionId);
                }

                // Try as property instead of method
                var sessionIdProperty = adpInfoType.GetProperty("SessionId", 
                    BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                if (sessionIdProperty != null)
                {
                    sessionId = sessionIdProperty.GetValue(null) as string;
                    return !string.IsNullOrWhiteSpace(sessionId);
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return false;
        }
        #endregion

        #region ADP Public Methods
        /// <summary>
        /// Get the current ADP Session ID
        /// </summary>
        public string GetADPSessionId()
        {
            // Null unless initialized, even if an id is still stored.
            return m_IsADPInitialized ? m_AdpSessionId : null;
        }

        /// <summary>
        /// Check if ADP SDK is initialized
        /// </summary>
        public bool IsADPInitialized()
        {
            return m_IsADPInitialized;
        }

        /// <summary>
        /// Get ADP status information for debugging
        /// </summary>
        public string GetADPStatus()
        {
            try
            {
                var status = $"ADP Initialized: {m_IsADPInitialized}\n";
                status += $"Session ID: {(string.IsNullOrEmpty(m_AdpSessionId) ? "None" : m_AdpSessionId)}\n";
                // "Add-in" means the add-in releases the session on shutdown. "Host" means the
                // session came from Revit and stays with it.
                status += $"Session Owner: {(m_IsADPInitialized ? (m_ShouldReleaseSessionOnShutdown ? "Add-in" : "Host") : "None")}\n";

                // SDK calls have their own catch, so the state lines are still returned when the
                // SDK fails.
                try
                {
                    bool isDisabled = ADPDesktopSDKAPI.IsADPDisabled();
                    status += $"ADP Disabled: {isDisabled}\n";
                    
                    string version = ADPDesktopSDKAPI.GetVersion(ADPDesktopSDKAPI.VersionType.Status, null, false);
                    status += $"ADP Version: {version}\n";
                }
                catch (Exception ex)
                {
                    status += $"ADP SDK calls failed: {ex.Message}\n";
                }

                return status;
            }
            catch (Exception ex)
            {
                return $"Error getting ADP status: {ex.Message}";
            }
        }
        #endregion
    }
}
