// Stand-in for the publisher's servers: serves the launcher's files (external INI, CDN and game
// configuration, notice list, version and patch files) from a data folder, and takes the
// reporter's POSTs. A POST is kept only when its x-api-key header or Bearer token equals the
// server's own key; any other answers 401. Settings come from the file named by the first
// argument, else settings.json in the current folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Valvoto.Stubs.Server
{
    public sealed class Settings
    {
        public List<string> Prefixes { get; set; } = new List<string> { "http://127.0.0.1:8080/" };
        public string ApiKey { get; set; } = string.Empty;
        public string Data { get; set; } = "data";
        public string Reports { get; set; } = "reports";
    }

    public static class Program
    {
        private static int _reportCount;

        public static void Main(string[] args)
        {
            string settingsFile = Path.GetFullPath(args.Length > 0 ? args[0] : "settings.json");
            string baseDir = Path.GetDirectoryName(settingsFile);
            var settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(settingsFile),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            string dataDir = Path.GetFullPath(Path.Combine(baseDir, settings.Data));
            string reportDir = Path.GetFullPath(Path.Combine(baseDir, settings.Reports));
            Directory.CreateDirectory(reportDir);

            var listener = new HttpListener();
            foreach (var prefix in settings.Prefixes)
                listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("listening on " + string.Join(", ", settings.Prefixes) + ", serving " + dataDir);

            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context, settings.ApiKey, dataDir, reportDir));
            }
        }

        private static void Handle(HttpListenerContext context, string apiKey, string dataDir, string reportDir)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                if (request.HttpMethod == "POST")
                    TakeReport(request, response, apiKey, reportDir);
                else
                    ServeFile(request, response, dataDir);
                Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} -> {response.StatusCode}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} failed: {ex.Message}");
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private static void TakeReport(HttpListenerRequest request, HttpListenerResponse response, string apiKey, string reportDir)
        {
            string key = request.Headers["x-api-key"];
            string authorization = request.Headers["Authorization"];
            bool accepted = !string.IsNullOrEmpty(apiKey) && (key == apiKey || authorization == "Bearer " + apiKey);
            if (!accepted)
            {
                Write(response, 401, "{\"result\":\"unauthorized\"}");
                return;
            }

            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            int number = Interlocked.Increment(ref _reportCount);
            string name = $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{number}{request.Url.AbsolutePath.Replace('/', '_')}.json";
            File.WriteAllText(Path.Combine(reportDir, name), body);
            Console.WriteLine("kept report " + name);
            Write(response, 200, "{\"result\":\"ok\"}");
        }

        private static void ServeFile(HttpListenerRequest request, HttpListenerResponse response, string dataDir)
        {
            string path = Path.GetFullPath(Path.Combine(dataDir, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/')));
            byte[] content;
            if (File.Exists(path))
            {
                content = File.ReadAllBytes(path);
            }
            else if (path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) && Directory.Exists(path[..^4]))
            {
                // A patch is kept as a plain folder and sent as a zip of its files.
                using var stream = new MemoryStream();
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (var file in Directory.GetFiles(path[..^4], "*", SearchOption.AllDirectories))
                        archive.CreateEntryFromFile(file, Path.GetRelativePath(path[..^4], file));
                }
                content = stream.ToArray();
            }
            else
            {
                Write(response, 404, string.Empty);
                return;
            }

            response.StatusCode = 200;
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
        }

        private static void Write(HttpListenerResponse response, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
