// Stand-in for the BestHTTP library: synchronous HTTP requests over HttpClient; setting POPS_SERVER redirects every request.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Post, Put }

    public enum HTTPRequestStates { Initial, Processing, Finished, Error, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        public byte[] Data { get; internal set; }
        public string DataAsText { get { return Data == null ? null : Encoding.UTF8.GetString(Data); } }
    }

    // Send() runs the request to its end and calls the callback before returning; a failed
    // connection calls back with a null response. As an IEnumerator it ends once finished.
    public class HTTPRequest : IEnumerator
    {
        static readonly Dictionary<TimeSpan, HttpClient> clients = new Dictionary<TimeSpan, HttpClient>();
        static readonly TimeSpan requestTimeout = TimeSpan.FromSeconds(60);

        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        readonly OnRequestFinishedDelegate callback;

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; private set; }
        public byte[] RawData { get; set; }
        public TimeSpan ConnectTimeout { get; set; }
        public HTTPRequestStates State { get; private set; }
        public HTTPResponse Response { get; private set; }

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null) { }

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = method;
            this.callback = callback;
            ConnectTimeout = TimeSpan.FromSeconds(20);
        }

        public void AddHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        static HttpClient Client(TimeSpan connectTimeout)
        {
            lock (clients)
            {
                HttpClient client;
                if (!clients.TryGetValue(connectTimeout, out client))
                {
                    SocketsHttpHandler handler = new SocketsHttpHandler { ConnectTimeout = connectTimeout, UseProxy = false, UseCookies = false };
                    client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
                    clients[connectTimeout] = client;
                }
                return client;
            }
        }

        // The address actually used: POPS_SERVER's scheme, host and port with this path and query.
        static Uri Target(Uri uri)
        {
            string server = Environment.GetEnvironmentVariable("POPS_SERVER");
            Uri serverUri;
            if (string.IsNullOrEmpty(server) || !Uri.TryCreate(server, UriKind.Absolute, out serverUri)) return uri;
            UriBuilder builder = new UriBuilder(uri) { Scheme = serverUri.Scheme, Host = serverUri.Host, Port = serverUri.Port };
            return builder.Uri;
        }

        /// <summary>
        /// Real BestHTTP queues the request and returns at once, calling back on a later Unity
        /// frame. Here the calling thread blocks until the reply, a failure, or the 60-second
        /// limit.
        /// </summary>
        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            Response = null;
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Target(Uri));
            if (RawData != null) message.Content = new ByteArrayContent(RawData);
            foreach (KeyValuePair<string, string> h in headers)
            {
                if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                {
                    if (message.Content != null) message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                else message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }

            using (CancellationTokenSource cancel = new CancellationTokenSource(requestTimeout))
            {
                try
                {
                    using (HttpResponseMessage reply = Client(ConnectTimeout).Send(message, cancel.Token))
                    {
                        MemoryStream body = new MemoryStream();
                        reply.Content.ReadAsStream(cancel.Token).CopyTo(body);
                        Response = new HTTPResponse { Data = body.ToArray() };
                    }
                    State = HTTPRequestStates.Finished;
                }
                catch (OperationCanceledException)
                {
                    State = cancel.IsCancellationRequested ? HTTPRequestStates.TimedOut : HTTPRequestStates.ConnectionTimedOut;
                }
                catch (Exception)
                {
                    State = HTTPRequestStates.Error;
                }
            }
            if (Response == null) Console.Error.WriteLine("BestHTTP: " + MethodType + " " + Uri + " failed: " + State);
            if (callback != null) callback(this, Response);
            return this;
        }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return State == HTTPRequestStates.Initial || State == HTTPRequestStates.Processing;
        }

        public void Reset() { }
    }
}
