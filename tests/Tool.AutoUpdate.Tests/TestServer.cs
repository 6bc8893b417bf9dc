/*
 * Serves in-memory byte arrays over HTTP on the loopback address so tests can fake update servers.
 * The constructor picks a free port, starts listening and launches a background loop that answers
 * each request from Files, keyed by path plus query, and returns 404 for anything else. Dispose
 * stops it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Tool.AutoUpdate.Tests
{
    /// <summary>
    ///     127.0.0.1 空闲端口上的 HTTP 服务：按路径与查询返回 Files 中的内容，其余 404
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        internal readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        internal TestServer()
        {
            // Binding to port 0 lets the OS choose a free port, which is read and then released
            // for HttpListener to claim.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)tcp.LocalEndpoint).Port}";
            tcp.Stop();
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        internal string Url { get; }

        private async Task Serve()
        {
            while (true)
            {
                var context = await _listener.GetContextAsync();
                if (Files.TryGetValue(context.Request.Url.PathAndQuery, out var body))
                {
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
