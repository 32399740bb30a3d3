/*
 * Chooses which IIS manager implementation to use, based on the installed IIS major version read
 * from the registry.
 */
using System;
using Microsoft.Win32;
using Drarador.ApplicationCenter.IIS.IIS5;
using Drarador.ApplicationCenter.IIS.IIS6;

namespace Drarador.ApplicationCenter.IIS
{
    /// <summary>
    /// IIS 帮助。
    /// </summary>
    public static class IisHelper
    {
        /// <summary>
        /// 按注册表 HKLM\SOFTWARE\Microsoft\InetStp 的 MajorVersion 选择管理器：5 为 IIS 5，更高版本为 IIS 6。
        /// </summary>
        public static IIisHandler GetHandler()
        {
            int majorVersion = 0;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp"))
            {
                if (key != null)
                {
                    // A missing key or value leaves 0. Zero, and any version below 5, falls
                    // through to NotSupportedException, while for example 7 gets Iis6Handler.
                    majorVersion = Convert.ToInt32(key.GetValue("MajorVersion", 0));
                }
            }
            if (majorVersion == 5)
            {
                return new Iis5Handler();
            }
            if (majorVersion > 5)
            {
                return new Iis6Handler();
            }
            throw new NotSupportedException(string.Format("不支持的 IIS 版本：{0}。", majorVersion));
        }
    }
}
