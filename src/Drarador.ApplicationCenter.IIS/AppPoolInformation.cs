/*
 * Carries one application pool's identifier, as returned by IIisHandler.GetAppPools.
 */
namespace Drarador.ApplicationCenter.IIS
{
    /// <summary>
    /// 应用程序池信息。
    /// </summary>
    public sealed class AppPoolInformation
    {
        private string id;

        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }
    }
}
