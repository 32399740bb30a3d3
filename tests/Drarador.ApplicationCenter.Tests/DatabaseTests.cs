/*
 * Integration tests of MsSqlHandler, DatabaseBackupJob and ApplicationDatabaseService against the
 * SQL Server supplied by SqlServerFixture. CreateDatabase asks the fixture for a database to be
 * created and installs it, and DataFile maps a file name into the server's data folder so tests
 * can check the .mdf and .ldf files directly. The backup tests store an application whose backup
 * goes to a given folder and whose pre-command appends a line to precmd.log, so counting lines
 * counts runs. The job is then executed either directly by application id or through
 * Scheduler.Instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Drarador.ApplicationCenter.Database;
using Drarador.ApplicationCenter.Database.MsSql;
using ICSharpCode.SharpZipLib.Zip;
using Quartz;
using Xunit;

namespace Drarador.ApplicationCenter.Tests
{
    /// <summary>
    /// Sharing this collection with GuiTests makes xUnit run these classes one after another and
    /// hand them the same SqlServerFixture.
    /// </summary>
    [Collection("Stand-ins")]
    public class DatabaseTests
    {
        private readonly SqlServerFixture sql;

        public DatabaseTests(SqlServerFixture sql)
        {
            this.sql = sql;
        }

        private static MsSqlHandler Handler(ApplicationDatabaseInformation database)
        {
            // A fresh GlobalSettings means the default connection timeout applies to each handler.
            return new MsSqlHandler(new GlobalSettings(), database);
        }

        private ApplicationDatabaseInformation CreateDatabase()
        {
            // Passing true makes Install create the database rather than only connect to it.
            ApplicationDatabaseInformation database = this.sql.NewDatabase(true);
            using (MsSqlHandler handler = Handler(database))
            {
                handler.Install();
            }
            return database;
        }

        private string DataFile(string name)
        {
            return Path.Combine(this.sql.DataDirectory, name);
        }

        [Fact]
        public void InstallCreatesTheDatabaseInTheMasterFolderOnlyWhenAskedElseConnects()
        {
            ApplicationDatabaseInformation created = this.CreateDatabase();
            // A created database puts its data file as name.mdf and its log as name_log.ldf in the
            // server's data folder.
            Assert.True(File.Exists(this.DataFile(created.Database + ".mdf")));
            Assert.True(File.Exists(this.DataFile(created.Database + "_log.ldf")));

            ApplicationDatabaseInformation connected = this.sql.NewDatabase(false);
            // The password contains ';' and '=', which are connection-string delimiters, and
            // Install and TryConnect are still expected to succeed.
            connected.Password = "se;cret=1";
            using (MsSqlHandler handler = Handler(connected))
            {
                handler.Install();
                Assert.True(handler.TryConnect());
                Assert.Contains(created.Database, handler.GetDatabases());
                // Exist ignores case, so the upper-cased name still matches. The never-created
                // "connected" database does not exist.
                Assert.True(handler.Exist(created.Database.ToUpperInvariant()));
                Assert.False(handler.Exist(connected.Database));
            }
            // Without the create flag, Install only connects, so no data file appears.
            Assert.False(File.Exists(this.DataFile(connected.Database + ".mdf")));

            // Nothing listens on a free port, so TryConnect must return false rather than throw.
            connected.Server = "127.0.0.1," + TestEnvironment.FreePort();
            using (MsSqlHandler handler = Handler(connected))
            {
                Assert.False(handler.TryConnect());
            }
        }

        [Fact]
        public void BackupWritesAVerifiedFileNamedByTheMinuteThatRestoresUnderAnotherName()
        {
            ApplicationDatabaseInformation database = this.CreateDatabase();
            string folder = Path.Combine(TestEnvironment.NewDirectory(), "backups");
            string copy = database.Database + "copy";
            using (MsSqlHandler handler = Handler(database))
            {
                // The backup file name carries the minute, as name_db_yyyyMMddHHmm.bak. Taking the
                // time before and after the call lets the test pass even if the minute rolls over
                // during the backup.
                string before = DateTimeUtility.Now.ToString("yyyyMMddHHmm");
                string file = handler.Backup(database.Database, folder);
                string after = DateTimeUtility.Now.ToString("yyyyMMddHHmm");
                Assert.True(File.Exists(file));
                Assert.Equal(folder, Path.GetDirectoryName(file));
                Assert.Contains(Path.GetFileName(file), new[] { database.Database + "_db_" + before + ".bak", database.Database + "_db_" + after + ".bak" });

                // Restoring under a new name creates a separate database whose data file also
                // lands in the server folder.
                handler.Restore(copy, file, null);
                Assert.True(handler.Exist(copy));
            }
            Assert.True(File.Exists(this.DataFile(copy + ".mdf")));
        }

        [Fact]
        public void RenameAndDropChangeTheServersDatabases()
        {
            ApplicationDatabaseInformation database = this.CreateDatabase();
            string renamed = database.Database + "renamed";
            using (MsSqlHandler handler = Handler(database))
            {
                handler.Rename(database.Database, renamed);
                Assert.True(handler.Exist(renamed));
                Assert.False(handler.Exist(database.Database));

                // Drop(null) drops the handler's own database, so the information has to carry the
                // new name first. The second Drop on a database that no longer exists must not
                // throw.
                database.Database = renamed;
                handler.Drop(null);
                Assert.False(handler.Exist(renamed));
                handler.Drop(null);
            }
            Assert.False(File.Exists(this.DataFile(renamed + ".mdf")));
        }

        [Fact]
        public void SizeVersionAndShrinkAreReadAndDoneOnTheDatabase()
        {
            ApplicationDatabaseInformation database = this.CreateDatabase();
            string dataFile = this.DataFile(database.Database + ".mdf");
            string logFile = this.DataFile(database.Database + "_log.ldf");
            using (MsSqlHandler handler = Handler(database))
            {
                // The server's version is expected to be reported as 2008.
                Assert.Equal(2008, handler.ReadDatabaseVersion());
                // ReadDatabaseSize stores the data and log file sizes in bytes on the database
                // information, matching the file lengths on disk.
                handler.ReadDatabaseSize();
                Assert.Equal(new FileInfo(dataFile).Length, database.DataFileSize);
                Assert.Equal(new FileInfo(logFile).Length, database.LogFileSize);

                // Shrinking with false reduces the data file below the size read before. Shrinking
                // with true reduces the log to at most 8 pages of 8192 bytes, which is 65536
                // bytes.
                handler.ShrinkDatabaseSize(false);
                Assert.True(new FileInfo(dataFile).Length < database.DataFileSize);
                handler.ShrinkDatabaseSize(true);
                handler.ReadDatabaseSize();
                Assert.Equal(new FileInfo(logFile).Length, database.LogFileSize);
                Assert.True(database.LogFileSize <= 8 * 8192);
            }
        }

        [Fact]
        public void ConnectionStringsFollowTheTimeoutRules()
        {
            ApplicationDatabaseInformation database = this.sql.NewDatabase(false);
            database.Server = "srv";
            database.Database = "crm";
            GlobalSettings settings = new GlobalSettings();
            MsSqlHandler handler = new MsSqlHandler(settings, database);
            // With true, Initial Catalog is included, and an explicit timeout of 7 is used as
            // given. A timeout of 0 falls back to the settings value, 300 by default and 45 once
            // configured, while -1 leaves Connection Timeout out entirely.
            Assert.Equal("Server=srv;Initial Catalog=crm;User id=sa;Password=secret;Connection Timeout=7", handler.GetConnectionString(true, 7));
            Assert.Equal("Server=srv;User id=sa;Password=secret;Connection Timeout=300", handler.GetConnectionString(false, 0));
            Assert.Equal("Server=srv;User id=sa;Password=secret", handler.GetConnectionString(false, -1));
            settings.DatabaseConnectionTimeout = 45;
            Assert.Equal("Server=srv;User id=sa;Password=secret;Connection Timeout=45", new MsSqlHandler(settings, database).GetConnectionString(false, 0));
        }

        private ApplicationInformation StoreApplicationWithBackup(string target)
        {
            // Reset clears stored applications, and saving through
            // ApplicationCenterPersistence.Instance lets the job and the service load the
            // application by its id.
            TestEnvironment.Reset();
            ApplicationInformation information = TestEnvironment.NewApplication(TestEnvironment.NewDirectory());
            information.Database = this.CreateDatabase();
            information.Backup.SpecialDirectory = target;
            // Each pre-command run appends one line to precmd.log, so the file's line count equals
            // the number of runs.
            information.Backup.PreCmd = "echo ran >> \"" + Path.Combine(target, "precmd.log") + "\"";
            ApplicationCenterPersistence.Instance.Save(information);
            return information;
        }

        /// <summary>
        /// Runs the job synchronously on the test thread, with the id under the same data-map key
        /// the scheduler uses.
        /// </summary>
        private static void Execute(Guid applicationId)
        {
            JobDetail detail = new JobDetail();
            detail.JobDataMap.Put("ApplicationInformation", applicationId);
            new DatabaseBackupJob().Execute(new JobExecutionContext(detail));
        }

        [Fact]
        public void BackupJobRunsThePreCommandZipsTheBackupPrunesOldFilesAndShrinks()
        {
            string target = TestEnvironment.NewDirectory();
            ApplicationInformation information = this.StoreApplicationWithBackup(target);
            information.Backup.DeleteHistory = true;
            information.Backup.ReserveTimespan = 2;
            information.Backup.Shrink = true;
            string logFile = this.DataFile(information.Database.Database + "_log.ldf");
            long logLength = new FileInfo(logFile).Length;

            // For each unit, old.zip is dated one hour before the cutoff and kept.zip one hour
            // after it. With a timespan of 2, the cutoff is 2 days back for Day, 14 days for Week
            // and 2 months for Month. Only the older file may be pruned.
            foreach (BackupReserveTimespanUnit unit in new[] { BackupReserveTimespanUnit.Day, BackupReserveTimespanUnit.Week, BackupReserveTimespanUnit.Month })
            {
                information.Backup.ReserveTimespanUnit = unit;
                DateTime now = DateTime.Now;
                DateTime cutoff = unit == BackupReserveTimespanUnit.Day ? now.AddDays(-2)
                    : unit == BackupReserveTimespanUnit.Week ? now.AddDays(-14) : now.AddMonths(-2);
                File.WriteAllText(Path.Combine(target, "old.zip"), "old");
                File.SetLastWriteTime(Path.Combine(target, "old.zip"), cutoff.AddHours(-1));
                File.WriteAllText(Path.Combine(target, "kept.zip"), "kept");
                File.SetLastWriteTime(Path.Combine(target, "kept.zip"), cutoff.AddHours(1));

                Execute(information.Id);
                Assert.False(File.Exists(Path.Combine(target, "old.zip")), unit.ToString());
                Assert.True(File.Exists(Path.Combine(target, "kept.zip")), unit.ToString());
            }

            // Three runs give three pre-command lines. The .bak file does not remain once zipped,
            // and the remaining zip holds one entry named like the zip but ending in .bak.
            Assert.Equal(3, File.ReadAllLines(Path.Combine(target, "precmd.log")).Length);
            Assert.Empty(Directory.GetFiles(target, "*.bak"));
            string zipFile = Assert.Single(Directory.GetFiles(target, information.Database.Database + "_db_*.zip"));
            using (ZipFile zip = new ZipFile(zipFile))
            {
                Assert.Equal(Path.GetFileNameWithoutExtension(zipFile) + ".bak", Assert.Single(zip.Cast<ZipEntry>()).Name);
            }
            // Shrink is enabled, so the run must leave the log file smaller than before the loop.
            Assert.True(new FileInfo(logFile).Length < logLength);

            // An id with no stored application must let the job return without throwing.
            Execute(Guid.NewGuid());

            // The command writes 300000 bytes to standard error before printing "ran". The
            // 30-second bound turns a blocked read into a test failure instead of a hang, and the
            // result holds only standard output.
            System.Threading.Tasks.Task<string> command = System.Threading.Tasks.Task.Run(
                () => new DatabaseBackupJob().ExeCommand("head -c 300000 /dev/zero >&2; echo ran"));
            Assert.True(command.Wait(30000));
            Assert.Equal("ran", command.Result.Trim());
        }

        [Fact]
        public void DatabaseServiceSchedulesTheBackupWhenInformedAndDropsItWhenDeleted()
        {
            string target = TestEnvironment.NewDirectory();
            ApplicationInformation information = this.StoreApplicationWithBackup(target);
            ApplicationDatabaseService service = new ApplicationDatabaseService();
            // Due at 2:30, which matches the default backup trigger of a new application.
            DateTime due = new DateTime(2026, 12, 14, 2, 30, 0);

            // InformChanged schedules the application's backup on Scheduler.Instance.
            service.InformChanged(information);
            Scheduler.Instance.Check(due);
            // The scheduled job runs on another thread, so the test polls up to 100 times at 100
            // ms, about 10 seconds, for the zip to appear.
            for (int i = 0; i < 100 && Directory.GetFiles(target, "*.zip").Length == 0; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Single(Directory.GetFiles(target, "*.zip"));

            // After InformDeleted the next day's check must not run the job. The 1.5-second sleep
            // gives any stray run time to write, and precmd.log must still hold a single line.
            service.InformDeleted(information);
            Scheduler.Instance.Check(due.AddDays(1));
            Thread.Sleep(1500);
            Assert.Single(File.ReadAllLines(Path.Combine(target, "precmd.log")));
            // Clears the stored application so later tests start from an empty store.
            TestEnvironment.Reset();
        }
    }
}
