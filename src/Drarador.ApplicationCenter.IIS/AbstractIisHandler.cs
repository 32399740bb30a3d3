using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Drarador.ApplicationCenter.IIS
{
    /// <summary>
    /// IIS 管理器抽象类。
    /// </summary>
    public abstract class AbstractIisHandler : IIisHandler
    {
        #region IIisHandler 成员

        /// <summary>
        /// 获取 IIS 类型。
        /// </summary>
        public abstract IisType Type { get; }

        /// <summary>
        /// 安装指定的 Web 应用程序。
        /// </summary>
        /// <param name="webInformation">要安装的 Web 应用程序的信息。</param>
        public abstract void Install(ApplicationWebInformation webInformation);

        /// <summary>
        /// 获取计算机中全部的 Web 应用程序集合。
        /// </summary>
        /// <returns>计算机中的 Web 应用程序列表。</returns>
        public abstract List<ApplicationWebInformation> GetAll();

        /// <summary>
        /// 获取计算机中全部的 Web 站点集合。
        /// </summary>
        /// <returns>计算机中 Web 站点列表。</returns>
        public abstract List<IisSiteInformation> GetSites();

        /// <summary>
        /// 创建站点。
        /// </summary>
        /// <param name="webInformation">要创建的 Web 应用程序的信息。</param>
        public abstract void CreateSite(ApplicationWebInformation webInformation);

        /// <summary>
        /// 删除站点。
        /// </summary>
        /// <param name="webInformation">要删除的 Web 应用程序的信息。</param>
        public abstract void DeleteSite(ApplicationWebInformation webInformation);

        /// <summary>
        /// 创建虚拟目录。
        /// </summary>
        /// <param name="webInformation">要创建的 Web 应用程序的信息。</param>
        public abstract void CreateVirtualDirectory(ApplicationWebInformation webInformation);

        /// <summary>
        /// 删除虚拟目录。
        /// </summary>
        /// <param name="webInformation">要删除的 Web 应用程序的信息。</param>
        public abstract void DeleteVirtualDirectory(ApplicationWebInformation webInformation);

        /// <summary>
        /// 获取应用程序池列表。
        /// </summary>
        /// <returns>应用程序池列表。</returns>
        public abstract List<AppPoolInformation> GetAppPools();

        /// <summary>
        /// 表示应用程序池是否是程序自动创建的。
        /// </summary>
        /// <param name="appPoolId">应用程序池的标识。</param>
        /// <returns>如果应用程序池是自动创建则为 true，否则为 false。</returns>
        public abstract bool IsAutoAppPool(string appPoolId);

        /// <summary>
        /// 删除应用程序池。
        /// </summary>
        /// <param name="appPoolId">要删除的应用程序池的标识。</param>
        /// <param name="ignoreIfUsing">如果要删的应用程序池被使用，是否忽略操作。</param>
        public abstract void DeleteAppPool(string appPoolId, bool ignoreIfUsing);

        /// <summary>
        /// 判断应用程序池是否启用了 32 位应用程序支持。
        /// </summary>
        /// <param name="appPoolId">应用程序池标识。</param>
        /// <returns>如果启用 32 位应用程序支持则为 true，否则为false。</returns>
        public abstract bool IsForce32BitMode(string appPoolId);

        /// <summary>
        /// 判断应用程序池的标识是否是本地系统。
        /// </summary>
        /// <param name="appPoolId">应用程序池标识。</param>
        /// <returns>如果标识是本地系统则为 true，否则为 false。</returns>
        public abstract bool IsAppPoolIdentityTypeLocalSystem(string appPoolId);

        /// <summary>
        /// 更改应用程序池的标识。
        /// </summary>
        /// <param name="appPoolId">要更改应用程序池的标识。</param>
        /// <param name="toLocalSystem">如果为 true，则表示改为本地系统，否则为网络服务。</param>
        public abstract void ChangeAppPoolIdentityType(string appPoolId, bool toLocalSystem);

        /// <summary>
        /// 确保 Web 扩展中 ASP.NET 2.0（仅支持 IIS 6.0 以上版本）
        /// </summary>
        public abstract void EnsureWebExtensionASP_NET_2_0();

        #endregion
        #region Helper 方法

        /// <summary>
        /// 判断指定的物理路径是否是标准应用程序路径且不产生异常。
        /// </summary>
        /// <param name="physicalPath">物理路径。</param>
        /// <returns>如果路径是应用程序则为 true，否则为 false。</returns>
        protected static bool IsApplicationWithoutException(string physicalPath)
        {
            // A null or empty path can never name an installed copy, so it is rejected before
            // touching the file system.
            if (string.IsNullOrEmpty(physicalPath))
            {
                return false;
            }

            // Any failure while probing, such as an unreadable file, malformed Web.config or
            // access denial, counts as "not an application" so that scanning many metabase entries
            // is never stopped by one bad directory.
            try
            {
                return IsApplication(physicalPath);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 判断指定的物理路径是否是标准应用程序路径。
        /// </summary>
        /// <param name="physicalPath">物理路径。</param>
        /// <returns>如果路径是应用程序则为 true，否则为 false。</returns>
        private static bool IsApplication(string physicalPath)
        {
            // The checks run cheapest first and each returns false as soon as one fails:
            // directory, bin\Drarador.dll, its file version, Web.config, then the publisher in the
            // config.
            if (!Directory.Exists(physicalPath))
            {
                return false;
            }

            // Path.Combine is nested because the two-argument overload is the only one available
            // on .NET Framework 2.0.
            FileInfo primaryAssembly = new FileInfo(Path.Combine(Path.Combine(physicalPath, "bin"), "Drarador.dll"));
            if (!primaryAssembly.Exists)
            {
                return false;
            }

            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(primaryAssembly.FullName);
            if (versionInfo == null)
            {
                return false;
            }

            if (versionInfo.FileMajorPart != 2 || versionInfo.FileMinorPart != 5)
            {
                return false;
            }

            FileInfo configFile = new FileInfo(Path.Combine(physicalPath, ApplicationWebInformation.WEB_CONFIG_FILENAME));
            if (!configFile.Exists)
            {
                return false;
            }

            XmlDocument xml = new XmlDocument();
            xml.Load(configFile.FullName);

            // When the PublisherId element is absent the value "Alrolor" is used, so a copy whose
            // config omits it matches only if the current publisher is also "Alrolor".
            string publisherId = XmlUtils.ReadElementInnerText(xml, "configuration/Drarador/Support/PublisherId", Constant.PUBLISHER_ID);
            return (publisherId == ApplicationCenterProperties.Current.PublisherId);
        }

        #endregion
    }
}
