/*
 * An abstract base class that holds the target application and gives subclasses the root address
 * to send installation content to.
 */
namespace Drarador.ApplicationCenter.Distribution
{
    /// <summary>
    /// 通过应用的 WEB 地址向其发送安装内容的基类。
    /// </summary>
    public abstract class WebClientInstaller
    {
        private readonly ApplicationInformation applicationInformation;

        protected WebClientInstaller(ApplicationInformation applicationInformation)
        {
            // Rejecting null here ensures GetBaseUrl can always read the application, although its
            // Web value must also be non-null.
            ArgumentValidation.CheckForNullReference(applicationInformation, "applicationInformation");
            this.applicationInformation = applicationInformation;
        }

        /// <summary>
        /// 应用的根地址（不带结尾斜杠）：有内置 WEB 服务端口时为 http://127.0.0.1:端口，否则为应用的 IIS 地址。
        /// </summary>
        protected string GetBaseUrl()
        {
            ApplicationWebInformation web = this.applicationInformation.Web;
            if (web.WebServerPort > 0)
            {
                return string.Format("http://127.0.0.1:{0}", web.WebServerPort);
            }
            return web.GetUrl(false);
        }
    }
}
