// Stand-in for the maker's platform library (Drarador.dll); not this product's code.
using System;

namespace Drarador.Message
{
    /// <summary>
    /// 消息基类。
    /// </summary>
    [Serializable]
    public abstract class Message
    {
    }
}
