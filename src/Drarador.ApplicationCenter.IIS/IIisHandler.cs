using System.Collections.Generic;

namespace Drarador.ApplicationCenter.IIS
{
    /// <summary>
    /// IIS 管理器接口。
    /// </summary>
    public interface IIisHandler
    {
        /// <summary>
        /// 获取 IIS 类型。
        /// </summary>
        IisType Type { get; }

        /// <summary>
        /// 安装指定的 Web 应用程序。
        /// </summary>
        void Install(ApplicationWebInformation webInformation);

        /// <summary>
        /// 获取计算机中全部的 Web 应用程序集合。
        /// </summary>
        List<ApplicationWebInformation> GetAll();

        /// <summary>
        /// 获取计算机中全部的 Web 站点集合。
        /// </summary>
        List<IisSiteInformation> GetSites();

        /// <summary>
        /// 创建站点。
        /// </summary>
        void CreateSite(ApplicationWebInformation webInformation);

        /// <summary>
        /// 删除站点。
        /// </summary>
        void DeleteSite(ApplicationWebInformation webInformation);

        /// <summary>
        /// 创建虚拟目录。
        /// </summary>
        void CreateVirtualDirectory(ApplicationWebInformation webInformation);

        /// <summary>
        /// 删除虚拟目录。
        /// </summary>
        void DeleteVirtualDirectory(ApplicationWebInformation webInformation);

        /// <summary>
        /// 获取应用程序池列表。
        /// </summary>
        List<AppPoolInformation> GetAppPools();

        /// <summary>
        /// 表示应用程序池是否是程序自动创建的。
        /// </summary>
        bool IsAutoAppPool(string appPoolId);

        /// <summary>
        /// 删除应用程序池。
        /// </summary>
        void DeleteAppPool(string appPoolId, bool ignoreIfUsing);

        /// <summary>
        /// 判断应用程序池是否启用了 32 位应用程序支持。
        /// </summary>
        bool IsForce32BitMode(string appPoolId);

        /// <summary>
        /// 判断应用程序池的标识是否是本地系统。
        /// </summary>
        bool IsAppPoolIdentityTypeLocalSystem(string appPoolId);

        /// <summary>
        /// 更改应用程序池的标识。
        /// </summary>
        void ChangeAppPoolIdentityType(string appPoolId, bool toLocalSystem);

        /// <summary>
        /// 确保 Web 扩展中 ASP.NET 2.0（仅支持 IIS 6.0 以上版本）
        /// </summary>
        void EnsureWebExtensionASP_NET_2_0();
    }
}
