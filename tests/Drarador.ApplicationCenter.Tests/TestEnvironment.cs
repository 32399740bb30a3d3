using System;
using System.IO;
using Drarador.Data.Timing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Drarador.ApplicationCenter.Tests
{
    /// <summary>
    /// Puts the process-wide singletons and the stored files of the test folder back to a clean state.
    /// </summary>
    internal static class TestEnvironment
    {
        public static void Reset()
        {
            Scheduler.Release();
            WebServerManager.Release();
            GlobalSettings.Release();
            Platform.Current.Plugin.ReleaseSingleton<ApplicationCenterPersistence>();
            ApplicationEnvironment.Refresh();
            string directory = Path.GetDirectoryName(ApplicationEnvironment.GlobalSettingsFilePath);
            File.Delete(ApplicationEnvironment.GlobalSettingsFilePath);
            File.Delete(Path.Combine(directory, "Applications.config"));
        }

        /// <summary>
        /// bin/ at the root, where the build puts the program and the stand-ins.
        /// </summary>
        public static string RepositoryBin
        {
            get { return Path.GetFullPath(Path.Combine(Platform.GetCurrentAssemblyDirectory(), "..", "..", "..", "..", "..", "bin")); }
        }

        /// <summary>
        /// The runtime-libraries zip the build writes into bin/ at the root.
        /// </summary>
        public static string RuntimeLibrariesZip
        {
            get { return Path.Combine(RepositoryBin, "runtime-libraries", "release", "runtime-libraries.zip"); }
        }

        public static int FreePort()
        {
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A new root folder whose web folder holds the extracted runtime-libraries zip.
        /// </summary>
        public static ApplicationInformation NewInstalledApplication()
        {
            ApplicationInformation information = NewApplication(NewDirectory());
            new ICSharpCode.SharpZipLib.Zip.FastZip().ExtractZip(RuntimeLibrariesZip, information.Web.PhysicalPath, null);
            return information;
        }

        public static string NewDirectory()
        {
            string directory = Path.Combine(Path.GetTempPath(), "dac-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            return directory;
        }

        /// <summary>
        /// An application as the GUI stores it: a site, a database and a daily backup at 02:30.
        /// </summary>
        public static ApplicationInformation NewApplication(string rootDirectory)
        {
            ApplicationInformation information = new ApplicationInformation();
            information.Id = Guid.NewGuid();
            information.RootDirectory = rootDirectory;
            information.Web = new ApplicationWebInformation();
            information.Web.SiteComment = "crm";
            information.Web.PhysicalPath = Path.Combine(rootDirectory, "web");
            information.Database = new ApplicationDatabaseInformation();
            information.Database.Database = "crm";
            information.Backup = new ApplicationBackupInformation();
            information.Backup.Enable = true;
            information.Backup.Timetable = DailyAt(2, 30, 1);
            return information;
        }

        public static Timetable DailyAt(int hour, int minute, int frequency)
        {
            Timetable timetable = new Timetable();
            Cron cron = new Cron();
            cron.Second.AddPoint(0);
            cron.Hour.AddPoint(hour);
            cron.Minute.AddPoint(minute);
            timetable.Triggers.Add(cron);
            DailyTimingCalendar calendar = new DailyTimingCalendar();
            calendar.Frequency = frequency;
            calendar.Start = new DateTime(2026, 1, 1, hour, minute, 0);
            timetable.Calendars.Add(calendar);
            return timetable;
        }
    }
}
