/*
 * Keeps one process-wide registry of custom transport servers keyed by id. It announces those
 * servers to the assistant through the desktop SDK and routes incoming JSON requests to the
 * matching server. AddCustomServer stores a record, then pushes the full current set of servers to
 * the assistant, and removes the record again if that push fails. HandleRequestsToServers picks
 * the single server named in a request, forwards its payload as a JSON string, and parses the
 * reply.
 */
using Autodesk.ADPDesktopSDK;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Autodesk.Assistant.ServerRegistry
{
    internal class ServerRegistry
    {
        /// <summary>
        /// Lazy creation plus the private constructor gives one shared instance, built on first
        /// access to Instance.
        /// </summary>
        private static readonly Lazy<ServerRegistry> s_instance = new(() => new ServerRegistry());
        private ServerRegistry() { }

        public static ServerRegistry Instance => s_instance.Value;

        /// <summary>
        /// Maps each server id to its display name and transport, and is shared by registration and
        /// request routing.
        /// </summary>
        private ConcurrentDictionary<string, ServerRegistryRecord> m_customServers = new ConcurrentDictionary<string, ServerRegistryRecord>();

        /// <summary>
        /// Pairs a server's display name with its transport, while the id lives only as the
        /// dictionary key.
        /// </summary>
        private class ServerRegistryRecord : Tuple<string, ICustomTransportServer>
        {
            public ServerRegistryRecord(string name, ICustomTransportServer server) : base(name, server) { }
            public string Name => Item1;
            public ICustomTransportServer Server => Item2;
        }

        public void AddCustomServer(string id,
                                    string name,
                                    ICustomTransportServer server)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Server name cannot be empty or whitespace.", nameof(name));
            }
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("Server id cannot be empty or whitespace.", nameof(id));
            }
            if (server == null)
            {
                throw new ArgumentNullException(nameof(server));
            }
            // TryAdd is atomic, so when two callers use the same id only one succeeds and the
            // other gets the duplicate-id exception.
            bool added = m_customServers.TryAdd(id, new ServerRegistryRecord(name, server));

            if (!added)
            {
                throw new ArgumentException($"A server with the id '{id}' is already registered.", nameof(id));
            }

            try
            {
                RegisterServersWithAssistant();
            }
            catch
            {
                // Undo the insert so a failed announcement does not leave the id registered, then
                // rethrow the original error.
                m_customServers.TryRemove(id, out _);
                throw;
            }
        }

        private void RegisterServersWithAssistant()
        {
            // The request:
            // {
            //   "mcpServers": {
            //     "server_id": {
            //       "title": "Server Name"
            //     }
            //   }
            // }
            JsonValue request = new JsonValue();
            JsonValue servers = new JsonValue();
            // Every registered server is sent on each call, not just the new one, so the payload
            // describes the whole current set.
            foreach (KeyValuePair<string, ServerRegistryRecord> item in m_customServers)
            {
                JsonValue serverValue = new JsonValue();
                serverValue["title"] = item.Value.Name;
                servers[item.Key] = serverValue;
            }
            request["mcpServers"] = servers;

            int result = ADPDesktopSDKAPI.UpdateMCPServer(request, ADPDesktopSDKAPI.UpdateType.kAdd);
            if (result != 0)
            {
                throw new InvalidOperationException($"Failed to update MCP servers with the assistant (error code {result}).");
            }
        }

        public async Task<JsonValue> HandleRequestsToServers(JsonValue request)
        {
            // The request should be:
            // {
            //   "mcpServers": One item that looks like:
            //   {
            //     "server_id": Any valid JSON object
            //   }
            // }
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The pattern check rejects a missing or non-dictionary value, and Count must be
            // exactly one, so each request reaches a single server.
            if (request["mcpServers"] is not IDictionary<string, object> servers ||
                servers.Count != 1)
            {
                throw new ArgumentException("Request must contain a 'mcpServers' key with a dictionary that contains one item.", nameof(request));
            }

            string serverId = servers.Keys.First();
            if (!m_customServers.TryGetValue(serverId, out ServerRegistryRecord? serverRecord))
            {
                throw new ArgumentException("Request to a server with name that is not registered.", nameof(request));
            }

            // For a request shaped like {"mcpServers":{"s1":{...}}}, the inner object under s1 is
            // serialized to a string and sent to server s1.
            object? serverInput = servers[serverId];
            string serverInputString = JsonSerializer.Serialize(serverInput);

            // The transport's reply must be JSON text, because it is parsed back into a JsonValue
            // for the caller.
            Task<string> serverTask = serverRecord.Server.SendRequestToServerAsync(serverInputString);
            string serverResponseString = await serverTask;
            return JsonValue.FromJsonString(serverResponseString);
        }
    }
}
