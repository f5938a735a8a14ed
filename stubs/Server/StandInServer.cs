// The game-server stand-in: answers the game's commands with the JSON files of a data folder and
// serves the asset bundles under it. It keeps no game state; only the position in each reply list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Server
{
    /// <summary>
    /// HTTP server on 127.0.0.1. A path of one segment without a dot (<c>/GetAppStartupData</c>)
    /// is a command, answered with <c>DATA_DIR/&lt;Command&gt;.json</c>; when that file holds a
    /// JSON array, its items are answered in turn, starting again after the last. Any other path
    /// is a file under DATA_DIR, sent with a Last-Modified header. The text <c>{server}</c> in
    /// anything served becomes <see cref="Url"/>. Files are read on every request, so a test may
    /// change them while the server runs.
    /// </summary>
    public class StandInServer : IDisposable
    {
        public const string ServerPlaceholder = "{server}";

        private readonly string _dataDir;
        private readonly bool _autoPort;
        private readonly Dictionary<string, int> _counters = new Dictionary<string, int>(StringComparer.Ordinal);
        private readonly object _logLock = new object();
        private HttpListener _listener;
        private Task _loop;
        private volatile bool _stopping;

        /// <summary>
        /// One line per request, <c>&lt;Command&gt; &lt;body&gt;</c> (just the command when the body
        /// is empty; the path for files). Added to under a lock on the list itself, before the
        /// reply is sent; lock it while reading, or use <see cref="RequestsSnapshot"/>.
        /// </summary>
        public List<string> Requests { get; } = new List<string>();

        /// <summary>Raised with each request line, on the listener's thread.</summary>
        public event Action<string> RequestReceived;

        /// <summary>Where each request line is printed; null prints nothing.</summary>
        public TextWriter Log { get; set; } = Console.Out;

        public string DataDir { get { return _dataDir; } }

        /// <summary>The port; with port 0 a free one is picked at construction.</summary>
        public int Port { get; private set; }

        /// <summary><c>http://127.0.0.1:PORT</c>, without a trailing slash.</summary>
        public string Url { get { return "http://127.0.0.1:" + Port.ToString(CultureInfo.InvariantCulture); } }

        public bool IsRunning { get { return _listener != null && _listener.IsListening; } }

        public StandInServer(string dataDir, int port = 0)
        {
            if (string.IsNullOrEmpty(dataDir)) throw new ArgumentNullException(nameof(dataDir));
            if (port < 0 || port > 65535) throw new ArgumentOutOfRangeException(nameof(port));
            _dataDir = Path.GetFullPath(dataDir);
            if (!Directory.Exists(_dataDir))
                throw new DirectoryNotFoundException("Data folder not found: " + _dataDir);
            _autoPort = port == 0;
            Port = _autoPort ? FindFreePort() : port;
        }

        /// <summary>
        /// Starts listening and returns; requests are handled on thread-pool threads.
        /// </summary>
        public void Start()
        {
            if (_listener != null) throw new InvalidOperationException("Already started.");
            _stopping = false;

            for (int attempt = 0; ; attempt++)
            {
                var listener = new HttpListener();
                listener.Prefixes.Add(Url + "/");
                try
                {
                    listener.Start();
                    _listener = listener;
                    break;
                }
                catch (HttpListenerException)
                {
                    listener.Close();
                    // A picked port may have been taken in the meantime: pick another one.
                    if (!_autoPort || attempt >= 20) throw;
                    Port = FindFreePort();
                }
            }

            var started = _listener;
            _loop = Task.Run(() => AcceptLoop(started));
        }

        /// <summary>Stops listening; requests in progress are dropped.</summary>
        public void Stop()
        {
            var listener = _listener;
            if (listener == null) return;
            _stopping = true;
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
            try
            {
                _loop?.Wait(TimeSpan.FromSeconds(5));
            }
            catch (AggregateException)
            {
            }
            _listener = null;
            _loop = null;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>A copy of <see cref="Requests"/>.</summary>
        public string[] RequestsSnapshot()
        {
            lock (Requests)
            {
                return Requests.ToArray();
            }
        }

        /// <summary>Forgets the position in every reply list, so each starts again at its first item.</summary>
        public void ResetCounters()
        {
            lock (_counters)
            {
                _counters.Clear();
            }
        }

        /// <summary>
        /// The default data folder, <c>stubs/Server/data</c>: looked for above the program's own
        /// folder, then above the working folder. Null when not found.
        /// </summary>
        public static string FindDefaultDataDir()
        {
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                var dir = new DirectoryInfo(start);
                while (dir != null)
                {
                    var own = Path.Combine(dir.FullName, "data");
                    if (File.Exists(Path.Combine(dir.FullName, "Server.csproj")) && Directory.Exists(own))
                        return own;
                    var nested = Path.Combine(dir.FullName, "stubs", "Server", "data");
                    if (Directory.Exists(nested))
                        return nested;
                    dir = dir.Parent;
                }
            }
            return null;
        }

        private static int FindFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            try
            {
                return ((IPEndPoint)probe.LocalEndpoint).Port;
            }
            finally
            {
                probe.Stop();
            }
        }

        private async Task AcceptLoop(HttpListener listener)
        {
            while (!_stopping && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (_stopping || !listener.IsListening)
                {
                    break;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
                string body = ReadBody(request);
                string trimmed = path.TrimStart('/');

                if (trimmed.Length > 0 && trimmed.IndexOf('/') < 0 && trimmed.IndexOf('.') < 0)
                {
                    Record(trimmed, body);
                    AnswerCommand(trimmed, request, response);
                }
                else
                {
                    Record(path, body);
                    AnswerFile(trimmed, request, response);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    WriteLog("! " + ex.GetType().Name + ": " + ex.Message);
                    response.StatusCode = 500;
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            if (!request.HasEntityBody) return string.Empty;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private void Record(string name, string body)
        {
            // One line per request, whatever the body holds.
            string flat = body.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
            string line = flat.Length == 0 ? name : name + " " + flat;
            lock (Requests)
            {
                Requests.Add(line);
            }
            WriteLog(line);
            RequestReceived?.Invoke(line);
        }

        private void WriteLog(string line)
        {
            var log = Log;
            if (log == null) return;
            lock (_logLock)
            {
                log.WriteLine(line);
                log.Flush();
            }
        }

        private void AnswerCommand(string command, HttpListenerRequest request, HttpListenerResponse response)
        {
            if (command.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || command.IndexOf('\\') >= 0)
            {
                NotFound(response);
                return;
            }
            string file = Path.Combine(_dataDir, command + ".json");
            if (!File.Exists(file))
            {
                NotFound(response);
                return;
            }

            string text = File.ReadAllText(file, Encoding.UTF8);
            string reply = text;
            using (var document = JsonDocument.Parse(text, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                var root = document.RootElement;
                if (root.ValueKind == JsonValueKind.Array)
                {
                    int count = root.GetArrayLength();
                    if (count == 0)
                    {
                        NotFound(response);
                        return;
                    }
                    int index;
                    lock (_counters)
                    {
                        _counters.TryGetValue(command, out index);
                        index %= count;
                        _counters[command] = index + 1;
                    }
                    reply = root[index].GetRawText();
                }
            }

            reply = reply.Replace(ServerPlaceholder, Url);
            var bytes = new UTF8Encoding(false).GetBytes(reply);
            response.StatusCode = 200;
            response.ContentType = "application/json; charset=utf-8";
            Send(request, response, bytes);
        }

        private void AnswerFile(string relative, HttpListenerRequest request, HttpListenerResponse response)
        {
            string full = ResolveInsideDataDir(relative);
            if (full == null || !File.Exists(full))
            {
                NotFound(response);
                return;
            }

            var bytes = ReplacePlaceholder(File.ReadAllBytes(full));
            response.StatusCode = 200;
            response.ContentType = full.EndsWith(".json", StringComparison.OrdinalIgnoreCase)
                ? "application/json; charset=utf-8"
                : "application/octet-stream";
            response.Headers[HttpResponseHeader.LastModified] =
                File.GetLastWriteTimeUtc(full).ToString("R", CultureInfo.InvariantCulture);
            Send(request, response, bytes);
        }

        /// <summary>The full path of a file under the data folder, or null when it would leave it.</summary>
        private string ResolveInsideDataDir(string relative)
        {
            if (relative.Length == 0) return null;
            foreach (var segment in relative.Split('/', '\\'))
            {
                if (segment == ".." || segment == ".") return null;
            }
            string full = Path.GetFullPath(Path.Combine(_dataDir, relative));
            string root = _dataDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? _dataDir : _dataDir + Path.DirectorySeparatorChar;
            if (!full.StartsWith(root, StringComparison.Ordinal)) return null;
            return full;
        }

        private byte[] ReplacePlaceholder(byte[] data)
        {
            var pattern = Encoding.UTF8.GetBytes(ServerPlaceholder);
            if (data.AsSpan().IndexOf(pattern) < 0) return data;
            var replacement = Encoding.UTF8.GetBytes(Url);
            using (var output = new MemoryStream(data.Length + 64))
            {
                int start = 0;
                while (true)
                {
                    int found = data.AsSpan(start).IndexOf(pattern);
                    if (found < 0) break;
                    output.Write(data, start, found);
                    output.Write(replacement, 0, replacement.Length);
                    start += found + pattern.Length;
                }
                output.Write(data, start, data.Length - start);
                return output.ToArray();
            }
        }

        private static void Send(HttpListenerRequest request, HttpListenerResponse response, byte[] bytes)
        {
            response.ContentLength64 = bytes.Length;
            if (string.Equals(request.HttpMethod, "HEAD", StringComparison.OrdinalIgnoreCase)) return;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static void NotFound(HttpListenerResponse response)
        {
            response.StatusCode = 404;
            response.ContentLength64 = 0;
        }
    }
}
