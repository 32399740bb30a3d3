/*
 * Gives each application a TCP port and keeps one web server context for each running application.
 * The manager is held as a singleton by the platform's plugin manager. EnsureStarted reuses a live
 * context. Otherwise it takes the port stored on the application record, or finds a free port from
 * 8081 upward and saves it. It then checks that port, records it in both lookup maps and creates
 * the context. Stop reverses this, and disposing the manager disposes every context it still
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Drarador;
using Drarador.Plugins;
using Drarador.Logging;

using System.Net;
using System.Net.Sockets;

namespace Drarador.ApplicationCenter
{
    public sealed class WebServerManager : IDisposable
    {
        /// <summary>
        /// 端口分配起始编号。
        /// </summary>
        private const int PORT_START = 8081;
        private readonly static ILogger logger = LogManager.GetLogger(
              MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Maps each registered port to its application. Register and Unregister keep it in step
        /// with applicationPorts, its reverse map.
        /// </summary>
        private readonly Dictionary<int, Guid> portApplications
            = new Dictionary<int, Guid>();
        private readonly Dictionary<Guid, int> applicationPorts 
            = new Dictionary<Guid, int>();
        /// <summary>
        /// Holds one context per started application, and an entry here is exactly what IsRunning
        /// reports.
        /// </summary>
        private readonly Dictionary<Guid, WebServerContext> contexts 
            = new Dictionary<Guid, WebServerContext>();

        /// <summary>
        /// Returns the port the application's server uses, or 0 when that port is taken. A stored
        /// port of zero or less is first replaced by a newly found one and saved through the
        /// service.
        /// </summary>
        internal int EnsureStarted(ApplicationInformationService service, 
            ApplicationInformation applicationInformation)
        {
            WebServerContext context;
            if (this.contexts.TryGetValue(applicationInformation.Id, out context))
            {
                return context.Port;
            }

            if (applicationInformation.Web.WebServerPort <= 0)
            {
                applicationInformation.Web.WebServerPort = this.GetNewPort();
                service.Save(applicationInformation);
            }
            int port = applicationInformation.Web.WebServerPort;

            // For example, a record saved with port 8081 while another program now binds 8081 logs
            // an error and returns 0 without registering or creating a context.
            if (!this.CheckPort(port))
            {
                WebServerManager.logger.Error(string.Format(
                    "应用{0}的端口{1}已被占用，无法分配端口号。",
                    applicationInformation.Web.GetUrl(), port));
                return 0;
            }

            // Register uses Dictionary.Add, which throws on a duplicate key, so the port must be
            // free in this manager; the CheckPort call above ensures that.
            this.Register(applicationInformation.Id, port);
            context = new WebServerContext(applicationInformation.Web.PhysicalPath, port);            
            this.contexts.Add(applicationInformation.Id, context);

            return context.Port;
        }

        internal void Stop(Guid applicationId)
        {
            WebServerContext context;
            if (!this.contexts.TryGetValue(applicationId, out context))
            {
                return;
            }

            // The context is removed before disposal, and its port is unregistered after it, so a
            // later start can take the port again.
            this.contexts.Remove(applicationId);

            context.Dispose();
            this.Unregister(context.Port);
        }

        internal bool IsRunning(Guid applicationId)
        {
            return this.contexts.ContainsKey(applicationId);
        }

        internal void Register(Guid applicationId, int port)
        {
            this.portApplications.Add(port, applicationId);
            this.applicationPorts.Add(applicationId, port);
        }

        /// <summary>
        /// An unknown port is ignored, so calling this twice for one port has no further effect.
        /// </summary>
        internal void Unregister(int port)
        {
            Guid applicationId;

            if (this.portApplications.TryGetValue(port, out applicationId))
            {
                this.portApplications.Remove(port);
                this.applicationPorts.Remove(applicationId);
            }
        }

        /// <summary>
        /// Scans upward from 8081 until CheckPort passes; with 8081 and 8082 taken it returns 8083.
        /// The port is not held until Register is called.
        /// </summary>
        private int GetNewPort()
        {
            int current;
            for (current = PORT_START;
                 !this.CheckPort(current);
                 current++);

            return current;
        }

        private bool CheckPort(int port)
        {
            // 如果内部已经分配，则返回冲突。
            if (this.portApplications.ContainsKey(port))
            {
                return false;
            }

            // 如果外部已经分配则返回冲突。
            Socket tcpListener = new Socket(AddressFamily.InterNetwork,
                SocketType.Stream, ProtocolType.IP);

            try
            {
                // Binding on every IPv4 address succeeds only if no other socket holds the port.
                // Any exception counts as busy, and the finally block closes the socket so the
                // test itself does not keep the port.
                tcpListener.Bind(new IPEndPoint(IPAddress.Any, port));
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                tcpListener.Close();
            }
        }

        #region 单件模式

        /// <summary>
        /// Builds the factory on first use and asks the plugin manager for the shared instance, so
        /// callers share one manager until Release.
        /// </summary>
        internal static WebServerManager Instance
        {
            get
            {
                IPluginManager manager = Platform.Current.Plugin;
                if (WebServerManager.factory == null)
                {
                    WebServerManager.factory = new ReturnAction<WebServerManager>(delegate()
                    {
                        return new WebServerManager();
                    });
                }
                return manager.GetSingleton<WebServerManager>(WebServerManager.factory);
            }
        }

        /// <summary>
        /// Disposes the shared instance and its contexts, then drops it from the plugin manager so
        /// the next Instance call creates a new one.
        /// </summary>
        public static void Release()
        {
            IPluginManager manager = Platform.Current.Plugin;
            WebServerManager instance = WebServerManager.Instance;
            ((IDisposable)instance).Dispose();
            manager.ReleaseSingleton<WebServerManager>();
        }

        private static ReturnAction<WebServerManager> factory;
        #endregion

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 指示是否已经被释放过的标志。
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Contexts are disposed only on the disposing path, and the flag makes later calls do
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    foreach (WebServerContext context in this.contexts.Values)
                    {
                        context.Dispose();
                    }
                }
            }
            this.disposed = true;
        }

        #endregion
    }
}
