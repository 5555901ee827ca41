// Stand-in for the game's web API server (GameSettings.ApiServer): serves the bodies the run scripted by path on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
    public partial class GameServerStandIn
    {
        private sealed class WebEntry
        {
            public int Status;
            public string Body;
            public string ContentType;
        }

        private const string NotFoundBody = "{\"errors\":[{\"status\":404,\"code\":\"not_found\"}]}";

        private readonly Dictionary<string, WebEntry> webEntries = new Dictionary<string, WebEntry>();
        private readonly List<WebRequestRecord> webRequests = new List<WebRequestRecord>();
        private readonly string requestedWebUrl;
        private HttpListener httpListener;

        /// <summary>The web API base URL, "http://127.0.0.1:PORT" (the real port once started), or null.</summary>
        public string WebUrl { get; private set; }

        /// <summary>The web requests received so far, in order (a copy).</summary>
        public List<WebRequestRecord> WebRequests
        {
            get
            {
                lock (sync)
                {
                    return new List<WebRequestRecord>(webRequests);
                }
            }
        }

        /// <summary>
        /// Serves a body at a path ("/api/user"). A key with a query ("/oauth/token?code=1") matches
        /// that exact path and query and is tried first; otherwise the path alone matches.
        /// </summary>
        public void Web(string path, string body, int status = 200, string contentType = "application/json")
        {
            lock (sync)
            {
                webEntries[NormalizeKey(path)] = new WebEntry { Status = status, Body = body ?? string.Empty, ContentType = contentType ?? "application/json" };
            }
        }

        private static string NormalizeKey(string path)
        {
            return path.StartsWith("/", StringComparison.Ordinal) ? path : "/" + path;
        }

        private void StartWeb()
        {
            if (requestedWebUrl == null)
            {
                return;
            }

            var uri = new Uri(requestedWebUrl);
            var ip = uri.IsLoopback ? IPAddress.Loopback : null;
            if (ip == null)
            {
                throw new ArgumentException(requestedWebUrl + " is not a loopback address; the stand-in listens on this machine only");
            }

            var port = uri.Port;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            var portText = port.ToString(CultureInfo.InvariantCulture);
            httpListener = new HttpListener();
            httpListener.Prefixes.Add("http://127.0.0.1:" + portText + "/");
            httpListener.Prefixes.Add("http://localhost:" + portText + "/");
            httpListener.Start();
            WebUrl = "http://127.0.0.1:" + portText;
            var listener = httpListener;
            new Thread(() => WebLoop(listener)) { IsBackground = true, Name = "GameServer web " + WebUrl }.Start();
        }

        private void StopWeb()
        {
            try
            {
                httpListener?.Close();
            }
            catch (Exception)
            {
                // Already closed.
            }
            httpListener = null;
        }

        private void WebLoop(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Serve(context);
                }
                catch (Exception e)
                {
                    Log?.Invoke("web request failed: " + e.Message);
                }
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var url = request.RawUrl ?? "/";
            var query = url.IndexOf('?');
            var path = query >= 0 ? url.Substring(0, query) : url;
            var record = new WebRequestRecord
            {
                Method = request.HttpMethod,
                Url = url,
                Path = path,
                Body = body,
                Authorization = request.Headers["Authorization"]
            };

            WebEntry entry;
            lock (sync)
            {
                if (!webEntries.TryGetValue(url, out entry)
                    && !webEntries.TryGetValue(Uri.UnescapeDataString(url), out entry)
                    && !webEntries.TryGetValue(path, out entry))
                {
                    webEntries.TryGetValue(Uri.UnescapeDataString(path), out entry);
                }
            }

            entry = entry ?? new WebEntry { Status = 404, Body = NotFoundBody, ContentType = "application/json" };
            record.Status = entry.Status;
            lock (sync)
            {
                webRequests.Add(record);
            }

            var response = context.Response;
            var bytes = Encoding.UTF8.GetBytes(entry.Body);
            response.StatusCode = entry.Status;
            response.ContentType = entry.ContentType.Contains("charset") ? entry.ContentType : entry.ContentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
        }
    }
}
