/*
 * Runs the tray side of the application center: it connects to the background services over .NET
 * Remoting, keeps one window per form type, and turns setup requests queued in those services into
 * installations. Initialize must run before CreateService, because it registers the client channel
 * and reads the service URL that every proxy address is built from. Create does both, and the
 * static Service and GlobalSettings members reach the context through Current, which passes Create
 * to the plugin's GetSingleton. ShowNotifyIcon starts a one-second timer whose ticks pop requests
 * and hand them to ProcessCreation. ProcessCreation asks for details in ApplicationSetupDialog,
 * installs, saves, and then uploads the package through Updater.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.IO;
using System.Windows.Forms;
using Drarador.ApplicationCenter.Database;
using Drarador.ApplicationCenter.Database.MsSql;
using Drarador.ApplicationCenter.IIS;
using Drarador.Logging;
using ICSharpCode.SharpZipLib.Zip;

namespace Drarador.ApplicationCenter.GUI
{
    /// <summary>
    /// 托盘程序的上下文：连接后台服务，显示托盘图标与窗口，并处理应用安装请求。
    /// </summary>
    public sealed class ApplicationCenterContext : ApplicationContext
    {
        private static readonly ILogger logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 本程序的配置文件，其中有远程处理客户端信道与后台服务地址。
        /// </summary>
        private const string CONFIG_FILE_NAME = "Drarador.ApplicationCenter.GUI.exe.config";

        /// <summary>
        /// 配置文件中客户端信道的名称。
        /// </summary>
        private const string CLIENT_CHANNEL_NAME = "ApplicationCenterClient";

        /// <summary>
        /// 每隔多少毫秒检查一次后台服务中待处理的应用安装请求。
        /// </summary>
        private const int SETUP_CHECK_INTERVAL = 1000;

        /// <summary>
        /// One form per form type, shared by ShowDialog and ProcessCreation. An entry stays after
        /// its form is closed and disposed, and ShowDialog replaces it later, so anyone reading an
        /// entry must check IsDisposed.
        /// </summary>
        private readonly Dictionary<Type, Form> dialogs = new Dictionary<Type, Form>();

        /// <summary>
        /// A Windows Forms timer, so its ticks run on the UI thread between messages and can call
        /// UI code directly.
        /// </summary>
        private readonly Timer setupTimer = new Timer();

        /// <summary>
        /// Null until ShowNotifyIcon runs; Dispose checks for this.
        /// </summary>
        private NotifyIcon notifyIcon;

        /// <summary>
        /// The base address set by Initialize. CreateService appends the object name to it, so it
        /// stays null until Initialize has run.
        /// </summary>
        private string serviceUrl;

        public ApplicationCenterContext()
        {
            this.setupTimer.Interval = SETUP_CHECK_INTERVAL;
            // The timer is only wired up here; it starts in ShowNotifyIcon.
            this.setupTimer.Tick += new EventHandler(this.setupTimer_Tick);
        }

        /// <summary>
        /// 创建并初始化运行中的上下文，并登记发布包文件的关联。
        /// </summary>
        public static ApplicationCenterContext Create()
        {
            ApplicationCenterContext context = new ApplicationCenterContext();
            // Initialize runs first so the returned context can create service proxies at once.
            context.Initialize();
            ApplicationEnvironment.EnsureFileAssociation();
            return context;
        }

        /// <summary>
        /// 按本程序的配置文件注册远程处理客户端信道，并读取后台服务地址。
        /// </summary>
        public void Initialize()
        {
            string configFile = Utils.Path.Combine(Platform.GetCurrentAssemblyDirectory(), CONFIG_FILE_NAME);
            // 信道在一个进程中只注册一次。
            if (ChannelServices.GetChannel(CLIENT_CHANNEL_NAME) == null)
            {
                // The second argument, false, turns off the remoting ensureSecurity check.
                RemotingConfiguration.Configure(configFile, false);
            }
            // This is read on every call, so running Initialize again picks up a changed service
            // address even though the channel stays registered.
            this.serviceUrl = ApplicationCenterProperties.GetDirectly(configFile).ServiceUrl;
        }

        /// <summary>
        /// 获取后台服务 T 的代理；服务没有应答或不在运行时记日志并返回 null。
        /// </summary>
        public T CreateService<T>() where T : class, IMaintenanceService
        {
            // For ApplicationInformationService, the object URI is serviceUrl followed by
            // ApplicationInformationService.rem. That means serviceUrl has to end with its own
            // separator, and only the type's simple name is used.
            string url = this.serviceUrl + typeof(T).Name + ".rem";
            try
            {
                T service = (T)Activator.GetObject(typeof(T), url);
                // Activator.GetObject only builds a proxy, so Hello is the first real round trip.
                // An unreachable service throws here and lands in the catch; a reachable but
                // stopped one is logged below. Both cases return null.
                if (service.Hello() == MaintenanceServiceStatus.Running)
                {
                    return service;
                }
                logger.Error(string.Format("后台服务{0}没有运行。", url));
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("无法连接后台服务{0}。", url), ex);
            }
            return null;
        }

        /// <summary>
        /// 运行中的上下文所连接的后台服务 T。
        /// </summary>
        public static T Service<T>() where T : class, IMaintenanceService
        {
            // Builds a fresh proxy and makes one Hello round trip on every call; nothing is
            // cached.
            return Current.CreateService<T>();
        }

        /// <summary>
        /// 后台服务中的全局设置。
        /// </summary>
        public static GlobalSettings GlobalSettings
        {
            // Each read goes through a new proxy, so reading this twice makes two separate sets of
            // remote calls.
            get { return Service<ApplicationInformationService>().GlobalSettings; }
        }

        private static ApplicationCenterContext Current
        {
            get { return Platform.Current.Plugin.GetSingleton<ApplicationCenterContext>(new ReturnAction<ApplicationCenterContext>(Create)); }
        }

        /// <summary>
        /// 显示托盘图标，其菜单可以打开主窗口或退出；并开始接收应用安装请求。
        /// </summary>
        public void ShowNotifyIcon()
        {
            ContextMenu menu = new ContextMenu();
            // The menu item and the double-click both go through ShowDialog, so they reuse one
            // Main window.
            menu.MenuItems.Add(Constant.TOOL_DISPLAY_NAME, delegate { this.ShowDialog<Main>(null); });
            menu.MenuItems.Add("退出", delegate { this.ExitThread(); });
            this.notifyIcon = new NotifyIcon();
            this.notifyIcon.Icon = SystemIcons.Application;
            this.notifyIcon.Text = Constant.TOOL_DISPLAY_NAME;
            this.notifyIcon.ContextMenu = menu;
            this.notifyIcon.DoubleClick += delegate { this.ShowDialog<Main>(null); };
            this.notifyIcon.Visible = true;
            // Requests are polled only once the icon is shown, so a context that never shows the
            // icon never installs anything.
            this.setupTimer.Start();
        }

        /// <summary>
        /// 以非模式方式显示 T 窗口；同一时间只有一个 T 窗口，已经打开时将其激活。
        /// </summary>
        public void ShowDialog<T>(IWin32Window owner) where T : Form, new()
        {
            Form dialog;
            // A missing or disposed entry gets a new form; a modeless form is disposed when the
            // user closes it. The entry is overwritten rather than added.
            if (!this.dialogs.TryGetValue(typeof(T), out dialog) || dialog.IsDisposed)
            {
                dialog = new T();
                this.dialogs[typeof(T)] = dialog;
            }
            // Show is skipped for a visible form, and Activate then brings an already open window
            // to the front.
            if (!dialog.Visible)
            {
                dialog.Show(owner);
            }
            dialog.Activate();
        }

        /// <summary>
        /// 按发布包安装应用：在对话框中确认根目录、站点与数据库后，解压运行库到根目录的 web 文件夹，
        /// 复制许可文件，检查站点，安装数据库（与 IIS），保存并通知后台服务；然后启动内置 WEB 服务，
        /// 通过它上传发布包。某一步失败时提示其消息，应用不会被保存。
        /// </summary>
        public void ProcessCreation(ApplicationSetupInformation applicationSetupInformation)
        {
            ApplicationInformation information;
            // The dialog is disposed at the end of this block, so Collect must run inside it.
            // Cancel or closing the dialog ends the method before anything is created.
            using (ApplicationSetupDialog dialog = new ApplicationSetupDialog(applicationSetupInformation))
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                information = dialog.Collect();
            }

            ApplicationInformationService service = this.CreateService<ApplicationInformationService>();
            try
            {
                // 根目录中已经安装过的应用保留其标识与备份设置，只更新配置。
                ApplicationInformation existing = service.GetByRootDirectory(information.RootDirectory);
                // From here on, information is the stored object refreshed with the dialog values.
                // The Id that Collect generated is dropped, and every later step (extraction path,
                // database, Save) uses the stored object.
                if (existing != null)
                {
                    existing.RefreshConfiguration(information);
                    information = existing;
                }

                GlobalSettings settings = service.GlobalSettings;
                // The settings are read once and reused below for MsSqlHandler.
                string zipFile = settings.IsBetaMode
                    ? ApplicationEnvironment.RuntimeLibrariesBetaZipFilePath : ApplicationEnvironment.RuntimeLibrariesReleaseZipFilePath;
                // A null file filter extracts every entry of the archive into the web folder.
                new FastZip().ExtractZip(zipFile, information.Web.PhysicalPath, null);
                // For example, a license file named site.lic is copied into the web folder as
                // site.lic, replacing any file with that name.
                if (!string.IsNullOrEmpty(applicationSetupInformation.LicenseFilePath))
                {
                    File.Copy(applicationSetupInformation.LicenseFilePath,
                        Path.Combine(information.Web.PhysicalPath, Path.GetFileName(applicationSetupInformation.LicenseFilePath)), true);
                }
                // The version refresh and the site check run only after the runtime libraries and
                // the license are in place.
                information.RefreshPlatformVersion();
                information.Web.Check();
                using (MsSqlHandler handler = new MsSqlHandler(settings, information.Database))
                {
                    handler.Install();
                }
                // IIS setup and file permissions are skipped when the W3SVC service is not
                // installed. IisHelper.GetHandler throws for IIS versions it cannot map, and that
                // exception ends in the catch below.
                if (ApplicationEnvironment.IsW3SvcInstalled)
                {
                    IisHelper.GetHandler().Install(information.Web);
                    information.ProcessFileAccessPermission();
                }
                // Save and the notifications come after every install step. Files that were
                // extracted or copied before a failing step are not removed here.
                service.Save(information);
                service.InformChanged(information);
                this.CreateService<ApplicationDatabaseService>().InformChanged(information);
            }
            catch (Exception ex)
            {
                logger.Error("安装应用时发生错误。", ex);
                MessageBox.Show(ex.Message, "安装应用失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Returning here means the upload below is attempted only after a successful
                // install.
                return;
            }

            // 已经打开的主窗口列出新安装的应用。
            Form main;
            // The main window is refreshed before the upload, so the new application is listed
            // even if the upload fails. A window that is not open shows the new application when
            // its next instance loads.
            if (this.dialogs.TryGetValue(typeof(Main), out main) && !main.IsDisposed)
            {
                ((Main)main).RefreshList();
            }

            try
            {
                // EnsureWebServer runs before TryGet, so Updater gets the service's copy after the
                // web server has been set up. If the upload fails after a successful install,
                // Main's update button runs the same sequence again.
                service.EnsureWebServer(information.Id);
                service.TryGet(information.Id, out information);
                new Updater(information, applicationSetupInformation.PublishingFilePath).Update();
                MessageBox.Show(string.Format("应用{0}已安装。", information.FriendlyName), "安装成功",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                logger.Error("上传发布包时发生错误。", ex);
                MessageBox.Show(ex.Message, "上传发布包失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 把后台服务中待处理的应用安装请求交给 ProcessCreation。
        /// </summary>
        private void setupTimer_Tick(object sender, EventArgs e)
        {
            // When the service is unreachable, CreateService logs an error and returns null, so
            // polling retries, and logs, every second.
            ApplicationInformationService service = this.CreateService<ApplicationInformationService>();
            ApplicationSetupInformation info = service == null ? null : service.PopApplicationSetup();
            if (info != null)
            {
                // The timer is stopped while ProcessCreation runs, because its modal dialogs pump
                // messages that would otherwise deliver more ticks and start a second
                // installation. The finally block restarts it even when an exception escapes.
                this.setupTimer.Stop();
                try
                {
                    this.ProcessCreation(info);
                }
                finally
                {
                    this.setupTimer.Start();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.setupTimer.Dispose();
                if (this.notifyIcon != null)
                {
                    // Hiding the icon first removes it from the tray at once, instead of leaving
                    // it there until the mouse passes over it.
                    this.notifyIcon.Visible = false;
                    this.notifyIcon.Dispose();
                }
                // Forms the user has already closed are in this collection too and are disposed
                // again here.
                foreach (Form dialog in this.dialogs.Values)
                {
                    dialog.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
