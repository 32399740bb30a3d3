/*
 * Manages IIS 5 and 6 sites, virtual directories and application pools through the metabase,
 * reached as DirectoryServices entries under the local W3SVC node. Install validates the request,
 * on IIS 6 creates a numbered pool when none was given, creates either a site or a virtual
 * directory, and then runs aspnet_regiis against the new metabase path. The listing methods walk
 * the all-digit site entries and the direct children of each site's ROOT, keeping only those whose
 * physical path passes the base class's application check. The Type reported by the sealed
 * subclass decides whether pool ids are read and written.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;

namespace Drarador.ApplicationCenter.IIS
{
    /// <summary>
    /// Iis56Handler 类，表示适用于 IIS 5.0 及 6.0 版本的管理器。
    /// </summary>
    public abstract class Iis56Handler : AbstractIisHandler
    {
        /// <summary>
        /// Every metabase path here is built from this root: sites are its children named by
        /// number, and pools sit under its "AppPools" child.
        /// </summary>
        private const string PATH_ROOT = "IIS://127.0.0.1/W3SVC";
        /// <summary>
        /// CreateAppPool names pools with this prefix plus a number, and IsAutoAppPool recognises
        /// them only by this prefix, so changing it means pools carrying another prefix no longer
        /// count as auto-created.
        /// </summary>
        private const string APP_POOL_PREFIX = "InfoSeries_v25_";

        #region IIisHandler 成员

        /// <summary>
        /// 安装 Web 应用程序。
        /// </summary>
        /// <param name="webInformation">要安装的 Web 应用程序信息。</param>
        public override void Install(ApplicationWebInformation webInformation)
        {
            ArgumentValidation.CheckForNullReference(webInformation, "webInformation");
            webInformation.Check();
            // A pool is created only on IIS 6 and only when the caller gave none; the new id is
            // written back into webInformation so SetVirtualDirectoryProperties assigns it to the
            // new application.
            if (this.Type == IisType.IIS6 && string.IsNullOrEmpty(webInformation.AppPoolId))
            {
                webInformation.AppPoolId = CreateAppPool();
            }
            if (webInformation.IsSite)
            {
                // A failure is wrapped with the original as inner exception so callers can tell
                // site creation from directory creation; RegisterAspNetMapping is then not
                // reached.
                try
                {
                    CreateSite(webInformation);
                }
                catch (Exception ex)
                {
                    throw new IisSiteCreatingException(null, ex);
                }
            }
            else
            {
                try
                {
                    CreateVirtualDirectory(webInformation);
                }
                catch (Exception ex)
                {
                    throw new IisVirtualDirectoryCreatingException(null, ex);
                }
            }

            // This must run after creation, because aspnet_regiis is pointed at the metabase path,
            // which for a new site uses the id CreateSite wrote into webInformation.Site.
            RegisterAspNetMapping(webInformation);
        }

        /// <summary>
        /// 获取当前计算机上的 Web 应用程序集合。
        /// </summary>
        /// <returns>Web 应用程序集合。</returns>
        public override List<ApplicationWebInformation> GetAll()
        {
            List<ApplicationWebInformation> webInformations = new List<ApplicationWebInformation>();

            DirectoryEntry root = new DirectoryEntry(PATH_ROOT);
            foreach (DirectoryEntry site in root.Children)
            {
                // Only children whose names are all digits are treated as sites, so "1" is read
                // while "AppPools" is skipped.
                if (IsSiteEntry(site))
                {
                    ApplicationWebInformation siteInformation = new ApplicationWebInformation();
                    siteInformation.Site = site.Name;
                    // Port, host header and comment are read once here and reach every virtual
                    // directory entry through Clone below.
                    ReadSite(site, siteInformation);

                    DirectoryEntry rootDirectory = new DirectoryEntry(site.Path + "/ROOT");
                    // The site root is listed only when its own path is an application, but its
                    // virtual directories are scanned either way.
                    if (IsApplication(rootDirectory))
                    {
                        ReadInformation(rootDirectory, siteInformation);
                        webInformations.Add(siteInformation);
                    }

                    foreach (DirectoryEntry virtualDirectory in rootDirectory.Children)
                    {
                        if (IsApplication(virtualDirectory))
                        {
                            // Cloning gives each directory the site's binding and comment, then
                            // its own name, path and pool are set on the copy.
                            ApplicationWebInformation virtualDirectoryInformation = siteInformation.Clone();
                            virtualDirectoryInformation.VirtualDirectory = virtualDirectory.Name;
                            ReadInformation(virtualDirectory, virtualDirectoryInformation);
                            webInformations.Add(virtualDirectoryInformation);
                        }
                        virtualDirectory.Dispose();
                    }
                    rootDirectory.Dispose();
                }
                site.Dispose();
            }
            root.Dispose();

            return webInformations;
        }

        /// <summary>
        /// 获取 IIS 服务器上的 Web 站点集合。
        /// </summary>
        /// <returns>Web 站点集合。</returns>
        public override List<IisSiteInformation> GetSites()
        {
            // Any exception while reading the metabase yields an empty list instead of
            // propagating.
            try
            {
                List<IisSiteInformation> sites = new List<IisSiteInformation>();
                DirectoryEntry root = new DirectoryEntry(PATH_ROOT);
                foreach (DirectoryEntry item in root.Children)
                {
                    int index = 0;
                    // Names that parse as integers become Index, e.g. "1" gives Index 1, and
                    // non-numeric children are skipped; a site without ServerComment gets an empty
                    // Name.
                    if (int.TryParse(item.Name, out index))
                    {
                        IisSiteInformation siteInformation = new IisSiteInformation();
                        siteInformation.Index = index;
                        siteInformation.Name = ReadProperty<string>(item.Properties, "ServerComment", string.Empty);
                        sites.Add(siteInformation);
                    }
                }
                return sites;
            }
            catch
            {
                return new List<IisSiteInformation>();
            }
        }

        /// <summary>
        /// 获取新的站点标识。
        /// </summary>
        /// <returns>新的站点标识。</returns>
        private static int GetNewSiteId()
        {
            DirectoryEntry root = new DirectoryEntry(PATH_ROOT);
            // Returns one past the highest id among IIsWebServer children, or 1 when there are
            // none; e.g. sites 1, 2 and 5 give 6, and gaps such as 3 and 4 are not reused.
            int newId = 1;
            foreach (DirectoryEntry site in root.Children)
            {
                if (site.SchemaClassName == "IIsWebServer")
                {
                    int index = Convert.ToInt32(site.Name);
                    if (index >= newId)
                    {
                        newId = index + 1;
                    }
                }
            }
            return newId;
        }

        /// <summary>
        /// 创建 Web 站点。
        /// </summary>
        /// <param name="webInformation">要创建的 Web 站点的信息。</param>
        public override void CreateSite(ApplicationWebInformation webInformation)
        {
            DirectoryEntry root = new DirectoryEntry(PATH_ROOT);
            // Throws ArgumentException before anything is written when an existing site already
            // has the same binding string.
            CheckSiteServerBinding(webInformation);

            int newId = GetNewSiteId();
            // Written back so RegisterAspNetMapping and the caller can find the new site by its
            // id.
            webInformation.Site = newId.ToString();

            // The ADSI "Create" call makes the site node with the numeric id; its values are
            // staged with "Put" and persisted by "SetInfo".
            DirectoryEntry website = (DirectoryEntry)root.Invoke("Create", "IIsWebServer", newId);
            website.Invoke("Put", "ServerComment", webInformation.SiteComment);
            website.Invoke("Put", "ServerBindings", webInformation.GetServerBinding());
            website.Invoke("Put", "ServerState", 2);
            website.Invoke("Put", "DefaultDoc", "Default.aspx");
            website.Invoke("Put", "ServerAutoStart", 1);
            website.Invoke("SetInfo");

            // The ROOT directory is added and made an application with AppCreate, then committed
            // along with the site so the node exists before its properties are set.
            DirectoryEntry virtualDirectory = website.Children.Add("ROOT", "IISWebVirtualDir");
            virtualDirectory.Invoke("AppCreate", true);
            virtualDirectory.CommitChanges();
            website.CommitChanges();

            // Properties go into the cache of the already created node and need this second commit
            // to be stored.
            SetVirtualDirectoryProperties(virtualDirectory, webInformation);
            virtualDirectory.CommitChanges();
        }

        /// <summary>
        /// 删除 Web 站点。
        /// </summary>
        /// <param name="webInformation">要删除的 Web 站点的信息。</param>
        public override void DeleteSite(ApplicationWebInformation webInformation)
        {
            DirectoryEntry root = new DirectoryEntry(PATH_ROOT);
            // Sites are matched by their numeric name against webInformation.Site; only the first
            // match is deleted, with its whole subtree, and with no match the commit still runs
            // but nothing is removed.
            foreach (DirectoryEntry site in root.Children)
            {
                if (site.Name == webInformation.Site)
                {
                    site.DeleteTree();
                    break;
                }
            }
            root.CommitChanges();
        }

        /// <summary>
        /// 创建 Web 站点下的虚拟目录。
        /// </summary>
        /// <param name="webInformation">要创建的虚拟目录的信息。</param>
        public override void CreateVirtualDirectory(ApplicationWebInformation webInformation)
        {
            // The parent is the ROOT of an existing site whose id comes from webInformation.Site.
            DirectoryEntry root = new DirectoryEntry(PATH_ROOT + "/" + webInformation.Site + "/ROOT");
            // Port, host header and comment are read from the parent site into webInformation,
            // overwriting whatever the caller had set.
            ReadSite(root.Parent, webInformation);
            // The new directory is created and made an application, then committed before
            // SetVirtualDirectoryProperties fills it in, as in CreateSite.
            DirectoryEntry virtualDirectory = root.Children.Add(webInformation.VirtualDirectory, "IIsWebVirtualDir");
            virtualDirectory.Invoke("AppCreate", true);
            virtualDirectory.CommitChanges();
            root.CommitChanges();

            SetVirtualDirectoryProperties(virtualDirectory, webInformation);
            virtualDirectory.CommitChanges();
        }

        /// <summary>
        /// Shared by CreateSite and CreateVirtualDirectory; it only fills the entry's property
        /// cache, so each caller commits afterwards.
        /// </summary>
        private void SetVirtualDirectoryProperties(DirectoryEntry virtualDirectory, ApplicationWebInformation webInformation)
        {
            virtualDirectory.Properties["KeyType"][0] = "IIsWebVirtualDir";
            virtualDirectory.Properties["DirBrowseFlags"][0] = 1073741886;
            virtualDirectory.Properties["AccessFlags"][0] = 513;
            virtualDirectory.Properties["AppIsolated"][0] = 2;

            // A site's ROOT has an empty VirtualDirectory, so only virtual directories get an
            // AppFriendlyName here.
            if (!string.IsNullOrEmpty(webInformation.VirtualDirectory))
            {
                virtualDirectory.Properties["AppFriendlyName"][0] = webInformation.VirtualDirectory;
            }

            virtualDirectory.Properties["Path"][0] = webInformation.PhysicalPath;
            // Written only on IIS 6, where Install has already filled in AppPoolId when the caller
            // left it empty.
            if (this.Type == IisType.IIS6 && !string.IsNullOrEmpty(webInformation.AppPoolId))
            {
                virtualDirectory.Properties["AppPoolId"][0] = webInformation.AppPoolId;
            }
            virtualDirectory.Properties["DefaultDoc"][0] = "Default.aspx";
        }

        /// <summary>
        /// 删除 Web 应用程序站点下的虚拟目录。
        /// </summary>
        /// <param name="webInformation">要删除的虚拟目录的信息。</param>
        public override void DeleteVirtualDirectory(ApplicationWebInformation webInformation)
        {
            DirectoryEntry root = new DirectoryEntry(PATH_ROOT + "/" + webInformation.Site + "/ROOT");
            // Each child whose name equals the requested directory is deleted with its subtree;
            // with no match only the commit runs.
            foreach (DirectoryEntry virtualDirectory in root.Children)
            {
                if (virtualDirectory.Name == webInformation.VirtualDirectory)
                {
                    virtualDirectory.DeleteTree();
                }
            }
            root.CommitChanges();
        }

        /// <summary>
        /// 获取应用程序池列表。
        /// </summary>
        /// <returns>应用程序池列表。</returns>
        public override List<AppPoolInformation> GetAppPools()
        {
            List<AppPoolInformation> appPools = new List<AppPoolInformation>();

            // On an exception the pools gathered so far are returned, so a failure partway through
            // gives a partial list rather than an error.
            try
            {
                DirectoryEntry root = new DirectoryEntry(PATH_ROOT + "/AppPools");
                foreach (DirectoryEntry appPool in root.Children)
                {
                    // Children whose KeyType is missing or different are skipped, so only entries
                    // of the pool class are listed.
                    if (ReadProperty<string>(appPool.Properties, "KeyType", null) != "IIsApplicationPool")
                    {
                        continue;
                    }

                    AppPoolInformation appPoolInformation = new AppPoolInformation();
                    appPoolInformation.Id = appPool.Name;
                    appPools.Add(appPoolInformation);
                }

                return appPools;
            }
            catch
            {
                return appPools;
            }
        }

        /// <summary>
        /// 表示应用程序池是否是程序自动创建的。
        /// </summary>
        /// <param name="appPoolId">应用程序池的标识。</param>
        /// <returns>如果应用程序池是自动创建则为 true，否则为 false。</returns>
        public override bool IsAutoAppPool(string appPoolId)
        {
            ArgumentValidation.CheckForNullReference(appPoolId, "appPoolId");
            // The decision rests on the name alone: "InfoSeries_v25_3" counts as auto-created, and
            // so would a pool made by hand with the same prefix.
            return appPoolId.StartsWith(APP_POOL_PREFIX);
        }

        /// <summary>
        /// 删除应用程序池。
        /// </summary>
        /// <param name="appPoolId">要删除的应用程序池的标识。</param>
        /// <param name="ignoreIfUsing">如果应用程序池正被使用，则忽略操作。</param>
        public override void DeleteAppPool(string appPoolId, bool ignoreIfUsing)
        {
            ArgumentValidation.CheckForNullReference(appPoolId, "appPoolId");
            // Usage is looked up in every site's ROOT and its direct children; when the pool is in
            // use, ignoreIfUsing chooses between returning quietly and throwing.
            if (AppPoolIsUsing(appPoolId))
            {
                if (ignoreIfUsing)
                {
                    return;
                }
                else
                {
                    throw new ArgumentException(string.Format("应用程序池{0}正在被使用，不能删除。", appPoolId));
                }
            }

            DirectoryEntry appPools = new DirectoryEntry(PATH_ROOT + "/AppPools");
            // Only the first pool with this exact name is deleted; an unknown id deletes nothing
            // and raises no error.
            foreach (DirectoryEntry item in appPools.Children)
            {
                if (item.Name == appPoolId)
                {
                    item.DeleteTree();
                    break;
                }
            }
            appPools.CommitChanges();
        }

        /// <summary>
        /// 判断应用程序池是否启用 32 位应用程序支持。
        /// </summary>
        /// <param name="appPoolId">应用程序池标识。</param>
        /// <returns>如果启用 32 位应用程序支持则为 true，否则为false。</returns>
        public override bool IsForce32BitMode(string appPoolId)
        {
            // On IIS 5 and 6 every pool reports false, whatever appPoolId is.
            return false;
        }

        /// <summary>
        /// 判断应用程序池的标识是否是本地系统。
        /// </summary>
        /// <param name="appPoolId">应用程序池标识。</param>
        /// <returns>如果标识是本地系统则为 true，否则为 false。</returns>
        public override bool IsAppPoolIdentityTypeLocalSystem(string appPoolId)
        {
            // Any failure, such as no pool with this id, a missing property or a value that is not
            // an int, returns false, the same answer as for a pool with another identity.
            try
            {
                DirectoryEntry appPools = new DirectoryEntry(PATH_ROOT + "/AppPools");
                DirectoryEntry item = appPools.Children.Find(appPoolId);
                return ((int)item.Properties["AppPoolIdentityType"][0] == 0);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 更改应用程序池的标识。
        /// </summary>
        /// <param name="appPoolId">要更改应用程序池的标识。</param>
        /// <param name="toLocalSystem">如果为 true，则表示改为本地系统，否则为网络服务。</param>
        public override void ChangeAppPoolIdentityType(string appPoolId, bool toLocalSystem)
        {
            // Unlike the read above, failures propagate here; Children.Find throws when no pool
            // has this id.
            DirectoryEntry appPools = new DirectoryEntry(PATH_ROOT + "/AppPools");
            DirectoryEntry item = appPools.Children.Find(appPoolId);
            item.Properties["AppPoolIdentityType"][0] = toLocalSystem ? 0 : 2; // 0 = 本地系统，1 = 本地服务，2 = 网络服务
            item.CommitChanges();
        }

        /// <summary>
        /// 确保 Web 扩展中 ASP.NET 2.0
        /// </summary>
        public override void EnsureWebExtensionASP_NET_2_0()
        {
            DirectoryEntry entry = new DirectoryEntry(PATH_ROOT);
            // Each entry is a string whose leading "0," or "1," the loop treats as the extension's
            // state.
            PropertyValueCollection restrictionList = entry.Properties["WebSvcExtRestrictionList"];

            for (int i = 0; i < restrictionList.Count; i++)
            {
                // An entry starting with "0," that mentions ASP.NET v2.0.50727 becomes "1," plus
                // the same remainder, since Substring(2) drops exactly those two characters; other
                // entries are left as they are.
                string item = (string)restrictionList[i];

                // 如果包括 ASP.NET 2.0，且状态不是“打开”
                if (item.Contains("ASP.NET v2.0.50727") && item.StartsWith("0,"))
                {
                    // 更改状态为“打开”
                    restrictionList[i] = "1," + item.Substring(2);
                }
            }

            // Indexer writes stay in the cache until this commit, which runs even when no entry
            // changed.
            entry.CommitChanges();
        }

        #endregion
        #region Helper 方法

        /// <summary>
        /// 创建新的应用程序池。
        /// </summary>
        /// <returns>新应用程序池的标识。</returns>
        private static string CreateAppPool()
        {
            // The name is computed from the pools present at this moment, and the pool is then
            // created under that name.
            string appPoolName = GetNewAppPoolName();
            CreateAppPool(appPoolName);
            return appPoolName;
        }

        /// <summary>
        /// 创建新的应用程序池。
        /// </summary>
        /// <param name="appPoolName">新应用程序池的名称。</param>
        private static void CreateAppPool(string appPoolName)
        {
            DirectoryEntry root = new DirectoryEntry(PATH_ROOT + "/AppPools");
            DirectoryEntry appPool = root.Children.Add(appPoolName, "IIsApplicationPool");
            appPool.Properties["AppPoolIdentityType"][0] = 2; // 0 = 本地系统，1 = 本地服务，2 = 网络服务
            // ManagedRuntimeVersion is written only when the new entry's property collection
            // already contains it.
            if (appPool.Properties.Contains("ManagedRuntimeVersion"))
            {
                appPool.Properties["ManagedRuntimeVersion"][0] = "v2.0";
            }
            appPool.CommitChanges();
        }

        /// <summary>
        /// 获取新的应用程序池标识。
        /// </summary>
        /// <returns>新的应用程序池标识。</returns>
        private static string GetNewAppPoolName()
        {
            Dictionary<string, string> dictAppPoolNames = new Dictionary<string, string>();
            DirectoryEntry appRoot = new DirectoryEntry(PATH_ROOT + "/AppPools");
            // Returns one past the largest number found after the prefix, or prefix plus "1" when
            // none exist; e.g. InfoSeries_v25_1 and InfoSeries_v25_4 give InfoSeries_v25_5, while
            // InfoSeries_v25_x is ignored because its suffix does not parse.
            int maxValue = 0;
            foreach (DirectoryEntry item in appRoot.Children)
            {
                dictAppPoolNames.Add(item.Name, item.Name);
                int itemValue = 0;
                if (item.Name.StartsWith(APP_POOL_PREFIX) &&
                    int.TryParse(item.Name.Substring(APP_POOL_PREFIX.Length), out itemValue))
                {
                    maxValue = Math.Max(maxValue, itemValue);
                }
            }
            return APP_POOL_PREFIX + (maxValue + 1).ToString();
        }

        /// <summary>
        /// Checks every all-digit site's ROOT and the direct children of ROOT for an exact,
        /// case-sensitive AppPoolId match; directories nested deeper are not examined.
        /// </summary>
        private static bool AppPoolIsUsing(string appPoolId)
        {
            DirectoryEntry root = new DirectoryEntry(PATH_ROOT);
            foreach (DirectoryEntry site in root.Children)
            {
                if (IsSiteEntry(site))
                {
                    DirectoryEntry rootDirectory = new DirectoryEntry(site.Path + "/ROOT");
                    if (ReadProperty<string>(rootDirectory.Properties, "AppPoolId", null) == appPoolId)
                    {
                        return true;
                    }

                    foreach (DirectoryEntry virtualDirectory in rootDirectory.Children)
                    {
                        if (ReadProperty<string>(virtualDirectory.Properties, "AppPoolId", null) == appPoolId)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 判断指定的目录项是否是站点类型目录项。
        /// </summary>
        /// <param name="entry">判断的目录项。</param>
        /// <returns>如果是站点类型则返回 true，否则返回 false。</returns>
        private static bool IsSiteEntry(DirectoryEntry entry)
        {
            // Every character must be a digit, so "3" and "12" pass while "AppPools" fails on its
            // first letter.
            return Utils.TrueOfAll<char>(entry.Name, chr => char.IsDigit(chr));
        }

        /// <summary>
        /// 根据目录项读取站点信息。
        /// </summary>
        /// <param name="entry">提供信息的目录项。</param>
        /// <param name="information">要读取到的信息对象。</param>
        private static void ReadSite(DirectoryEntry entry, ApplicationWebInformation information)
        {
            // Only the first ServerBindings value is read and split on colons; ":8080:shop" gives
            // Port 8080 and HostHeader "shop", ":80:" gives an empty host header, and a value
            // without exactly three parts leaves Port and HostHeader unchanged.
            string serverBinding = ReadProperty<string>(entry.Properties, "ServerBindings", null);
            if (!string.IsNullOrEmpty(serverBinding))
            {
                string[] parts = serverBinding.Split(':');
                if (parts.Length == 3)
                {
                    information.Port = int.Parse(parts[1]);
                    information.HostHeader = parts[2];
                }
            }

            // Always overwritten, becoming null when the site has no ServerComment.
            information.SiteComment = ReadProperty<string>(entry.Properties, "ServerComment", null);
        }

        /// <summary>
        /// 检查站点服务器绑定冲突。
        /// </summary>
        /// <param name="webInformation">要检查的站点信息。</param>
        private static void CheckSiteServerBinding(ApplicationWebInformation webInformation)
        {
            DirectoryEntry related = TryFindSiteByServerBinding(webInformation);
            if (related == null)
            {
                return;
            }

            // The message names the conflicting site by its ServerComment, or by its numeric id
            // when it has none.
            string relatedComment = ReadProperty<string>(related.Properties, "ServerComment", related.Name);
            throw new ArgumentException(
                string.Format("端口+主机头绑定与已存在站点“{0}”发生冲突。", relatedComment));
        }

        /// <summary>
        /// 尝试查找已存在的包含相同端口和主机头绑定的站点，并返回它。
        /// </summary>
        /// <param name="webInformation">要验证的站点信息。</param>
        /// <returns>如果存在冲突绑定站点则返回它的信息，否则返回 null。</returns>
        private static DirectoryEntry TryFindSiteByServerBinding(ApplicationWebInformation webInformation)
        {
            // The requested binding string is compared, ignoring case, with every binding of each
            // all-digit site, so a site with several bindings conflicts if any one of them
            // matches.
            string serverBinding = webInformation.GetServerBinding();
            DirectoryEntry root = new DirectoryEntry(PATH_ROOT);
            foreach (DirectoryEntry site in root.Children)
            {
                if (!IsSiteEntry(site))
                {
                    continue;
                }

                PropertyValueCollection serverBindings = site.Properties["ServerBindings"];
                if (serverBindings == null || serverBindings.Count == 0)
                {
                    continue;
                }

                foreach (string value in serverBindings)
                {
                    if (string.Equals(value, serverBinding, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return site;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 判断目录项对应的物理路径是否是应用程序路径。
        /// </summary>
        /// <param name="entry">判断的目录项。</param>
        /// <returns>如果物理路径是应用程序则为 true，否则为 false。</returns>
        private static bool IsApplication(DirectoryEntry entry)
        {
            // An entry without a Path gives null, which IsApplicationWithoutException treats as
            // not an application.
            string physicalPath = ReadProperty<string>(entry.Properties, "Path", null);
            return IsApplicationWithoutException(physicalPath);
        }

        /// <summary>
        /// 根据目录项读取应用程序信息。
        /// </summary>
        /// <param name="entry">提供信息的目录项。</param>
        /// <param name="information">要读取到的信息对象。</param>
        private void ReadInformation(DirectoryEntry entry, ApplicationWebInformation information)
        {
            // The throwing overload is used, so an entry without Path raises ArgumentException; in
            // GetAll this is reached only after IsApplication has found a Path.
            information.PhysicalPath = ReadProperty<string>(entry.Properties, "Path");

            // Pool ids are read only on IIS 6; on IIS 5 AppPoolId keeps whatever value it already
            // had.
            if (this.Type == IisType.IIS6)
            {
                information.AppPoolId = ReadProperty<string>(entry.Properties, "AppPoolId", null);
            }
        }

        /// <summary>
        /// 使用 aspnet_regiis.exe 程序注册 ASP.NET 版本映射。
        /// </summary>
        /// <param name="webInformation">Web 应用程序信息。</param>
        private static void RegisterAspNetMapping(ApplicationWebInformation webInformation)
        {
            // The tool is looked up in the directory of the assembly that defines System.Object,
            // the runtime directory of the running framework.
            string aspnetRegiisPath = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "aspnet_regiis.exe");
            ProcessRunner runner = new ProcessRunner();
            runner.OutputWriter = TextWriter.Null;

            string metaPath;
            if (webInformation.IsSite)
            {
                metaPath = "W3SVC/" + webInformation.Site + "/ROOT";
            }
            else
            {
                metaPath = "W3SVC/" + webInformation.Site + "/ROOT/" + webInformation.VirtualDirectory;
            }
            // Quotes are stripped because the path is wrapped in quotes below, and trailing
            // backslashes are trimmed so none can escape the closing quote; site 3 with directory
            // "app" gives the arguments -s "W3SVC/3/ROOT/app".
            metaPath = metaPath.Replace("\"", string.Empty).TrimEnd('\\');
            runner.FileName = aspnetRegiisPath;
            runner.Arguments = "-s \"" + metaPath + "\"";
            runner.StartProcess();
        }

        /// <summary>
        /// 从属性集合中读取指定的属性值。
        /// </summary>
        /// <typeparam name="T">属性值的类型。</typeparam>
        /// <param name="properties">属性集合。</param>
        /// <param name="name">属性名称。</param>
        /// <param name="default">属性不存在时返回的默认值。</param>
        /// <returns>包含属性值的 T 类型实例。</returns>
        private static T ReadProperty<T>(PropertyCollection properties, string name, T @default)
        {
            // Returns the first value cast to T, or the default when the property is missing or
            // empty; a stored value of another type makes the cast throw InvalidCastException.
            PropertyValueCollection values = properties[name];
            if (values != null && values.Count > 0)
            {
                return (T)values[0];
            }
            else
            {
                return @default;
            }
        }

        /// <summary>
        /// 从属性集合中读取指定的属性值。
        /// </summary>
        /// <typeparam name="T">属性值的类型。</typeparam>
        /// <param name="properties">属性集合。</param>
        /// <param name="name">属性名称。</param>
        /// <returns>包含属性值的 T 类型实例。</returns>
        private static T ReadProperty<T>(PropertyCollection properties, string name)
        {
            // Same lookup with no fallback: a missing or empty property raises ArgumentException
            // naming that property.
            PropertyValueCollection values = properties[name];
            if (values != null && values.Count > 0)
            {
                return (T)values[0];
            }
            throw new ArgumentException(
                string.Format("无法读取名称为“{0}”的属性值。", name));
        }

        #endregion
    }
}
