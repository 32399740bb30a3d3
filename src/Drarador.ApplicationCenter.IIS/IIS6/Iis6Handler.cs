/*
 * Reports IisType.IIS6, the only type for which Iis56Handler creates, reads and assigns
 * application pools.
 */
namespace Drarador.ApplicationCenter.IIS.IIS6
{
    internal sealed class Iis6Handler : Iis56Handler
    {
        #region IIisHandler 成员

        public override IisType Type
        {
            get { return IisType.IIS6; }
        }

        #endregion
    }
}
