/*
 * Signals a failure while creating an IIS site and carries the underlying cause as its inner
 * exception.
 */
using System;

namespace Drarador.ApplicationCenter.IIS
{
    /// <summary>
    /// 创建 IIS 站点时发生的异常。
    /// </summary>
    [Serializable]
    public class IisSiteCreatingException : DraradorException
    {
        public IisSiteCreatingException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
