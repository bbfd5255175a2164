/*
 * Acts as the report endpoint in the reporter tests. The constructor finds a free loopback port
 * and sets Url to that port's /report path. It listens on the whole port, so subpaths such as
 * /report/requests also arrive, and it starts Serve in the background. Serve reads each body,
 * checks the key and queues only accepted requests with their path, so tests inspect Accepted
 * after the awaited call returns.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Valvoto.Launcher.Reporter.Tests
{
    /// <summary>
    /// A report endpoint on 127.0.0.1 for one test: keeps every POST and answers 401 unless the
    /// x-api-key header or the Bearer token equals the key it was made with.
    /// </summary>
    public sealed class ReportServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _key;

        public ConcurrentQueue<(string Path, string Body)> Accepted { get; } = new ConcurrentQueue<(string, string)>();

        public string Url { get; }

        public ReportServer(string key)
        {
            _key = key;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/report";
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }

                var request = context.Request;
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                // Either header is enough. With _key "k", "x-api-key: k" or "Authorization: Bearer
                // k" is accepted; a missing header reads as null and does not match.
                bool accepted = request.Headers["x-api-key"] == _key || request.Headers["Authorization"] == "Bearer " + _key;
                if (accepted)
                    Accepted.Enqueue((request.Url.AbsolutePath, body));
                context.Response.StatusCode = accepted ? 200 : 401;
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
