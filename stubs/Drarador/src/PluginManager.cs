// Stand-in for the maker's platform library (Drarador.dll); not this product's code.
using System;
using System.Collections.Generic;

namespace Drarador.Plugins
{
    /// <summary>
    /// 插件管理器：每个类型一个单件实例。
    /// </summary>
    public interface IPluginManager
    {
        T GetSingleton<T>() where T : new();

        T GetSingleton<T>(ReturnAction<T> creator);

        void ReleaseSingleton<T>();
    }

    /// <summary>
    /// 线程安全的单件表；创建在锁内进行，所以同一类型只会创建一次。
    /// </summary>
    internal sealed class PluginManager : IPluginManager
    {
        private readonly Dictionary<Type, object> singletons = new Dictionary<Type, object>();

        public T GetSingleton<T>() where T : new()
        {
            return this.GetSingleton<T>(delegate() { return new T(); });
        }

        public T GetSingleton<T>(ReturnAction<T> creator)
        {
            lock (this.singletons)
            {
                object instance;
                if (!this.singletons.TryGetValue(typeof(T), out instance))
                {
                    instance = creator();
                    this.singletons.Add(typeof(T), instance);
                }
                return (T)instance;
            }
        }

        public void ReleaseSingleton<T>()
        {
            lock (this.singletons)
            {
                this.singletons.Remove(typeof(T));
            }
        }
    }
}
