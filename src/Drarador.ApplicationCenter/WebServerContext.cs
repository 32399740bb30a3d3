using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Drarador.Logging;

namespace Drarador.ApplicationCenter
{
    /// <summary>
    /// 一个应用的内置 WEB 服务：在 http://127.0.0.1:端口/ 上用 HttpListener 接收请求，交给
    /// 在应用物理路径上创建的 ASP.NET 宿主处理。Dispose 停止服务并卸载宿主。
    /// </summary>
    public sealed class WebServerContext : IDisposable
    {
        private static readonly ILogger logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly int port;

        private readonly HttpListener listener = new HttpListener();

        private readonly WebServerHost host;

        public WebServerContext(string physicalPath, int port)
        {
            this.port = port;
            // CreateApplicationHost requires the WebServerHost assembly to be loadable from the
            // physical path, either from its bin folder or from the global assembly cache. The
            // returned object is a remoting proxy into the new domain.
            this.host = (WebServerHost)ApplicationHost.CreateApplicationHost(typeof(WebServerHost), "/", physicalPath);
            // Only these two host names are accepted; a request addressed to any other name for
            // this machine does not match.
            this.listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            this.listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            // Throws HttpListenerException when the prefixes cannot be registered, for example
            // when the port is already in use.
            this.listener.Start();
            // Only one accept is outstanding at a time; OnContext posts the next one.
            this.listener.BeginGetContext(this.OnContext, null);
        }

        public int Port
        {
            get { return this.port; }
        }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = this.listener.EndGetContext(result);
                // Re-arming before processing lets the next request be accepted while this one
                // runs, so requests are handled concurrently on callback threads.
                this.listener.BeginGetContext(this.OnContext, null);
            }
            catch (Exception)
            {
                // 服务已经停止。
                return;
            }

            try
            {
                this.Process(context);
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("处理请求{0}时发生错误。", context.Request.Url), exception);
                try
                {
                    // Setting the status can fail once headers have been sent; the empty catch
                    // ignores that failure.
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
                catch
                {
                }
            }
        }

        private void Process(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            byte[] body;
            using (MemoryStream buffer = new MemoryStream())
            {
                // The whole request body is buffered in memory before it is passed across the
                // domain boundary.
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            // Headers are flattened to alternating name and value. A header with several values
            // arrives as the single comma-joined string that the indexer returns.
            List<string> headers = new List<string>();
            foreach (string name in request.Headers.AllKeys)
            {
                headers.Add(name);
                headers.Add(request.Headers[name]);
            }
            // Url.Query keeps the leading '?': "?a=1&b=2" becomes "a=1&b=2", and an empty query
            // becomes "".
            string query = request.Url.Query.Length > 0 ? request.Url.Query.Substring(1) : string.Empty;

            // This is a cross-domain call that blocks until the request has ended in the host
            // domain.
            WebServerResponse response = this.host.ProcessRequest(request.HttpMethod, request.Url.AbsolutePath, query,
                headers.ToArray(), body, request.RemoteEndPoint.Address.ToString(), this.port);

            HttpListenerResponse output = context.Response;
            output.StatusCode = response.Status;
            // The i + 1 < Count bound ignores a trailing name that has no value.
            for (int i = 0; i + 1 < response.Headers.Count; i += 2)
            {
                string name = response.Headers[i];
                string value = response.Headers[i + 1];
                // Content-Length is skipped because ContentLength64 is set below from the
                // collected body, so the header always matches the bytes actually written.
                if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    output.ContentType = value;
                }
                else
                {
                    output.AddHeader(name, value);
                }
            }
            // Body is never null here, because WaitForResponse always assigns the output buffer's
            // array, even when it is empty.
            output.ContentLength64 = response.Body.Length;
            output.OutputStream.Write(response.Body, 0, response.Body.Length);
            output.Close();
        }

        public void Dispose()
        {
            try
            {
                // Closing aborts the pending accept, so EndGetContext throws and OnContext returns
                // without re-arming. Each shutdown step has its own try, so a failure here still
                // lets the domain unload.
                this.listener.Close();
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("停止端口{0}的WEB服务时发生错误。", this.port), exception);
            }
            try
            {
                // GetDomain runs inside the host domain and returns it through the proxy.
                AppDomain.Unload(this.host.GetDomain());
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("卸载端口{0}的WEB应用时发生错误。", this.port), exception);
            }
        }
    }

    /// <summary>
    /// 跨应用程序域返回的响应：状态、头（名、值交替）与内容。
    /// </summary>
    [Serializable]
    public sealed class WebServerResponse
    {
        /// <summary>
        /// Stays 200 if the runtime never calls SendStatus.
        /// </summary>
        public int Status = 200;

        public List<string> Headers = new List<string>();

        public byte[] Body;
    }

    /// <summary>
    /// 在 ASP.NET 应用程序域中处理请求的宿主。
    /// </summary>
    public sealed class WebServerHost : MarshalByRefObject
    {
        /// <summary>
        /// Returning null gives the proxy an unlimited lease; otherwise the default remoting lease
        /// would expire after idle time and later calls through WebServerContext's proxy would
        /// fail.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public WebServerResponse ProcessRequest(string verb, string path, string query, string[] headers, byte[] body,
            string remoteAddress, int port)
        {
            WebServerWorkerRequest request = new WebServerWorkerRequest(verb, path, query, headers, body, remoteAddress, port);
            // HttpRuntime.ProcessRequest can return before the request completes, so the response
            // is taken only after EndOfRequest signals.
            HttpRuntime.ProcessRequest(request);
            return request.WaitForResponse();
        }

        /// <summary>
        /// 宿主所在的应用程序域，停止服务时由调用方同步卸载。
        /// </summary>
        public AppDomain GetDomain()
        {
            // This runs in the host domain, so it returns that domain rather than the caller's.
            return AppDomain.CurrentDomain;
        }
    }

    /// <summary>
    /// 把一个请求交给 HttpRuntime，并收集它的响应。
    /// </summary>
    internal sealed class WebServerWorkerRequest : SimpleWorkerRequest
    {
        private readonly string verb;
        private readonly string path;
        private readonly string query;
        private readonly string[] headers;
        private readonly byte[] body;
        private readonly string remoteAddress;
        private readonly int port;
        /// <summary>
        /// Status and headers accumulate here, the body accumulates in output, and ended is
        /// signaled by EndOfRequest.
        /// </summary>
        private readonly WebServerResponse response = new WebServerResponse();
        private readonly MemoryStream output = new MemoryStream();
        private readonly ManualResetEvent ended = new ManualResetEvent(false);

        public WebServerWorkerRequest(string verb, string path, string query, string[] headers, byte[] body,
            string remoteAddress, int port)
            : base(path.TrimStart('/'), query, TextWriter.Null)
        {
            this.verb = verb;
            this.path = path;
            this.query = query;
            this.headers = headers;
            this.body = body;
            this.remoteAddress = remoteAddress;
            this.port = port;
        }

        public WebServerResponse WaitForResponse()
        {
            // Waits without a timeout until HttpRuntime calls EndOfRequest.
            this.ended.WaitOne();
            this.response.Body = this.output.ToArray();
            return this.response;
        }

        public override string GetHttpVerbName()
        {
            return this.verb;
        }

        public override string GetUriPath()
        {
            return this.path;
        }

        public override string GetQueryString()
        {
            return this.query;
        }

        public override string GetRawUrl()
        {
            // Example: "/a.aspx" with "x=1" gives "/a.aspx?x=1"; an empty query gives just the
            // path.
            return string.IsNullOrEmpty(this.query) ? this.path : this.path + "?" + this.query;
        }

        public override string GetRemoteAddress()
        {
            return this.remoteAddress;
        }

        public override string GetLocalAddress()
        {
            return "127.0.0.1";
        }

        public override int GetLocalPort()
        {
            return this.port;
        }

        public override string GetServerName()
        {
            return "127.0.0.1";
        }

        public override string GetKnownRequestHeader(int index)
        {
            // The index is translated to a header name, so known and unknown headers are looked up
            // in the same flat array; an absent header yields null.
            return this.GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        }

        public override string GetUnknownRequestHeader(string name)
        {
            // The search ignores case and returns the first match.
            for (int i = 0; i + 1 < this.headers.Length; i += 2)
            {
                if (string.Equals(this.headers[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return this.headers[i + 1];
                }
            }
            return null;
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> result = new List<string[]>();
            for (int i = 0; i + 1 < this.headers.Length; i += 2)
            {
                // Known headers are excluded because the runtime reads them through
                // GetKnownRequestHeader, so listing them here would report them twice.
                if (GetKnownRequestHeaderIndex(this.headers[i]) < 0)
                {
                    result.Add(new string[] { this.headers[i], this.headers[i + 1] });
                }
            }
            return result.ToArray();
        }

        public override byte[] GetPreloadedEntityBody()
        {
            return this.body;
        }

        /// <summary>
        /// The whole body is supplied up front, so ReadEntityBody returns 0 to signal that no more
        /// data follows.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded()
        {
            return true;
        }

        public override int ReadEntityBody(byte[] buffer, int size)
        {
            return 0;
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            // Only the code is kept; the description is not passed back to the listener.
            this.response.Status = statusCode;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            // Known headers are stored by name in the same alternating list as unknown ones.
            this.SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            this.response.Headers.Add(name);
            this.response.Headers.Add(value);
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            this.output.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                this.CopyFrom(file, offset, length);
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            // ownsHandle is false, so disposing the FileStream leaves the runtime's handle open.
            using (FileStream file = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read))
            {
                this.CopyFrom(file, offset, length);
            }
        }

        /// <summary>
        /// Reads from offset with a single Read and writes only the bytes actually returned; for
        /// example, offset 100 and length 50 copies bytes 100 to 149.
        /// </summary>
        private void CopyFrom(FileStream file, long offset, long length)
        {
            file.Seek(offset, SeekOrigin.Begin);
            byte[] buffer = new byte[length];
            int read = file.Read(buffer, 0, buffer.Length);
            this.output.Write(buffer, 0, read);
        }

        /// <summary>
        /// There is nothing to flush, because bytes stay in output until WaitForResponse copies
        /// them.
        /// </summary>
        public override void FlushResponse(bool finalFlush)
        {
        }

        public override void EndOfRequest()
        {
            // Releases the thread blocked in WaitForResponse.
            this.ended.Set();
        }
    }
}
