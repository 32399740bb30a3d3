using System;
using System.ServiceProcess;

using Drarador;

namespace Drarador.ApplicationCenter
{
    /// <summary>
    /// 提供 WIN32 帮助。
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// 获取一个值，该值指示 Windows 操作系统版本是否至少为 Windows 2000 。
        /// </summary>
        public static bool IsOSAtLeastWindows2000
        {
            get
            {
                // Windows 2000 corresponds to NT major version 5 or higher.
                return Environment.OSVersion.Platform == PlatformID.Win32NT &&
                    Environment.OSVersion.Version.Major >= 5;
            }
        }

        /// <summary>
        /// 获取一个值，该值指示 Windows 操作系统版本是否至少为 Windows XP 。
        /// </summary>
        public static bool IsOSAtLeastWindowsXP
        {
            get
            {
                // This requires version 5.1 or later, so 5.0 fails and 6.x passes.
                return Environment.OSVersion.Platform == PlatformID.Win32NT &&
                    ((Environment.OSVersion.Version.Major > 5) ||
                     ((Environment.OSVersion.Version.Major == 5) &&
                      (Environment.OSVersion.Version.Minor >= 1)));
            }
        }

        /// <summary>
        /// 获取一个值，该值指示 Windows 操作系统版本是否为 Windows XP 。
        /// </summary>
        public static bool IsOSWindowsXP
        {
            get
            {
                // This is an exact match on 5.1, so later versions return false.
                return Environment.OSVersion.Platform == PlatformID.Win32NT &&
                    (Environment.OSVersion.Version.Major == 5 &&
                    Environment.OSVersion.Version.Minor == 1);
            }
        }

        /// <summary>
        /// 获取一个值，该值指示 Windows 操作系统版本是否至少为 Windows 2003 。
        /// </summary>
        public static bool IsOSAtLeastWindows2003
        {
            get
            {
                // 5.2 or later, including every 6.x version.
                return Environment.OSVersion.Platform == PlatformID.Win32NT &&
                    ((Environment.OSVersion.Version.Major > 5) ||
                     ((Environment.OSVersion.Version.Major == 5) &&
                      (Environment.OSVersion.Version.Minor >= 2)));
            }
        }

        /// <summary>
        /// 获取一个值，该值指示指定名称的服务是否已经安装。
        /// </summary>
        /// <param name="serviceName">服务名称。</param>
        /// <returns>如果已经安装则为 true，否则为 false。</returns>
        public static bool ServiceIsExisted(string serviceName)
        {
            ArgumentValidation.CheckForNullReference(serviceName, "serviceName");

            // The list of installed services is matched case-insensitively, because Windows
            // service names ignore case. When the list cannot be read, the answer is false, as in
            // ServiceIsRunning.
            ServiceController[] services;
            try
            {
                services = ServiceController.GetServices();
            }
            catch
            {
                return false;
            }
            foreach (ServiceController service in services)
            {
                if (string.Equals(service.ServiceName, serviceName,
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取一个值，该值指示指定名称的服务是否运行。
        /// </summary>
        /// <param name="serviceName">服务名称。</param>
        /// <returns>如果运行则为 true，否则为 false。</returns>
        public static bool ServiceIsRunning(string serviceName)
        {
            // Reading Status throws when the service does not exist. The catch turns that, and any
            // other error, into false.
            ServiceController service = new ServiceController(serviceName);
            try
            {
                return service.Status == ServiceControllerStatus.Running;
            }
            catch 
            {
                return false;
            }
            finally
            {
                service.Dispose();
            }
        }
    }
}
