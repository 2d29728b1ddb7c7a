/*
 * Hosts the MCP server in-process and talks to it over two in-memory pipes instead of a network
 * port. StartServer builds a host whose server reads requests from one pipe and writes responses
 * to the other. It keeps a client-side writer and reader on the opposite ends and runs the host on
 * the thread pool. SendRequestToServerAsync then writes one JSON-RPC line and returns the next
 * non-blank line, one request at a time. StartServer must be called first, and after StopServer
 * every request fails.
 */
using System;
using System.IO;
using System.IO.Pipelines;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Assistant.ServerRegistry;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace ElvoDor.Util
{
    public class IndCustomTransportServer : ICustomTransportServer
    {
        private readonly Pipe m_clientToServerPipe;
        private readonly Pipe m_serverToClientPipe;
        private StreamWriter m_clientWriter;
        private StreamReader m_clientReader;
        /// <summary>
        /// With a single permit, each write-then-read exchange runs alone, so concurrent callers
        /// cannot interleave their lines or take each other's responses.
        /// </summary>
        private readonly SemaphoreSlim m_requestLock = new SemaphoreSlim(1, 1);

        private IHost m_server;
        private Task m_serverTask;
        private volatile bool m_isInitialized;

        public IndCustomTransportServer()
        {
            m_clientToServerPipe = new Pipe();
            m_serverToClientPipe = new Pipe();
        }

        public void StartServer()
        {
            try
            {
                var builder = Host.CreateApplicationBuilder();

                builder.Services
                    .AddMcpServer()
                    .WithStreamServerTransport(
                        m_clientToServerPipe.Reader.AsStream(),
                        m_serverToClientPipe.Writer.AsStream())
                    .WithToolsFromAssembly()
                    .WithPromptsFromAssembly();

                m_server = builder.Build();

                // Because of leaveOpen, disposing this writer in StopServer does not close the
                // underlying pipe stream.
                m_clientWriter = new StreamWriter(m_clientToServerPipe.Writer.AsStream(), leaveOpen: true)
                {
                };

                m_clientReader = new StreamReader(m_serverToClientPipe.Reader.AsStream(), leaveOpen: true)
                {
                };

                m_serverTask = Task.Run(async () =>
                {
                    try
                    {
                        await m_server.RunAsync();
                    }
                    catch (Exception ex)
                    {
                        // Completing the response pipe with the exception makes a client read fail
                        // instead of blocking forever.
                        m_serverToClientPipe.Writer.Complete(ex);
                    }
                });

                // The flag is set last, so a request sees it only after the host, writer and
                // reader all exist.
                m_isInitialized = true;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<string> SendRequestToServerAsync(string jsonRpc)
        {
            if (!m_isInitialized || m_clientWriter == null || m_clientReader == null)
            {
                throw new InvalidOperationException("Server not initialized. Call StartServer first.");
            }

            await m_requestLock.WaitAsync();
            try
            {
                await m_clientWriter.WriteLineAsync(jsonRpc);
                await m_clientWriter.FlushAsync();
                
                string response = null;
                // Blank lines are skipped. A null means the response pipe was completed, and the
                // loop then falls through to the exception below.
                while ((response = await m_clientReader.ReadLineAsync()) != null)
                {
                    if (!string.IsNullOrWhiteSpace(response))
                    {
                        return response;
                    }
                }
                
                throw new Exception("No response received from server");
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                m_requestLock.Release();
            }
        }

        public void StopServer()
        {
            m_isInitialized = false;

            m_clientWriter?.Dispose();
            m_clientReader?.Dispose();
            m_server?.Dispose();
            m_requestLock?.Dispose();
        }
    }
}
