/*
 * Plain data holder for one IIS site as listed by IIisHandler.GetSites, with no logic of its own.
 */
namespace Drarador.ApplicationCenter.IIS
{
    /// <summary>
    /// IIS 站点信息：站点编号与说明。
    /// </summary>
    public sealed class IisSiteInformation
    {
        private int index;

        private string name;

        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
    }
}
