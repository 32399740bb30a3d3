// Stand-in for the maker's platform library (Drarador.dll); not this product's code.
using System;
using Drarador.Plugins;

namespace Drarador
{
    /// <summary>
    /// 平台入口：版本与插件（单件）管理器。
    /// </summary>
    public sealed class Platform
    {
        private static readonly Platform current = new Platform();

        private readonly IPluginManager plugin = new PluginManager();

        public static Platform Current
        {
            get { return current; }
        }

        public Version Version
        {
            get { return typeof(Platform).Assembly.GetName().Version; }
        }

        public IPluginManager Plugin
        {
            get { return this.plugin; }
        }

        /// <summary>
        /// 获取当前程序（平台程序集所在）的文件夹。取程序集的原始位置，所以宿主程序
        /// （例如 mono-service）的工作目录与影像复制都不影响结果。
        /// </summary>
        public static string GetCurrentAssemblyDirectory()
        {
            return System.IO.Path.GetDirectoryName(new Uri(typeof(Platform).Assembly.CodeBase).LocalPath);
        }
    }

    /// <summary>
    /// 返回一个值的委托。
    /// </summary>
    public delegate T ReturnAction<T>();
}
