/*
 * Tests for the core application center: applications and global settings are saved through
 * ApplicationInformationService and read back from storage, backup target folders are derived from
 * settings and web information, the scheduler starts backup jobs, web information builds URLs and
 * keys and checks its rules, and the runtime library version is read from a zip comment. Tests
 * that touch stored state first call TestEnvironment.Reset so that counts and lookups start from
 * an empty store. BlockingJob's static events let the scheduler test hold a running job open,
 * observe it, and then release it. The zip test moves any existing release archive aside and
 * restores it afterwards.
 */
using System;
using System.IO;
using System.Threading;
using Drarador.Data.Timing;
using ICSharpCode.SharpZipLib.Zip;
using Quartz;
using Xunit;

namespace Drarador.ApplicationCenter.Tests
{
    public class ApplicationCenterTests
    {
        [Fact]
        public void ApplicationsAreStoredThroughTheServiceAndReadBackFromApplicationsConfig()
        {
            // Clears stored applications and settings, so the later count of two covers only the
            // applications saved here.
            TestEnvironment.Reset();
            ApplicationInformationService service = new ApplicationInformationService();
            ApplicationInformation crm = TestEnvironment.NewApplication("/srv/crm");
            ApplicationInformation shop = TestEnvironment.NewApplication("/srv/shop");
            // Saving crm a second time after changing it is expected to update the existing entry
            // rather than add one, which is why List reports two applications and not three.
            service.Save(crm);
            service.Save(shop);
            crm.Web.SiteComment = "changed";
            service.Save(crm);

            Assert.Equal(2, service.List().Count);
            ApplicationInformation found;
            Assert.True(service.TryGet(shop.Id, out found));
            Assert.False(service.TryGet(Guid.NewGuid(), out found));
            // The lookup ignores case: "/SRV/CRM" still finds the application stored with
            // "/srv/crm", while an unknown directory gives null rather than throwing.
            Assert.Equal(crm.Id, service.GetByRootDirectory("/SRV/CRM").Id);
            Assert.Null(service.GetByRootDirectory("/srv/none"));
            service.DeleteApplication(shop.Id);

            // A new ApplicationCenterPersistence reads what the service wrote, so these asserts
            // check the stored data and not the service's in-memory list. Single also proves that
            // the deletion of shop was persisted.
            ApplicationInformation stored = Assert.Single(new ApplicationCenterPersistence().List());
            Assert.Equal(crm.Id, stored.Id);
            Assert.Equal("changed", stored.Web.SiteComment);
            // NewApplication for "/srv/crm" is expected to give the database name "crm", and that
            // value has to survive the round trip.
            Assert.Equal("crm", stored.Database.Database);
            // After loading, the backup's Owner must point back to the very object that holds it,
            // so the back-reference is rebuilt on read.
            Assert.Same(stored, stored.Backup.Owner);
            // The default backup timetable has one cron trigger at a single hour and minute 30,
            // plus a daily calendar whose start time is 2:30.
            Cron cron = Assert.Single(stored.Backup.Timetable.Triggers);
            Assert.True(cron.Hour.IsPoint);
            Assert.Equal(30, cron.Minute.First.Start);
            DailyTimingCalendar daily;
            Assert.True(stored.Backup.Timetable.Calendars.TryGet(out daily));
            Assert.Equal(new DateTime(2026, 1, 1, 2, 30, 0), daily.Start);
        }

        [Fact]
        public void GlobalSettingsAreSavedAndReadBackWithTheBackupRootFallingBackToTheDefault()
        {
            TestEnvironment.Reset();
            ApplicationInformationService service = new ApplicationInformationService();
            GlobalSettings settings = service.GlobalSettings;
            // Nothing has been saved yet, so the backup root falls back to
            // ApplicationEnvironment's default and the web server counts as enabled.
            Assert.Equal(ApplicationEnvironment.DefaultBackupRootDirectory, settings.GetBackupRootDirectory());
            Assert.True(settings.IsEnableWebServer());

            settings.BackupRootDirectory = "/backups";
            settings.DatabaseConnectionTimeout = 30;
            settings.IsBetaMode = true;
            settings.EnableWebServer = false;
            service.Save(settings);
            // Release drops the cached settings instance. The next GlobalSettings access therefore
            // reloads from storage, which NotSame confirms, so the asserts below check persisted
            // values.
            GlobalSettings.Release();

            GlobalSettings reloaded = service.GlobalSettings;
            Assert.NotSame(settings, reloaded);
            Assert.Equal("/backups", reloaded.GetBackupRootDirectory());
            Assert.Equal(30, reloaded.DatabaseConnectionTimeout);
            Assert.True(reloaded.IsBetaMode);
            Assert.False(reloaded.IsEnableWebServer());
        }

        [Fact]
        public void BackupTargetIsTheSpecialDirectoryElseTheRootJoinedWithTheWebKey()
        {
            GlobalSettings settings = new GlobalSettings();
            settings.BackupRootDirectory = "/backups";
            ApplicationInformation information = TestEnvironment.NewApplication("/srv/crm");
            information.Web.HostHeader = "crm.local";
            information.Web.Port = 8080;
            information.Web.VirtualDirectory = "app";
            // With web information present, the folder name is the web key: host header, '@',
            // port, '#', virtual directory. It is joined under BackupRootDirectory.
            Assert.Equal(Path.Combine("/backups", "crm.local@8080#app"), information.Backup.GetTargetDirectory(settings));

            // Without web information the root directory becomes the key: @"C:\apps\crm" gives
            // "C#apps#crm", so the colon is dropped and backslashes turn into '#'.
            information.Web = null;
            information.RootDirectory = @"C:\apps\crm";
            Assert.Equal(Path.Combine("/backups", "C#apps#crm"), information.Backup.GetTargetDirectory(settings));
            information.RootDirectory = "/srv/crm";
            // On a Unix-style path every '/' becomes '#', so "/srv/crm" gives "#srv#crm".
            Assert.Equal(Path.Combine("/backups", "#srv#crm"), information.Backup.GetTargetDirectory(settings));

            // A SpecialDirectory overrides the root-plus-key rule and is returned unchanged.
            information.Backup.SpecialDirectory = "/special";
            Assert.Equal("/special", information.Backup.GetTargetDirectory(settings));
        }

        [Fact]
        public void SchedulerRunsABackupOnlyOnDueMinutesOnceAtATimeAndDropsItWhenDisabledOrUnscheduled()
        {
            // The scheduler only fires when Check is called with a time, which lets the test
            // choose exactly which minutes count as due.
            Scheduler scheduler = new Scheduler();
            ApplicationInformation information = TestEnvironment.NewApplication("/srv/crm");
            BlockingJob.Reset();
            scheduler.AddBackup<BlockingJob>(information);

            // 2:29 does not match the default 2:30 trigger, so no job may start within the 300 ms
            // wait.
            scheduler.Check(new DateTime(2026, 3, 1, 2, 29, 0));
            Assert.False(BlockingJob.Started.WaitOne(300));
            // 2:30:10 falls inside the due minute, so the seconds do not stop the job from
            // starting.
            scheduler.Check(new DateTime(2026, 3, 1, 2, 30, 10));
            Assert.True(BlockingJob.Started.WaitOne(5000));
            Assert.Equal(information.Id, BlockingJob.ApplicationId);
            // A second check in the same minute, while the first run is still blocked on Proceed,
            // must not start another run.
            scheduler.Check(new DateTime(2026, 3, 1, 2, 30, 40));
            Assert.False(BlockingJob.Started.WaitOne(300));
            // Proceed is a manual-reset event, so setting it lets the blocked run finish. Runs
            // then shows that only one execution happened.
            BlockingJob.Proceed.Set();
            Assert.True(BlockingJob.Finished.WaitOne(5000));
            Assert.Equal(1, BlockingJob.Runs);

            // Adding the backup again with Enable false must leave nothing due, so the next day's
            // 2:30 check starts no job.
            information.Backup.Enable = false;
            scheduler.AddBackup<BlockingJob>(information);
            scheduler.Check(new DateTime(2026, 3, 2, 2, 30, 0));
            Assert.False(BlockingJob.Started.WaitOne(300));

            information.Backup.Enable = true;
            scheduler.AddBackup<BlockingJob>(information);
            // Unschedule removes the job that was added just before it, so the 2:30 check that
            // follows runs nothing, and Runs stays at one.
            scheduler.Unschedule(information);
            scheduler.Check(new DateTime(2026, 3, 3, 2, 30, 0));
            Assert.False(BlockingJob.Started.WaitOne(300));
            Assert.Equal(1, BlockingJob.Runs);
        }

        [Fact]
        public void WebInformationBuildsUrlsAndKeysAndChecksItsRules()
        {
            // The defaults give localhost as the host and port 80, which is left out of the URL.
            // The server binding ":80:" has an empty IP part and an empty host part.
            ApplicationWebInformation web = new ApplicationWebInformation();
            Assert.Equal("http://localhost", web.GetUrl());
            Assert.Equal("localhost", web.GetKey());
            Assert.Equal(":80:", web.GetServerBinding());
            web.Port = 80;
            Assert.Equal("http://127.0.0.1", web.GetUrl(false));
            web.Port = 8080;
            web.HostHeader = "crm.local";
            web.VirtualDirectory = "app";
            // A port other than 80 appears in the URL, and the virtual directory is appended as a
            // path.
            Assert.Equal("http://crm.local:8080/app", web.GetUrl(false));
            Assert.Equal("crm.local@8080#app", web.GetKey());

            // While a virtual directory is set, Check tests the site first, then that a physical
            // path is given, then that the path exists. Each failure raises an ArgumentException
            // whose message is compared verbatim.
            Assert.Equal("未指定虚拟目录的所属站点。", Assert.Throws<ArgumentException>(() => web.Check()).Message);
            web.Site = "1";
            Assert.Equal("物理路径不允许为空。", Assert.Throws<ArgumentException>(() => web.Check()).Message);
            web.PhysicalPath = Path.Combine(TestEnvironment.NewDirectory(), "missing");
            Assert.Equal("物理路径指向的目录不存在。", Assert.Throws<ArgumentException>(() => web.Check()).Message);
            // Once the virtual directory is cleared, the site-level rule that the site comment
            // must not be empty applies.
            web.VirtualDirectory = null;
            Assert.Equal("站点说明不允许为空。", Assert.Throws<ArgumentException>(() => web.Check()).Message);
            web.SiteComment = "crm";
            // Only after the comment is set and the directory exists does Check pass without
            // throwing.
            Directory.CreateDirectory(web.PhysicalPath);
            web.Check();
        }

        [Fact]
        public void RefreshConfigurationCopiesSettingsAndClonesWebAndDatabaseOnly()
        {
            ApplicationInformation target = TestEnvironment.NewApplication("/srv/crm");
            ApplicationBackupInformation backup = target.Backup;
            ApplicationInformation source = TestEnvironment.NewApplication("/srv/other");
            source.Web.Port = 8080;
            source.Database.Database = "other";
            source.CookieName = "other";
            source.Debug = true;
            source.EnableWakeUp = true;
            ApplicationWebInformation web = target.Web;

            // RefreshConfiguration takes the web and database settings as copies, not shared
            // references, and copies CookieName and Debug. It leaves EnableWakeUp, RootDirectory
            // and the Backup object of the target as they were.
            target.RefreshConfiguration(source);
            Assert.Equal(8080, target.Web.Port);
            Assert.NotSame(source.Web, target.Web);
            Assert.Equal("other", target.Database.Database);
            Assert.NotSame(source.Database, target.Database);
            Assert.Equal("other", target.CookieName);
            Assert.True(target.Debug);
            Assert.False(target.EnableWakeUp);
            Assert.Equal("/srv/crm", target.RootDirectory);
            Assert.Same(backup, target.Backup);

            // A source without web information leaves the target's web settings in place, so the
            // port stays 8080.
            source.Web = null;
            target.RefreshConfiguration(source);
            Assert.Equal(8080, target.Web.Port);
        }

        [Fact]
        public void RuntimeLibrariesVersionIsReadFromTheZipComment()
        {
            TestEnvironment.Reset();
            string zipPath = ApplicationEnvironment.RuntimeLibrariesReleaseZipFilePath;
            bool existed = File.Exists(zipPath);
            // Any existing archive is moved aside and moved back in the finally block, so the test
            // leaves the environment as it found it.
            string saved = zipPath + ".saved";
            if (existed) File.Move(zipPath, saved);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
                using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipPath)))
                {
                    // The release version is taken from the archive comment and parsed as a
                    // four-part Version.
                    zip.SetComment("2.5.3.1");
                    zip.PutNextEntry(new ZipEntry("web/Default.aspx"));
                }
                // ApplicationEnvironment caches its values. Refresh is needed here to pick up the
                // new archive, and again in finally to forget it.
                ApplicationEnvironment.Refresh();
                Assert.Equal(new Version(2, 5, 3, 1), ApplicationEnvironment.RuntimeLibrariesReleaseVersion);
                // The service reports the same version that ApplicationEnvironment read.
                Assert.Equal(new Version(2, 5, 3, 1), new ApplicationInformationService().GetCurrentRuntimeLibrariesVersion());
            }
            finally
            {
                File.Delete(zipPath);
                if (existed) File.Move(saved, zipPath);
                ApplicationEnvironment.Refresh();
            }
        }
    }

    /// <summary>
    /// A job that records its run and waits until the test lets it finish.
    /// </summary>
    public sealed class BlockingJob : IStatefulJob
    {
        /// <summary>
        /// Started and Finished are auto-reset, so each successful WaitOne consumes exactly one
        /// signal. Proceed is manual-reset, so once it is set every later run passes straight
        /// through until Reset.
        /// </summary>
        public static readonly AutoResetEvent Started = new AutoResetEvent(false);
        public static readonly AutoResetEvent Finished = new AutoResetEvent(false);
        public static readonly ManualResetEvent Proceed = new ManualResetEvent(false);
        /// <summary>
        /// Incremented with Interlocked because runs happen on scheduler threads, not the test
        /// thread.
        /// </summary>
        public static int Runs;
        public static Guid ApplicationId;

        /// <summary>
        /// Returns the events and the run count to their initial state. ApplicationId is left as it
        /// is and is overwritten by the next run.
        /// </summary>
        public static void Reset()
        {
            Started.Reset();
            Finished.Reset();
            Proceed.Reset();
            Runs = 0;
        }

        public void Execute(JobExecutionContext context)
        {
            // The job data carries the application's Guid under the key "ApplicationInformation",
            // not the information object itself.
            ApplicationId = (Guid)context.JobDetail.JobDataMap.Get("ApplicationInformation");
            Interlocked.Increment(ref Runs);
            Started.Set();
            Proceed.WaitOne();
            Finished.Set();
        }
    }
}
