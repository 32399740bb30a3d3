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
        /// 获取当前程序所在的文件夹（不带结尾分隔符）。
        /// </summary>
        public static string GetCurrentAssemblyDirectory()
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            if (directory.Length > 1)
            {
                directory = directory.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            }
            return directory;
        }
    }

    /// <summary>
    /// 返回一个值的委托。
    /// </summary>
    public delegate T ReturnAction<T>();
}
