namespace Drarador.ApplicationCenter.IIS
{
    /// <summary>
    /// IIS 类型。
    /// </summary>
    public enum IisType
    {
        IIS5,
        IIS6
    }
}
