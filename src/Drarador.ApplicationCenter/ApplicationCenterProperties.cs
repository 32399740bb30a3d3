/*
 * Reads named string settings from an appSettings collection. A key that is missing or has an
 * empty value falls back to a Constant value or a private default. Current wraps the running
 * program's AppSettings and is created on first use. GetDirectly copies another configuration
 * file's appSettings into a detached snapshot. The service and database names are built by joining
 * PublisherId or the instance name with prefixes and suffixes from Constant.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace Drarador.ApplicationCenter
{
    /// <summary>
    /// 应用管理中心的可配置属性，读自配置文件的 appSettings；没有配置的键取 Constant 中的值。
    /// </summary>
    public sealed class ApplicationCenterProperties
    {
        /// <summary>
        /// 内置数据库引擎（MSDE）的默认实例名。
        /// </summary>
        private const string DEFAULT_MSDE_INSTANCE_NAME = "INFOSERIES";

        /// <summary>
        /// 发布包文件的默认扩展名。
        /// </summary>
        private const string DEFAULT_PUBLISHING_EXTENSION = ".isp";

        /// <summary>
        /// Created on the first read of Current without locking; concurrent first reads may each
        /// build an instance, but all of them wrap the same AppSettings collection.
        /// </summary>
        private static ApplicationCenterProperties current;

        private readonly NameValueCollection settings;

        private ApplicationCenterProperties(NameValueCollection settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// 获取当前运行程序的配置文件中的属性。
        /// </summary>
        public static ApplicationCenterProperties Current
        {
            get
            {
                if (current == null)
                {
                    current = new ApplicationCenterProperties(ConfigurationManager.AppSettings);
                }
                return current;
            }
        }

        /// <summary>
        /// 直接读取指定配置文件中的属性。
        /// </summary>
        public static ApplicationCenterProperties GetDirectly(string configFile)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = configFile;
            // ConfigurationUserLevel.None reads only the mapped file, with no roaming or local
            // user-level overrides.
            Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            NameValueCollection settings = new NameValueCollection();
            foreach (KeyValueConfigurationElement element in configuration.AppSettings.Settings)
            {
                // The values are copied, so later edits to that file are not seen by the returned
                // object.
                settings.Add(element.Key, element.Value);
            }
            return new ApplicationCenterProperties(settings);
        }

        public string PublisherId
        {
            get { return this.Read("PublisherId", Constant.PUBLISHER_ID); }
        }

        public string PublishingDisplayName
        {
            get { return this.Read("PublishingDisplayName", Constant.PUBLISHING_DISPLAY_NAME); }
        }

        public string PublishingExtension
        {
            get { return this.Read("PublishingExtension", DEFAULT_PUBLISHING_EXTENSION); }
        }

        public string ServiceDisplayName
        {
            get { return this.Read("ServiceDisplayName", Constant.SERVICE_DISPLAY_NAME); }
        }

        public string ServiceDescription
        {
            get { return this.Read("ServiceDescription", Constant.SERVICE_DESCRIPTION); }
        }

        /// <summary>
        /// 后台服务的远程处理地址（以 / 结尾），例如 tcp://127.0.0.1:18125/ 。
        /// </summary>
        public string ServiceUrl
        {
            // Unlike the other properties, this has no fallback, so callers receive null when the
            // key is absent or empty.
            get { return this.Read("ServiceUrl", null); }
        }

        /// <summary>
        /// 后台服务名称：发行商标识加上服务名称后缀。
        /// </summary>
        public string GetServiceName()
        {
            // Falls back to Constant.PUBLISHER_ID when PublisherId is not configured, so the
            // service name always has a publisher part.
            return this.PublisherId + Constant.SERVICE_SUFFIX_NAME;
        }

        /// <summary>
        /// 内置数据库引擎的服务名称，例如 MSSQL$INFOSERIES。
        /// </summary>
        public string GetMsdeServiceName()
        {
            return Constant.MSDE_SERVICE_NAME_PREFIX + this.GetMsdeInstanceName();
        }

        /// <summary>
        /// 内置数据库引擎的服务器地址，例如 (local)\INFOSERIES。
        /// </summary>
        public string GetMsdeDatabaseServer()
        {
            return Constant.MSDE_DATABASE_SERVER_PREFIX + this.GetMsdeInstanceName();
        }

        private string GetMsdeInstanceName()
        {
            // The one MsdeInstanceName key feeds both GetMsdeServiceName and
            // GetMsdeDatabaseServer, so changing it moves the service name and the server address
            // together.
            return this.Read("MsdeInstanceName", DEFAULT_MSDE_INSTANCE_NAME);
        }

        private string Read(string key, string @default)
        {
            string value = this.settings[key];
            // A key set to "" behaves like a missing key and yields the default; " " counts as a
            // value and is returned as is.
            return string.IsNullOrEmpty(value) ? @default : value;
        }
    }
}
