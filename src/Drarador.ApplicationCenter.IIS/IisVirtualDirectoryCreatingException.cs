/*
 * Signals a failure while creating an IIS virtual directory and carries the underlying cause as
 * its inner exception.
 */
using System;

namespace Drarador.ApplicationCenter.IIS
{
    /// <summary>
    /// 创建 IIS 虚拟目录时发生的异常。
    /// </summary>
    [Serializable]
    public class IisVirtualDirectoryCreatingException : DraradorException
    {
        public IisVirtualDirectoryCreatingException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
