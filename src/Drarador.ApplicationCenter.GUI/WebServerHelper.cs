/*
 * Opens the default browser on an application's local web server. The port comes from
 * EnsureWebServer, and if the browser cannot be launched, the address is shown in a message box.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using Drarador.Logging;
using Drarador;

namespace Drarador.ApplicationCenter.GUI
{
    /// <summary>
    /// WEB服务的工具类型。
    /// </summary>
    internal static class WebServerHelper
    {
        /// <summary>
        /// 日志对象。
        /// </summary>
        private static readonly ILogger logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 打开浏览器，访问站点。
        /// </summary>
        internal static void Open(ApplicationInformation applicationInformation)
        {
            int port = ApplicationCenterContext.Service<ApplicationInformationService>().EnsureWebServer(applicationInformation.Id);
            // A port of zero or less opens nothing and shows no message.
            if (port > 0)
            {
                try
                {
                    // Process.Start hands the URL to the shell, which opens the default browser;
                    // if that throws, the error is logged and the same address is shown so the
                    // user can open it by hand.
                    Process.Start(string.Format("http://127.0.0.1:{0}/", port));
                }
                catch (Exception ex)
                {
                    logger.Error(string.Format("启用默认浏览器访问http://127.0.0.1:{0}/时发生异常。", port), ex);
                    MessageBox.Show("默认浏览器无法启动，请自行打开浏览器访问以下地址：" + Environment.NewLine + string.Format("http://127.0.0.1:{0}/", port),
                        "启动默认浏览器失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
