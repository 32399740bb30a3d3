/*
 * Describes one installed application as a serializable record: its id, root directory and
 * detected platform version, its web binding, database and backup settings, and switches such as
 * debug, tracing and compression. Assigning Backup sets the assigned object's Owner to this
 * record. FriendlyName and GetDefaultBackupSubdirectory derive a display name and a backup folder
 * name from the web binding when present, otherwise from the root directory or the id.
 * RefreshConfiguration copies editable settings from another record, and
 * ProcessFileAccessPermission grants change access on the application's folders through Cacls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
namespace Drarador.ApplicationCenter
{
    [Serializable]
    public sealed class ApplicationInformation
    {
        public const string PLUGIN_DIRECTORY = "plugins";
        private Guid id;
        private string rootDirectory;
        private Version platformVersion;

        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        public string RootDirectory
        {
            get { return rootDirectory; }
            set { rootDirectory = value; }
        }

        public Version PlatformVersion
        {
            get { return platformVersion; }
            set { platformVersion = value; }
        }

        /// <summary>
        /// Leaves PlatformVersion unchanged when the root directory, web\bin\Drarador.dll or its
        /// version info is missing. Otherwise it takes all four file version parts.
        /// </summary>
        public void RefreshPlatformVersion()
        {
            if (string.IsNullOrEmpty(RootDirectory))
                return;
            if (!Directory.Exists(RootDirectory))
                return;
            // For example, root D:\X gives D:\X\web\bin\Drarador.dll, where "web" is the
            // WEB_ROOT_DIRECTORY constant of ApplicationWebInformation.
            string path = Utils.Path.Combine(RootDirectory, ApplicationWebInformation.WEB_ROOT_DIRECTORY, "bin", "Drarador.dll");
            if (!File.Exists(path))
                return;
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
            if (info == null)
                return;
            platformVersion = new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
        }

        /// <summary>
        /// This relative default is resolved against Web.PhysicalPath by
        /// ProcessFileAccessPermission, so with a physical path of D:\X\web it denotes D:\X\files.
        /// </summary>
        private string fileStorageRootPath = @"..\files";

        private string runtimeDirectory = @"..\runtime";

        private string cookieName = "application";

        private bool webCompressed = true;

        private bool fixIis7;

        /// <summary>
        /// Excluded from XML serialization, so after XmlSerializer deserializes a record this stays
        /// at its default of false.
        /// </summary>
        [XmlIgnore]
        public bool FixIis7 {
            get { return fixIis7; }
            set { fixIis7 = value; }
        }

        private ApplicationWebInformation web;

        public ApplicationWebInformation Web
        {
            get { return web; }
            set { web = value; }
        }

        private ApplicationDatabaseInformation database;

        public ApplicationDatabaseInformation Database
        {
            get { return database; }
            set { database = value; }
        }

        private ApplicationBackupInformation backup;

        public ApplicationBackupInformation Backup
        {
            get { return backup; }
            set{
                // Owner is set before the backup is stored so the backup settings can reach this
                // record. Assigning null clears the reference without touching the previous
                // object's Owner.
                if (value != null)
                    value.Owner = this;
                backup = value;}
        }

        [XmlIgnore]
        public string FriendlyName
        {
            get
            {
                if (Web == null)
                {
                    if (string.IsNullOrEmpty(RootDirectory))
                        return Id.ToString();
                    return RootDirectory;
                }
                return Web.GetUrl();
            }
        }

        /// <summary>
        /// 获取此应用的默认备份子目录名，以确保不同应用的默认备份子目录名不会发生重复。
        /// </summary>
        internal string GetDefaultBackupSubdirectory()
        {
            // For example, without web settings a root of D:\Apps\Site1 becomes D#Apps#Site1. With
            // web settings the name has the form localhost@8080#app.
            if (Web == null)
            {
                if (string.IsNullOrEmpty(RootDirectory))
                    return Id.ToString();
                // The drive colon is dropped and separators become "#", so the whole root path forms
                // one folder name under the backup root.
                return RootDirectory.Replace(":", string.Empty).Replace("\\", "#").Replace("/", "#");
            }
            return Web.GetKey();
        }

        public string FileStorageRootPath
        {
            get { return fileStorageRootPath; }
            set { fileStorageRootPath = value; }
        }

        public string RuntimeDirectory
        {
            get { return runtimeDirectory; }
            set { runtimeDirectory = value; }
        }

        private bool debug;

        public bool Debug
        {
            get { return debug; }
            set { debug = value; }
        }

        private bool selfCorrecting;

        public bool SelfCorrecting
        {
            get { return selfCorrecting; }
            set { selfCorrecting = value; }
        }

        

        private bool traceEnable;

        public bool TraceEnable
        {
            get { return traceEnable; }
            set { traceEnable = value; }
        }

        private bool performance;

        public bool Performance
        {
            get { return performance; }
            set { performance = value; }
        }

        public string CookieName
        {
            get { return cookieName; }
            set { cookieName = value; }
        }

        public bool WebCompressed
        {
            get { return webCompressed; }
            set { webCompressed = value; }
        }

        private bool enableWakeup;

        /// <summary>
        /// 开启IIS周期性访问，自动唤醒被挂起（休眠）的应用服务
        /// </summary>
        public bool EnableWakeUp
        {
            get { return enableWakeup; }
            set { enableWakeup = value; }
        }

        private bool fullRequestLog;
        /// <summary>
        /// 开启完整请求的日志
        /// </summary>
        public bool FullRequestLog
        {
            get { return fullRequestLog; }
            set { fullRequestLog = value; }
        }
        
        public void RefreshConfiguration(ApplicationInformation applicationInformation)
        {
            // Copies only the editable configuration. Id, RootDirectory, PlatformVersion, Backup,
            // Performance, EnableWakeUp, FullRequestLog and FixIis7 keep their current values.
            ArgumentValidation.CheckForNullReference(applicationInformation, "applicationInformation");

            // Web and Database are replaced by their Clone results. A null value on the source
            // leaves the current value in place instead of clearing it.
            if (applicationInformation.Web != null)
                this.web = applicationInformation.Web.Clone();
            if (applicationInformation.Database != null)
                this.database = applicationInformation.Database.Clone();
            this.fileStorageRootPath = applicationInformation.FileStorageRootPath;
            this.runtimeDirectory = applicationInformation.RuntimeDirectory;
            this.selfCorrecting = applicationInformation.SelfCorrecting;
            this.debug = applicationInformation.Debug;
            this.traceEnable = applicationInformation.TraceEnable;
            this.cookieName = applicationInformation.CookieName;
            this.webCompressed = applicationInformation.WebCompressed;
        }

        public void ProcessFileAccessPermission()
        {
            // The root gets a non-recursive grant. The logs and runtime folders get recursive
            // grants, but only if they already exist.
            new Cacls(this.RootDirectory, false).Run(TextWriter.Null);

            string logsDirectory = Path.Combine(this.RootDirectory, "logs");
            if (Directory.Exists(logsDirectory))
                new Cacls(logsDirectory, true).Run(TextWriter.Null);

            // This local path is always RootDirectory\runtime and does not use the
            // RuntimeDirectory property.
            string runtimeDirectory = Path.Combine(this.RootDirectory, "runtime");
            if (Directory.Exists(runtimeDirectory))
                new Cacls(runtimeDirectory, true).Run(TextWriter.Null);

            string fileStorageDirectory;
            // A path starting with "." is relative to Web.PhysicalPath, so Web must be set in that
            // case; any other value is used as given. DirectoryInfo.FullName collapses ".."
            // segments before the path reaches Cacls, for example turning D:\X\web\..\files into
            // D:\X\files.
            if (this.FileStorageRootPath.StartsWith("."))
                fileStorageDirectory = Path.Combine(Web.PhysicalPath, this.FileStorageRootPath);
            else
                fileStorageDirectory = this.FileStorageRootPath;
            Utils.EnsureDirectory(fileStorageDirectory);
            new Cacls(new DirectoryInfo(fileStorageDirectory).FullName, true).Run(TextWriter.Null);
        }
    }
}
