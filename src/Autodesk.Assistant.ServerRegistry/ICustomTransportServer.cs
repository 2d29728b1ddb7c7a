/*
 * Declares the contract for servers that take a JSON-RPC string and answer asynchronously.
 */
using System.Threading.Tasks;

namespace Autodesk.Assistant.ServerRegistry
{
    internal interface ICustomTransportServer
    {
        Task<string> SendRequestToServerAsync(string jsonRpc);
    }
}
