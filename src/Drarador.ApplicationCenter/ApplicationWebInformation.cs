/*
 * Describes where an application sits in IIS, either as a whole site or as a virtual directory
 * under a named site. It also holds the port, host header, physical path, application pool id, a
 * 32-bit flag and a separate web-server port. Check validates the fields for the chosen shape and
 * throws ArgumentException on the first problem it finds. GetUrl and GetKey build an access URL
 * and a key from host header, port and virtual directory by the same rules, and GetServerBinding
 * builds the IIS binding string. WakeUp requests a fixed page on that URL and logs any failure
 * instead of throwing.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Drarador.Logging;
using System.Text;
using System.Reflection;
using System.Net;
using System.Diagnostics;

namespace Drarador.ApplicationCenter
{
    [Serializable]
    public sealed class ApplicationWebInformation
    {
         private static readonly ILogger logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public const string WEB_ROOT_DIRECTORY = "web";
        public const string WEB_CONFIG_FILENAME = "Web.config";

        private string site;

        public string Site
        {
            get { return site; }
            set { site = value; }
        }

        private string siteComment;

        public string SiteComment
        {
            get { return siteComment; }
            set { siteComment = value; }
        }

        private int port;

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        private string hostHeader;

        public string HostHeader
        {
            get { return hostHeader; }
            set { hostHeader = value; }
        }

        private string virtualDirectory;

        public string VirtualDirectory
        {
            get { return virtualDirectory; }
            set { virtualDirectory = value; }
        }

        private string physicalPath;

        public string PhysicalPath
        {
            get { return physicalPath; }
            set { physicalPath = value; }
        }

        public bool PhysicalExists()
        {
            return (!string.IsNullOrEmpty(this.PhysicalPath) && Directory.Exists(this.PhysicalPath));
        }

        [XmlIgnore]
        public bool IsSite
        {
            get
            {
                // An empty virtual directory means the entry is a site itself, which is why Check
                // then requires SiteComment instead of Site.
                return string.IsNullOrEmpty(VirtualDirectory);
            }
        }

        public bool IsEmpty()
        {
            // Port 0 counts as unset here; the string members count as unset when they are null or
            // empty.
            return string.IsNullOrEmpty(Site) && string.IsNullOrEmpty(VirtualDirectory) && string.IsNullOrEmpty(HostHeader) && Port == 0;
        }

        public string GetServerBinding()
        {
            // Port 0 maps to 80. For example, port 0 with no host header gives ":80:", and port
            // 8080 with host a.example gives ":8080:a.example". The empty first field is the IP
            // address part of the binding.
            return string.Format(":{0}:{1}", port == 0 ? 80 : port, HostHeader);
        }

        private string appPoolId;

        /// <summary>
        /// 获取所附属的应用程序池ID，IIS 7及以上有效。
        /// </summary>
        public string AppPoolId
        {
            get { return appPoolId; }
            set { appPoolId = value; }
        }

        private bool force32BitMode;

        /// <summary>
        /// 设置是否强制以32位模式执行应用程序池，32位操作系统下无效。
        /// </summary>
        public bool Force32BitMode
        {
            get { return force32BitMode; }
            set { force32BitMode = value; }
        }

        private int webServerPort;

        /// <summary>
        /// 获取此应用的Web服务器工作端口（如：8080）。如果没有设备Web服务器工作端口则返回0。
        /// </summary>
        public int WebServerPort
        {
            get { return webServerPort; }
            set { webServerPort = value; }
        }

        public string GetConfigFilePath()
        {
            // Path.Combine throws ArgumentNullException if PhysicalPath is null.
            return Path.Combine(PhysicalPath, WEB_CONFIG_FILENAME);
        }

        public string GetUrl()
        {
            return GetUrl(true);
        }

        /// <summary>
        /// 获取访问地址
        /// </summary>
        /// <param name="friendlyHost">是否优化主机名（如：隐藏掉应用所绑定的指定IP地址）</param>
        public string GetUrl(bool friendlyHost)
        {
            StringBuilder resultBuilder = new StringBuilder();
            if (string.IsNullOrEmpty(HostHeader))
            {
                resultBuilder.Append(friendlyHost ? "http://localhost" : "http://127.0.0.1");
            }
            else
            {
                resultBuilder.Append("http://").Append(HostHeader);
            }
            if (Port > 0 && Port != 80)
            {
                resultBuilder.Append(":").Append(Port);
            }
            if (!string.IsNullOrEmpty(VirtualDirectory))
            {
                resultBuilder.Append("/").Append(VirtualDirectory);
            } 
            return resultBuilder.ToString();
        }

        /// <summary>
        /// Follows the same rules as GetUrl but uses @ and # as separators instead of : and /, for
        /// example localhost@8080#app. ApplicationInformation uses the result as the default backup
        /// subfolder name, so two keys differ only where host, port or virtual directory differ.
        /// </summary>
        internal string GetKey()
        {
            StringBuilder resultBuilder = new StringBuilder();
            if (string.IsNullOrEmpty(HostHeader))
            {
                resultBuilder.Append("localhost");
            }
            else
            {
                resultBuilder.Append(HostHeader);
            }
            if (Port > 0 && Port != 80)
            {
                resultBuilder.Append("@").Append(Port);
            }
            if (!string.IsNullOrEmpty(VirtualDirectory))
            {
                resultBuilder.Append("#").Append(VirtualDirectory);
            }
            return resultBuilder.ToString();
        }

        public void Check()
        {
            // Site entries need only a comment, while virtual-directory entries need the owning
            // site and a name. Both kinds need an existing physical directory, which is checked
            // last.
            if (IsSite)
            {
                if (string.IsNullOrEmpty(SiteComment))
                {
                    throw new ArgumentException("站点说明不允许为空。");
                }
            }
            else
            {
                if (string.IsNullOrEmpty(Site))
                {
                    throw new ArgumentException("未指定虚拟目录的所属站点。");
                }
                if (string.IsNullOrEmpty(VirtualDirectory))
                {
                    throw new ArgumentException("虚拟目录名称不允许为空。");
                }
            }

            if (string.IsNullOrEmpty(PhysicalPath))
            {
                throw new ArgumentException("物理路径不允许为空。");
            }
            if (!Directory.Exists(PhysicalPath))
            {
                throw new ArgumentException("物理路径指向的目录不存在。");
            }
        }

        public ApplicationWebInformation Clone()
        {
            // Copies every instance field into a new object. All of them are strings, ints or
            // bools, so the copy shares nothing mutable with this instance.
            ApplicationWebInformation result = new ApplicationWebInformation();
            result.AppPoolId = AppPoolId;
            result.HostHeader = HostHeader;
            result.PhysicalPath = PhysicalPath;
            result.Port = Port;
            result.Site = Site;
            result.SiteComment = SiteComment;
            result.VirtualDirectory = VirtualDirectory;
            result.Force32BitMode = Force32BitMode;
            result.WebServerPort = WebServerPort;
            return result;
        }

        /// <summary>
        /// 发送唤醒请求，唤醒web应用程序
        /// </summary>
        public void WakeUp()
        {
            string prefix = GetUrl();
            string siteUrl = prefix + "/Drarador.Web.WakeUp.aspx";

            //用HttpWebRequest类，保证libra应用程序自身无负担。
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                HttpWebRequest request = WebRequest.Create(siteUrl) as HttpWebRequest;
                try
                {
                    // Only the request's outcome matters, so the response is closed without being
                    // read.
                    request.GetResponse().Close();
                }
                catch (WebException ex)
                {
                    // Without a response, as when the connection fails, the original exception is
                    // rethrown. With one, such as an HTTP 500, the body is read as UTF-8 and
                    // wrapped so the log shows the server's error text. Both cases reach the outer
                    // catch.
                    if (ex.Response == null)
                        throw;
                    using (WebResponse response = ex.Response)
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        throw new DraradorException(reader.ReadToEnd(), ex);
                    }
                }
                sw.Stop();
            }
            catch (Exception ex)
            {
                // Every failure, including the wrapped server error, ends here and is logged with
                // the base URL, so WakeUp returns normally to its caller.
                logger.Error(string.Format("唤醒应用{0}时发生错误。", prefix), ex);
            }
        }
    }
}
