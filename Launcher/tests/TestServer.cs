/*
 * Runs a loopback HTTP server for a single test. The constructor picks a free port, starts the
 * listener and launches Serve on the thread pool. Serve handles requests one at a time and stops
 * when GetContextAsync throws, as it can once Dispose closes the listener. Tests put bodies in
 * Files, through Add or directly, before the launcher asks for them, and read Requests afterwards
 * to see what was fetched.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Launcher.Tests
{
    /// <summary>
    /// The publisher's server for one test, on 127.0.0.1: answers GETs from the files it is given
    /// (404 otherwise) and refuses every POST with 401. It keeps each request's path and query.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Keys are matched against the request's AbsolutePath, so each starts with "/" and carries
        /// no query string, e.g. "/launcher.ini".
        /// </summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public string Url { get; }

        public TestServer()
        {
            // Port 0 lets the system choose a free port; the probe is stopped at once so that
            // HttpListener can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public string Add(string path, string text)
        {
            // A second Add for the same path replaces the earlier body.
            Files[path] = Encoding.UTF8.GetBytes(text);
            return Url + path;
        }

        /// <summary>
        /// An address on this machine that nothing answers.
        /// </summary>
        public static string Unreachable()
        {
            // The server is disposed before the URL is returned, so that port has no listener by
            // the time a caller uses it.
            using var server = new TestServer();
            return server.Url + "/nothing";
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var request = context.Request;
                Requests.Enqueue(request.Url.PathAndQuery);
                new StreamReader(request.InputStream).ReadToEnd();
                if (request.HttpMethod == "GET" && Files.TryGetValue(request.Url.AbsolutePath, out byte[] body))
                {
                    context.Response.StatusCode = 200;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    // A GET for an unknown path gets 404, as does any method other than GET or
                    // POST.
                    context.Response.StatusCode = request.HttpMethod == "POST" ? 401 : 404;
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
