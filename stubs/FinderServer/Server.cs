// Stand-in for the analytics service that FinderSender posts its events to. It runs on a
// localhost port, checks each POST as the service would, limits the requests of each app key
// per second and keeps the messages it accepted.
//   dotnet run --project stubs/FinderServer -- [port (8080)] [requests per second per app key (10)]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace FinderServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly int _requestsPerSecond;
        private readonly Dictionary<string, Queue<DateTime>> _recent = new Dictionary<string, Queue<DateTime>>();

        /// <param name="port">0 takes a free port.</param>
        public Server(int port, int requestsPerSecond)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _requestsPerSecond = requestsPerSecond;
            Url = $"http://127.0.0.1:{port}/v2/event/json";
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public string Url { get; }

        /// <summary>The accepted messages, with the app key that sent each.</summary>
        public ConcurrentQueue<(string AppKey, JsonNode Message)> Accepted { get; } = new ConcurrentQueue<(string, JsonNode)>();

        /// <summary>The status code of every answer.</summary>
        public ConcurrentQueue<int> Answers { get; } = new ConcurrentQueue<int>();

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            using var server = new Server(port, args.Length > 1 ? int.Parse(args[1]) : 10);
            Console.WriteLine($"Listening at {server.Url}; press Enter to stop.");
            Console.ReadLine();
        }

        public void Dispose() => _listener.Close();

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                var appKey = context.Request.Headers["X-MCS-AppKey"];
                var body = await new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEndAsync();
                var (status, reply) = Handle(appKey, body);
                Console.WriteLine($"{status} {appKey} {body}");
                Answers.Enqueue(status);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(reply));
                context.Response.Close();
            }
        }

        private (int, string) Handle(string appKey, string body)
        {
            JsonNode message;
            try
            {
                message = JsonNode.Parse(body);
            }
            catch (JsonException)
            {
                message = null;
            }
            var events = (message?["events"] as JsonArray)?.Count(e =>
                e?["event"] is JsonValue name && name.TryGetValue(out string text) && text.Length > 0) ?? 0;
            if (string.IsNullOrEmpty(appKey) || !(message?["user"] is JsonObject) || !(message["header"] is JsonObject) || events == 0)
            {
                return (400, "{\"message\":\"bad request\"}");
            }

            lock (_recent)
            {
                if (!_recent.TryGetValue(appKey, out var times))
                {
                    _recent[appKey] = times = new Queue<DateTime>();
                }
                var now = DateTime.UtcNow;
                while (times.Count > 0 && now - times.Peek() >= TimeSpan.FromSeconds(1))
                {
                    times.Dequeue();
                }
                if (times.Count >= _requestsPerSecond)
                {
                    return (429, "{\"message\":\"too many requests\"}");
                }
                times.Enqueue(now);
            }
            Accepted.Enqueue((appKey, message));
            return (200, $"{{\"message\":\"success\",\"sc\":{events}}}");
        }
    }
}
