/*
 * Exposes machine-level facts the application center relies on: default application and backup
 * roots, the global settings file path, whether the W3SVC, SQL Server and MSDE services exist, and
 * where the release and beta runtime-library zips live, with their versions. The static properties
 * forward to an ApplicationEnvironmentData instance obtained as a singleton from
 * Platform.Current.Plugin, whose constructor computes every value once into readonly fields.
 * Refresh releases that singleton, so the values change only when a new instance is constructed.
 * IsW3SvcRunning is the exception: it queries the service state on each call, after checking the
 * stored installed flag. EnsureFileAssociation registers a shell file association under
 * HKEY_CLASSES_ROOT.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Drarador.ApplicationCenter
{
    public static class ApplicationEnvironment
    {
        public static string DefaultApplicationRootDirectory
        {
            get { return Data.DefaultApplicationRootDirectory; }
        }

        public static string DefaultBackupRootDirectory
        {
            get { return Data.DefaultBackupRootDirectory; }
        }

        public static string GlobalSettingsFilePath
        {
            get { return Data.GlobalSettingsFilePath; }
        }

        public static bool IsW3SvcInstalled
        {
            get { return Data.IsW3SvcInstalled; }
        }

        public static bool IsW3SvcRunning
        {
            get
            {
                // Short-circuits on the stored flag, so the service query runs only when W3SVC
                // existed at construction time. The running state itself is never stored and is
                // read live on every access.
                return IsW3SvcInstalled && Win32.ServiceIsRunning(Constant.W3SVC_SERVICE_NAME);
            }
        }

        public static bool IsMsSqlInstalled
        {
            get { return Data.IsMsSqlInstalled; }
        }

        public static bool IsMsdeInstalled
        {
            get { return Data.IsMsdeInstalled; }
        }

        public static string RuntimeLibrariesReleaseZipFilePath
        {
            get { return Data.RuntimeLibrariesReleaseZipFilePath; }
        }

        public static string RuntimeLibrariesBetaZipFilePath
        {
            get { return Data.RuntimeLibrariesBetaZipFilePath; }
        }

        public static Version RuntimeLibrariesReleaseVersion
        {
            get { return Data.RuntimeLibrariesReleaseVersion; }
        }

        public static Version RuntimeLibrariesBetaVersion
        {
            get { return Data.RuntimeLibrariesBetaVersion; }
        }

        public static void EnsureFileAssociation()
        {
            // The ProgID is the publisher id plus a fixed suffix; for example, publisher id "P"
            // gives "P.Application.Center.2.5". The extension key written below points to this
            // same string, so both must come from this one variable.
            string fileId = ApplicationCenterProperties.Current.PublisherId + ".Application.Center.2.5";
            RegistryKey key = Registry.ClassesRoot.CreateSubKey(fileId);
            key.SetValue(string.Empty, ApplicationCenterProperties.Current.PublishingDisplayName);

            RegistryKey iconKey = key.CreateSubKey("DefaultIcon");
            // "{0},0" names the first icon resource of the DLL that sits in the running assembly's
            // directory.
            iconKey.SetValue(string.Empty, string.Format("{0},0", Path.Combine(Platform.GetCurrentAssemblyDirectory(), "Drarador.ApplicationCenter.dll")));

            RegistryKey shellKey = key.CreateSubKey("shell");
            RegistryKey openKey = shellKey.CreateSubKey("open");
            RegistryKey commandKey = openKey.CreateSubKey("command");
            // The exe path and %1 are each quoted so that paths containing spaces survive. The
            // shell replaces %1 with the path of the file being opened.
            commandKey.SetValue(string.Empty, string.Format("\"{0}\" \"%1\"", Path.Combine(Platform.GetCurrentAssemblyDirectory(), "Drarador.ApplicationCenter.GUI.exe")));

            // Links the publishing extension to the ProgID through the extension key's default
            // value. CreateSubKey opens a key that already exists, so calling this method again
            // overwrites the values rather than duplicating them.
            RegistryKey extensionKey = Registry.ClassesRoot.CreateSubKey(ApplicationCenterProperties.Current.PublishingExtension);
            extensionKey.SetValue(string.Empty, fileId);
            commandKey.Close();
            openKey.Close();
            shellKey.Close();
            iconKey.Close();
            key.Close();
            extensionKey.Close();
        }

        public static void Refresh()
        {
            // Only releases the singleton and recomputes nothing here. The values are rebuilt only
            // if a new ApplicationEnvironmentData is constructed on the next Data access.
            Platform.Current.Plugin.ReleaseSingleton<ApplicationEnvironmentData>();
        }

        private static ApplicationEnvironmentData Data
        {
            get { return Platform.Current.Plugin.GetSingleton<ApplicationEnvironmentData>(); }
        }

        #region Implementation

        /// <summary>
        /// Holds one snapshot of the environment. Every field is readonly and set in the
        /// constructor, so an instance never changes after it is created.
        /// </summary>
        sealed class ApplicationEnvironmentData
        {
            private const string APPLICATION_ROOT = "InfoSeries 2.5";

            public ApplicationEnvironmentData()
            {
                string baseName = ApplicationCenterProperties.Current.PublisherId + " " + APPLICATION_ROOT;
                DirectoryInfo baseDirectoryInfo;
                // A suitable fixed drive puts the base directory at that drive's root; with none,
                // the base goes beside the current directory. For example, drive D: with publisher
                // id P gives D:\P InfoSeries 2.5, while no drive and a current directory of
                // C:\tool\bin gives C:\tool\P InfoSeries 2.5.
                DriveInfo drive = FindDrive();
                if (drive == null)
                {
                    baseDirectoryInfo = new DirectoryInfo(Environment.CurrentDirectory).Parent;
                    // Parent is null when the current directory is a drive root, so the root
                    // itself is used instead.
                    if (baseDirectoryInfo == null)
                        baseDirectoryInfo = new DirectoryInfo(Environment.CurrentDirectory);
                    baseDirectoryInfo = new DirectoryInfo(Path.Combine(baseDirectoryInfo.FullName, baseName));
                }
                else
                {
                    baseDirectoryInfo = new DirectoryInfo(Path.Combine(drive.RootDirectory.FullName, baseName));
                }

                // Applications and backups default to sibling folders under the same base, for
                // example D:\P InfoSeries 2.5\Applications and D:\P InfoSeries 2.5\Backup.
                defaultApplicationRootDirectory = Utils.Path.Combine(baseDirectoryInfo.FullName, "Applications");

                defaultBackupRootDirectory = Utils.Path.Combine(baseDirectoryInfo.FullName, "Backup");

                globalSettingsFilePath = Utils.Path.Combine(Platform.GetCurrentAssemblyDirectory(), "GlobalSettings.config");

                isW3SvcInstalled = Win32.ServiceIsExisted(Constant.W3SVC_SERVICE_NAME);

                isMsSqlInstalled = Win32.ServiceIsExisted(Constant.MSSQL_SERVICE_NAME);

                isMsdeInstalled = Win32.ServiceIsExisted(ApplicationCenterProperties.Current.GetMsdeServiceName());

                string runtimeLibrariesDirectory;
                // The GUI config file beside this assembly decides the layout. If it exists,
                // runtime-libraries is a subfolder of the assembly directory; otherwise it is
                // looked for one level up, next to the assembly directory.
                if (File.Exists(Utils.Path.Combine(Platform.GetCurrentAssemblyDirectory(), "Drarador.ApplicationCenter.GUI.exe.config")))
                    runtimeLibrariesDirectory = Utils.Path.Combine(Platform.GetCurrentAssemblyDirectory(), "runtime-libraries");
                else
                    runtimeLibrariesDirectory = Utils.Path.Combine(Directory.GetParent(Platform.GetCurrentAssemblyDirectory()).FullName, "runtime-libraries");

                runtimeLibrariesReleaseZipFilePath = Utils.Path.Combine(runtimeLibrariesDirectory, "release", "runtime-libraries.zip");

                runtimeLibrariesBetaZipFilePath = Utils.Path.Combine(runtimeLibrariesDirectory, "beta", "runtime-libraries.zip");

                // A missing zip, or one without a comment, yields version 0.0 rather than null, so
                // callers can compare versions without checking for null.
                runtimeLibrariesReleaseVersion = GetVersion(runtimeLibrariesReleaseZipFilePath);

                runtimeLibrariesBetaVersion = GetVersion(runtimeLibrariesBetaZipFilePath);
            }

            private static Version GetVersion(string filePath)
            {
                Version result = null;
                if (File.Exists(filePath))
                {
                    using (ICSharpCode.SharpZipLib.Zip.ZipFile file = new ICSharpCode.SharpZipLib.Zip.ZipFile(filePath))
                    {
                        if (!string.IsNullOrEmpty(file.ZipFileComment))
                            result = new Version(file.ZipFileComment);
                    }
                }
                if (result == null)
                    result = new Version();
                return result;
            }

            /// <summary>
            /// Prefers a fixed drive other than the one holding the Windows system directory and
            /// falls back to the system drive. Non-system fixed drives are sorted by name, and the
            /// one Utils.First picks is dropped if it sorts before the system drive. For example,
            /// system on C: with fixed C: and D: returns D:, while system on D: with fixed C: and
            /// D: drops C: and returns D:. Returns null when there are no fixed drives.
            /// </summary>
            private static DriveInfo FindDrive()
            {
                string windowsSystemPath = Environment.SystemDirectory;
                DriveInfo[] drives = DriveInfo.GetDrives();
                DriveInfo defaultDrive = null;
                List<DriveInfo> results = new List<DriveInfo>();
                foreach (DriveInfo drive in drives)
                {
                    if (drive.DriveType == DriveType.Fixed)
                    {
                        // A drive counts as the system drive when its root, such as C:\, is a
                        // prefix of the system directory path.
                        if (windowsSystemPath.StartsWith(drive.RootDirectory.FullName))
                            defaultDrive = drive;
                        else
                            results.Add(drive);
                    }
                }
                if (results.Count > 0)
                {
                    results.Sort(delegate(DriveInfo drive1, DriveInfo drive2)
                    {
                        return string.Compare(drive1.Name, drive2.Name);
                    });
                    DriveInfo alternative = Utils.First<DriveInfo>(results);
                    // Only this one drive is removed, so other drives that sort before the system
                    // drive can still remain in the list.
                    if (defaultDrive != null && string.Compare(alternative.Name, defaultDrive.Name) < 0)
                    {
                        results.Remove(alternative);
                    }
                    if (results.Count > 0)
                        return Utils.First<DriveInfo>(results);
                }
                return defaultDrive;
            }            

            private readonly string defaultApplicationRootDirectory, defaultBackupRootDirectory;
            private readonly string globalSettingsFilePath;
            private readonly bool isW3SvcInstalled, isMsSqlInstalled, isMsdeInstalled;
            private readonly string runtimeLibrariesReleaseZipFilePath, runtimeLibrariesBetaZipFilePath;
            private readonly Version runtimeLibrariesReleaseVersion, runtimeLibrariesBetaVersion;

            public string DefaultApplicationRootDirectory
            {
                get { return defaultApplicationRootDirectory; }
            }

            public string DefaultBackupRootDirectory
            {
                get { return defaultBackupRootDirectory; }
            }

            public string GlobalSettingsFilePath
            {
                get { return globalSettingsFilePath; }
            }

            public bool IsW3SvcInstalled
            {
                get { return isW3SvcInstalled; }
            }

            public bool IsMsSqlInstalled
            {
                get { return isMsSqlInstalled; }
            }

            public bool IsMsdeInstalled
            {
                get { return isMsdeInstalled; }
            }

            public string RuntimeLibrariesReleaseZipFilePath
            {
                get { return runtimeLibrariesReleaseZipFilePath; }
            }

            public string RuntimeLibrariesBetaZipFilePath
            {
                get { return runtimeLibrariesBetaZipFilePath; }
            }

            public Version RuntimeLibrariesReleaseVersion
            {
                get { return runtimeLibrariesReleaseVersion; }
            }

            public Version RuntimeLibrariesBetaVersion
            {
                get { return runtimeLibrariesBetaVersion; }
            }
        }
        #endregion

        /// <summary>
        /// Returns "x64" or "x86" based on OSBitChecker's 64-bit test. Is64BitOperatingSystem
        /// exposes the same test as a bool.
        /// </summary>
        public static string GetOsBitVersion()
        {
             if (OSBitChecker.Is64BitOperatingSystem())
            {
                 return "x64";
            }
             return "x86";
        }

        public static bool Is64BitOperatingSystem
        {
            get { return OSBitChecker.Is64BitOperatingSystem(); }
        }
    }
}
