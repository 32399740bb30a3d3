/*
 * Starts the application center GUI as one instance per publisher id and platform version, guarded
 * by a named mutex. The first instance makes sure the background services run, takes the shared
 * context from the plugin singleton, shows the tray icon, passes any setup arguments on, opens the
 * main dialog and runs the message loop, then disposes and releases everything. A later launch
 * only parses its arguments and pushes the setup request through a freshly initialized context,
 * logging any failure. Service start failures are logged rather than stopping startup.
 */
using System;
using System.ServiceProcess;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Drarador.Logging;

namespace Drarador.ApplicationCenter.GUI
{
    /// <summary>
    /// 应用程序的主入口点。
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Logger named after the declaring type; it records failures from the second-instance path
        /// and from service starts.
        /// </summary>
        private static readonly ILogger logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // 如果不调用下面这一行将会看起来失去冻结的效果
            Application.EnableVisualStyles();
            // 获得字符应该如此设置，否则文字无法正常显示
            Application.SetCompatibleTextRenderingDefault(false);

            // 以Publisher Id + name + version作为保证唯一的标识名称
            bool isFirst;
            // The mutex is requested as initially owned, and isFirst is true only when this call
            // created it, so a second launch of the same publisher and version takes the else
            // branch.
            Mutex mutex = new Mutex(
                true,
                ApplicationCenterProperties.Current.PublisherId + " InfoSeries Application Center " + Platform.Current.Version.ToString(),
                out isFirst);
            // 只有第一次运行应用程序才将检查应用程序是否处于已经安装或已经运行状态。
            if (isFirst)
            {
                // Kept null until the singleton is obtained, so the finally block disposes only a
                // context that exists.
                ApplicationCenterContext context = null;
                try
                {
                    // Runs before the context is created; its errors are logged inside, so the GUI
                    // still opens when a service cannot be started.
                    EnsureServiceStarted();

                    context = Platform.Current.Plugin.GetSingleton<ApplicationCenterContext>(
                        new ReturnAction<ApplicationCenterContext>(ApplicationCenterContext.Create));

                    // If the service cannot be created, no icon or dialog appears and control
                    // falls straight to the cleanup.
                    if (context.CreateService<ApplicationInformationService>() != null)
                    {
                        // API服务正常启动
                        context.ShowNotifyIcon();

                        // 如果有调用参数，则可能是用来自动安装应用程序的
                        ApplicationSetupInformation info = ParseArguments(args);
                        if (info != null)
                        {
                            // Setup arguments are handled before the main dialog opens.
                            context.ProcessCreation(info);
                        }

                        // 主对话框作为非用户阻塞对话框的方式打开，
                        // 以便通过Application.Run语句显示图标在状态栏的图标
                        context.ShowDialog<Main>(null);

                        // Blocks until the message loop ends; disposal, singleton release and
                        // mutex close happen only afterwards.
                        Application.Run(context);
                    }
                }
                finally
                {
                    if (context != null)
                    {
                        context.Dispose();
                    }
                    // Released even when GetSingleton threw and context stayed null.
                    Platform.Current.Plugin.ReleaseSingleton<ApplicationCenterContext>();
                    mutex.Close();
                }
            }
            // 如果不是第一次运行应用程序并且应用程序正以自动方式运行
            // （使用了命令行参数不是设置载入数据），
            // API服务可能已经处于运行状态中，此时只需要通知API服务
            // 启动应用程序。
            else
            {
                ApplicationSetupInformation info = ParseArguments(args);
                // A second launch without arguments does nothing.
                if (info == null) { return; }

                try
                {
                    // Built and initialized directly instead of through the plugin singleton.
                    ApplicationCenterContext context = new ApplicationCenterContext();
                    context.Initialize();
                    ApplicationInformationService applicationInformationService = context.CreateService<ApplicationInformationService>();
                    applicationInformationService.PushApplicationSetup(info);
                }
                catch (Exception ex)
                {
                    // Any failure while pushing the setup is only logged, and the process then
                    // exits.
                    logger.Error("写入应用安装信息。", ex);
                }
            }
        }

        /// <summary>
        /// 解析可执行程序的参数。
        /// </summary>
        /// <param name="args">参数数组。</param>
        /// <returns>可执行程序的参数所包含的信息。</returns>
        private static ApplicationSetupInformation ParseArguments(string[] args)
        {
            ApplicationSetupInformation info = null;

            string file = null;
            string data = null;

            // Example: {" a.exe ", " b.dat "} gives file "a.exe" and data "b.dat"; one argument
            // leaves data null; three or more also leave data null; a blank first argument returns
            // null.
            if (args != null && args.Length > 0)
            {
                file = args[0].Trim();
                if (!string.IsNullOrEmpty(file))
                {
                    if (args.Length == 2)
                    {
                        // 设置数据文件可以指定为第二个参数
                        data = args[1].Trim();
                    }
                    info = new ApplicationSetupInformation(file, data);
                }
            }

            return info;
        }

        /// <summary>
        /// 确保后台服务以及内置数据库引擎服务处于运行状态。
        /// </summary>
        private static void EnsureServiceStarted()
        {
            // The names are kept in locals and the controllers built inside the try blocks, so a
            // controller that cannot be used is logged with its name instead of stopping startup.
            string serviceName = ApplicationCenterProperties.Current.GetServiceName();
            try
            {
                ServiceController service = new ServiceController(serviceName);
                // Start is called only when the service is not already running.
                if (service.Status != ServiceControllerStatus.Running)
                {
                    service.Start();
                }
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("尝试启动后台服务{0}时发生错误。", serviceName), ex);
            }

            // The database engine service is considered only when it is installed.
            if (ApplicationEnvironment.IsMsdeInstalled)
            {
                string msdeServiceName = ApplicationCenterProperties.Current.GetMsdeServiceName();
                try
                {
                    ServiceController msdeService = new ServiceController(msdeServiceName);
                    if (msdeService.Status != ServiceControllerStatus.Running)
                    {
                        msdeService.Start();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(string.Format("尝试启动内置数据库引擎服务{0}时发生错误。", msdeServiceName), ex);
                }
            }
        }
    }
}
