// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest (engine stand-in, hands on to System.Net.Http).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace UnityEngine.Networking
{
    /// <summary>
    /// An HTTP request performed by one shared HttpClient. For deterministic runs the call is made
    /// synchronously inside SendWebRequest, so the returned operation is already done. A URL whose
    /// host is in the catalog's host map goes to the mapped base; a request to any other
    /// non-loopback host fails as a network error.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        private const int RedirectLimit = 32;

        // Redirects are followed here, so that every hop passes the host checks.
        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = false,
            UseProxy = false,
            UseCookies = false,
        })
        {
            // A request slower than 30 seconds fails here as Request timeout, while Unity's
            // default timeout of 0 sets no limit.
            Timeout = TimeSpan.FromSeconds(30),
        };

        private readonly List<KeyValuePair<string, string>> _requestHeaders = new List<KeyValuePair<string, string>>();
        private readonly Dictionary<string, string> _responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private bool _sent;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; }

        public string method { get; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public bool isDone { get; private set; }

        public bool isNetworkError { get; private set; }

        public bool isHttpError { get; private set; }

        public string error { get; private set; }

        public long responseCode { get; private set; }

        public ulong downloadedBytes { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, "HEAD");
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST")
            {
                uploadHandler = new UploadHandlerRaw(formData.data),
                downloadHandler = new DownloadHandlerBuffer(),
            };
            foreach (var header in formData.headers)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }
            return request;
        }

        public void SetRequestHeader(string name, string value)
        {
            _requestHeaders.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            _requestHeaders.Add(new KeyValuePair<string, string>(name, value));
        }

        public string GetResponseHeader(string name)
        {
            return _responseHeaders.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>
        /// Performs the request now and returns an operation that is already done.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_sent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            }
            _sent = true;

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                FailNetwork("Malformed URL");
            }
            else if (uri.IsFile)
            {
                ReadFile(uri.LocalPath);
            }
            else
            {
                Send(uri);
            }

            isDone = true;
            return new UnityWebRequestAsyncOperation(this);
        }

        public void Dispose()
        {
            uploadHandler = null;
            downloadHandler = null;
        }

        private void Send(Uri uri)
        {
            var currentMethod = method;
            var body = uploadHandler?.data;
            for (var hop = 0; ; hop++)
            {
                uri = HostMap.Resolve(uri);
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                {
                    FailNetwork("Unsupported Protocol");
                    return;
                }
                if (!uri.IsLoopback)
                {
                    FailNetwork("host not reachable in this stand-in: " + uri.Host);
                    return;
                }

                HttpResponseMessage response;
                try
                {
                    using (var message = BuildMessage(uri, currentMethod, body))
                    {
                        response = Client.Send(message, HttpCompletionOption.ResponseContentRead);
                    }
                }
                catch (HttpRequestException)
                {
                    FailNetwork("Cannot connect to destination host");
                    return;
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                    FailNetwork("Request timeout");
                    return;
                }

                using (response)
                {
                    var code = (int)response.StatusCode;
                    var location = response.Headers.Location;
                    if (code >= 300 && code < 400 && location != null && hop < RedirectLimit)
                    {
                        uri = location.IsAbsoluteUri ? location : new Uri(uri, location);
                        if (code == 301 || code == 302 || code == 303)
                        {
                            if (currentMethod != "HEAD")
                            {
                                currentMethod = "GET";
                            }
                            body = null;
                        }
                        continue;
                    }
                    Receive(response);
                    return;
                }
            }
        }

        private HttpRequestMessage BuildMessage(Uri uri, string requestMethod, byte[] body)
        {
            var message = new HttpRequestMessage(new HttpMethod(requestMethod), uri);
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler?.contentType ?? "application/octet-stream");
            }
            foreach (var header in _requestHeaders)
            {
                if (message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    continue;
                }
                if (message.Content != null)
                {
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        private void Receive(HttpResponseMessage response)
        {
            responseCode = (int)response.StatusCode;
            foreach (var header in response.Headers)
            {
                _responseHeaders[header.Key] = string.Join(", ", header.Value);
            }
            foreach (var header in response.Content.Headers)
            {
                _responseHeaders[header.Key] = string.Join(", ", header.Value);
            }

            byte[] body;
            using (var stream = response.Content.ReadAsStream())
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            downloadedBytes = (ulong)body.Length;
            downloadHandler?.ReceiveData(body);

            // Any code outside 200-299 is an HTTP error in this stub, including a 304 or a 3xx
            // past the redirect limit; Unity's isHttpError flags only codes of 400 and above.
            if (responseCode < 200 || responseCode >= 300)
            {
                isHttpError = true;
                error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            }
        }

        private void ReadFile(string path)
        {
            if (method != "GET" || !File.Exists(path))
            {
                FailNetwork("Cannot connect to destination host");
                return;
            }
            var body = File.ReadAllBytes(path);
            downloadedBytes = (ulong)body.Length;
            downloadHandler?.ReceiveData(body);
        }

        private void FailNetwork(string message)
        {
            isNetworkError = true;
            error = message;
        }
    }
}
