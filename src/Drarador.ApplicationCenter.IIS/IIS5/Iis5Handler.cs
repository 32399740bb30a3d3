/*
 * Reports IisType.IIS5; all site and directory handling is inherited from Iis56Handler, which
 * skips application pool steps for this type.
 */
namespace Drarador.ApplicationCenter.IIS.IIS5
{
    internal sealed class Iis5Handler : Iis56Handler
    {
        #region IIisHandler 成员

        public override IisType Type
        {
            get { return IisType.IIS5; }
        }

        #endregion
    }
}
