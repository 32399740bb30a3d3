/*
 * Uninstalls an application: it stops the application's web server, removes its IIS site or
 * virtual directory and any auto-created application pool, then deletes its folders under
 * RootDirectory, and optionally its files folder and database. RootDirectory itself is deleted
 * only if nothing is left in it. The application is fixed at construction and Uninstall runs these
 * steps in this order. Failures while deleting the web root are swallowed, but an exception from
 * the IIS, later folder or database steps reaches the caller and skips the steps after it.
 */
using System.IO;
using Drarador;
using Drarador.ApplicationCenter.IIS;
using Drarador.ApplicationCenter.Database.MsSql;

namespace Drarador.ApplicationCenter.GUI
{
    /// <summary>
    /// 卸载程序。
    /// </summary>
    internal sealed class Uninstaller
    {
        /// <summary>
        /// 要卸载的网站。
        /// </summary>
        private ApplicationInformation applicationInformation;

        /// <summary>
        /// 构造生成。
        /// </summary>
        public Uninstaller(ApplicationInformation applicationInformation)
        {
            ArgumentValidation.CheckForNullReference(applicationInformation, "applicationInformation");
            this.applicationInformation = applicationInformation;
        }

        /// <summary>
        /// 卸载应用程序。
        /// </summary>
        public void Uninstall(bool deleteFiles, bool deleteDatabase)
        {
            // 首先停止WEB服务
            ApplicationCenterContext.Service<ApplicationInformationService>().StopWebServer(applicationInformation.Id);

            // 先删除IIS上关联的设置。
            ApplicationWebInformation applicationWebInformation = applicationInformation.Web;
            // IIS cleanup runs only when the W3SVC service is installed and a site name is
            // recorded; otherwise IIS is left untouched and the file steps still run.
            if (ApplicationEnvironment.IsW3SvcInstalled && !string.IsNullOrEmpty(applicationWebInformation.Site))
            {
                IIisHandler handler = IisHelper.GetHandler();
                // IsSite decides whether the whole site or only the virtual directory is removed.
                if (applicationInformation.Web.IsSite)
                {
                    handler.DeleteSite(applicationWebInformation);
                }
                else
                {
                    handler.DeleteVirtualDirectory(applicationWebInformation);
                }
                // 如果应用程序池是自己创建的，那么将其删除
                if (!string.IsNullOrEmpty(applicationWebInformation.AppPoolId) && handler.IsAutoAppPool(applicationWebInformation.AppPoolId))
                {
                    // Only a pool that the handler reports as auto-created is deleted, so a pool
                    // the user chose stays in IIS.
                    handler.DeleteAppPool(applicationWebInformation.AppPoolId, true);
                }
            }

            // 删除站点自身的相关信息。
            // 先处理目录
            string directory = Path.Combine(applicationInformation.RootDirectory, ApplicationWebInformation.WEB_ROOT_DIRECTORY);
            if (Directory.Exists(directory))
            {
                // 应付可能存在的、在Windows系统下占用文件的DLL
                // 这些文件可能被杀毒软件进行了某些操作，导致无法删除，但即便此时删除不成功，也是可以之后自己手动删除的
                // 因此这里将所有的文件都进行删除文件的操作，但是并不出现任何异常。
                foreach (string filePath in Directory.GetFiles(directory))
                {
                    // Each file gets its own try, so one locked file does not stop the others from
                    // being deleted.
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch
                    {
                    }
                }
                // The pause comes after the per-file pass and before the recursive delete. If a
                // file is still locked, the web folder stays, and the folders and database below
                // are still removed.
                System.Threading.Thread.Sleep(2000);
                try
                {
                    Directory.Delete(directory, true);
                }
                catch
                {
                }
            }
            // Unlike the web root, these deletions are not guarded: an exception here leaves
            // Uninstall and skips the files folder, the database and the root-directory check.
            directory = Path.Combine(applicationInformation.RootDirectory, ApplicationInformation.PLUGIN_DIRECTORY);
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
            directory = Path.Combine(applicationInformation.RootDirectory, "runtime");
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
            directory = Path.Combine(applicationInformation.RootDirectory, "logs");
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
            // The "files" folder is removed only when deleteFiles is true.
            if (deleteFiles)
            {
                directory = Path.Combine(applicationInformation.RootDirectory, "files");
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }

            // 然后处理数据库，如果设置了删除数据库，则删除掉对应的数据库，如果没有设置删除数据库，则什么都不处理。
            if (deleteDatabase)
            {
                // The handler is built from the global settings and the application's database
                // settings, and it is disposed right after Drop returns.
                using (MsSqlHandler mssql = new MsSqlHandler(ApplicationCenterContext.GlobalSettings, applicationInformation.Database))
                {
                    mssql.Drop(applicationInformation.RootDirectory);
                }
            }

            // 如果此时站点目录已经完全空了，则删除该目录，否则，说明存在着一些其他文件，则不删除该目录，留给用户自己处理。
            DirectoryInfo directoryInfo = new DirectoryInfo(this.applicationInformation.RootDirectory);
            // Delete is called without recursion and only after both listings are empty, so any
            // leftover keeps the root directory in place, for example the files folder kept when
            // deleteFiles is false.
            if (directoryInfo.Exists && directoryInfo.GetDirectories().Length == 0 && directoryInfo.GetFiles().Length == 0)
            {
                directoryInfo.Delete();
            }
        }
    }
}
