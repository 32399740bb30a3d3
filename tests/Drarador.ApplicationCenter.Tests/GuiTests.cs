/*
 * Windows Forms tests of the application center's user interface. BackupTimetableEdit must give
 * back the timetable it was shown, and the context must answer null when no service listens.
 * GuiTests drive BackupPanel, Uninstaller, Updater and the main window's creation flow against the
 * shared SQL Server and a running service from ServiceFixture. ProcessCreation blocks in modal
 * dialogs, so the ProcessCreation helper uses a UI-thread timer to fill the setup dialog, click
 * its buttons, and close message boxes while recording their captions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Drarador.ApplicationCenter.Database.MsSql;
using Drarador.ApplicationCenter.GUI;
using Drarador.Data.Timing;
using Xunit;

namespace Drarador.ApplicationCenter.Tests
{
    public class BackupTimetableEditTests
    {
        /// <summary>
        /// Shows the timetable in a new editor and collects it straight back, so a test compares
        /// what the controls preserved.
        /// </summary>
        private static Timetable RoundTrip(Timetable timetable)
        {
            using (BackupTimetableEdit edit = new BackupTimetableEdit())
            {
                edit.Timetable = timetable;
                return edit.Collect();
            }
        }

        /// <summary>
        /// A null hour leaves the cron hour unspecified. Each weekday and the optional day of month
        /// become points, and an everyHours above zero adds an HourlyTimingCalendar next to the
        /// main calendar.
        /// </summary>
        private static Timetable Build(int? hour, int minute, AbstractTimingCalendar calendar, int frequency, int[] days, int? dayOfMonth, int everyHours)
        {
            Timetable timetable = new Timetable();
            Cron cron = new Cron();
            if (hour.HasValue) cron.Hour.AddPoint(hour.Value);
            cron.Minute.AddPoint(minute);
            foreach (int day in days) cron.Dow.AddPoint(day);
            if (dayOfMonth.HasValue) cron.Dom.AddPoint(dayOfMonth.Value);
            timetable.Triggers.Add(cron);
            calendar.Frequency = frequency;
            timetable.Calendars.Add(calendar);
            if (everyHours > 0)
            {
                HourlyTimingCalendar hourly = new HourlyTimingCalendar();
                hourly.Frequency = everyHours;
                timetable.Calendars.Add(hourly);
            }
            return timetable;
        }

        [Fact]
        public void CollectGivesBackTheTimetableTheEditorWasShown()
        {
            // A daily timetable every 3 days at 2:30 comes back with the same frequency and hour
            // and minute points. The second is set to 0.
            Timetable daily = RoundTrip(Build(2, 30, new DailyTimingCalendar(), 3, new int[0], null, 0));
            Cron cron = daily.Triggers.Single();
            DailyTimingCalendar dailyCalendar;
            Assert.True(daily.Calendars.TryGet(out dailyCalendar));
            Assert.Equal(3, dailyCalendar.Frequency);
            Assert.Equal(2, cron.Hour.First.Start);
            Assert.Equal(30, cron.Minute.First.Start);
            Assert.Equal(0, cron.Second.First.Start);
            // The collected daily calendar starts today at the shown time: DateTime.Today plus 2
            // hours 30 minutes.
            Assert.Equal(DateTime.Today.AddHours(2).AddMinutes(30), dailyCalendar.Start);

            Timetable weekly = RoundTrip(Build(23, 5, new WeeklyTimingCalendar(), 2, new[] { 2, 6 }, null, 0));
            WeeklyTimingCalendar weeklyCalendar;
            Assert.True(weekly.Calendars.TryGet(out weeklyCalendar));
            Assert.Equal(2, weeklyCalendar.Frequency);
            Assert.Equal(new[] { 2, 6 }, weekly.Triggers.Single().Dow.Select(f => f.Start).ToArray());
            // Showing a second timetable replaces the weekday selection rather than adding to it:
            // days 2 and 6 followed by day 4 collects only day 4.
            using (BackupTimetableEdit edit = new BackupTimetableEdit())
            {
                edit.Timetable = Build(23, 5, new WeeklyTimingCalendar(), 2, new[] { 2, 6 }, null, 0);
                edit.Timetable = Build(23, 5, new WeeklyTimingCalendar(), 2, new[] { 4 }, null, 0);
                Assert.Equal(new[] { 4 }, edit.Collect().Triggers.Single().Dow.Select(f => f.Start).ToArray());
            }

            Timetable monthly = RoundTrip(Build(4, 0, new MonthlyTimingCalendar(), 1, new int[0], 15, 0));
            // A monthly timetable keeps its day of month, here 15, as a single point.
            Assert.True(monthly.Triggers.Single().Dom.IsPoint);
            Assert.Equal(15, monthly.Triggers.Single().Dom.First.Start);

            // With no hour and a 3-hour HourlyTimingCalendar, the collected cron keeps the hour
            // unspecified and the minute at 15.
            Timetable hourly = RoundTrip(Build(null, 15, new DailyTimingCalendar(), 1, new int[0], null, 3));
            HourlyTimingCalendar hourlyCalendar;
            Assert.True(hourly.Calendars.TryGet(out hourlyCalendar));
            Assert.Equal(3, hourlyCalendar.Frequency);
            Assert.True(hourly.Triggers.Single().Hour.IsUnspecified);
            Assert.Equal(15, hourly.Triggers.Single().Minute.First.Start);
        }
    }

    public class ServiceConnectionTests
    {
        [Fact]
        public void CreateServiceAnswersNullWhenNoServiceListens()
        {
            using (ApplicationCenterContext context = new ApplicationCenterContext())
            {
                // After Initialize, and with no service listening, CreateService answers null
                // rather than throwing.
                context.Initialize();
                Assert.Null(context.CreateService<ApplicationInformationService>());
            }
        }
    }

    [Collection("Stand-ins")]
    public class GuiTests
    {
        private readonly SqlServerFixture sql;
        private readonly ServiceFixture service;

        public GuiTests(SqlServerFixture sql, ServiceFixture service)
        {
            this.sql = sql;
            this.service = service;
        }

        private static ApplicationInformationService InformationService
        {
            // Reaches the running service through the context's static accessor, which
            // ServiceFixture makes available.
            get { return ApplicationCenterContext.Service<ApplicationInformationService>(); }
        }

        [Fact]
        public void BackupPanelCollectsWhatItWasShownEnabledAndDisabled()
        {
            ApplicationInformation information = TestEnvironment.NewApplication("/srv/crm");
            information.Backup.DeleteHistory = true;
            information.Backup.ReserveTimespan = 5;
            information.Backup.ReserveTimespanUnit = BackupReserveTimespanUnit.Week;
            information.Backup.SpecialDirectory = "/special";
            information.Backup.Shrink = true;
            information.Backup.PreCmd = "echo before";
            using (BackupPanel panel = new BackupPanel())
            {
                // Collect writes the panel's backup values into another ApplicationInformation.
                // The timetable collected comes from NewApplication's default, with minute 30.
                panel.ApplicationInformation = information;
                ApplicationInformation collected = new ApplicationInformation();
                panel.Collect(collected);
                Assert.True(collected.Backup.Enable);
                Assert.True(collected.Backup.DeleteHistory);
                Assert.Equal(5, collected.Backup.ReserveTimespan);
                Assert.Equal(BackupReserveTimespanUnit.Week, collected.Backup.ReserveTimespanUnit);
                Assert.Equal("/special", collected.Backup.SpecialDirectory);
                Assert.True(collected.Backup.Shrink);
                Assert.Equal("echo before", collected.Backup.PreCmd);
                Assert.Equal(30, collected.Backup.Timetable.Triggers.Single().Minute.First.Start);

                // Showing a disabled backup and collecting again overwrites the earlier values:
                // Enable becomes false and the timetable null.
                information.Backup.Enable = false;
                panel.ApplicationInformation = information;
                panel.Collect(collected);
                Assert.False(collected.Backup.Enable);
                Assert.Null(collected.Backup.Timetable);
            }
        }

        [Fact]
        public void UninstallerRemovesTheFoldersAndTheDatabaseOrKeepsFilesWhenAsked()
        {
            // Each folder gets a subfolder and a file, so deletion must be recursive. With both
            // flags false only "files" remains and the database is kept; with both true the root
            // folder and the database are gone.
            foreach (bool deleteAll in new[] { false, true })
            {
                ApplicationInformation information = TestEnvironment.NewApplication(TestEnvironment.NewDirectory());
                information.Database = this.sql.NewDatabase(true);
                using (MsSqlHandler handler = new MsSqlHandler(new GlobalSettings(), information.Database))
                {
                    handler.Install();
                }
                foreach (string folder in new[] { "web", "plugins", "runtime", "logs", "files" })
                {
                    Directory.CreateDirectory(Path.Combine(information.RootDirectory, folder, "sub"));
                    File.WriteAllText(Path.Combine(information.RootDirectory, folder, "file.txt"), folder);
                }

                new Uninstaller(information).Uninstall(deleteAll, deleteAll);

                Assert.Equal(deleteAll ? new string[0] : new[] { "files" },
                    Directory.Exists(information.RootDirectory) ? Directory.GetDirectories(information.RootDirectory).Select(Path.GetFileName).ToArray() : new string[0]);
                Assert.Equal(deleteAll, !Directory.Exists(information.RootDirectory));
                using (MsSqlHandler handler = new MsSqlHandler(new GlobalSettings(), information.Database))
                {
                    Assert.Equal(!deleteAll, handler.Exist(information.Database.Database));
                }
            }

            // A web folder file that cannot be deleted keeps the web folder; the rest still goes.
            ApplicationInformation locking = TestEnvironment.NewApplication(TestEnvironment.NewDirectory());
            locking.Database = this.sql.NewDatabase(true);
            using (MsSqlHandler handler = new MsSqlHandler(new GlobalSettings(), locking.Database))
            {
                handler.Install();
            }
            // The locking case has only web and logs folders, so the asserts below show which of
            // them survives.
            Directory.CreateDirectory(Path.Combine(locking.RootDirectory, "logs"));
            string locked = Path.Combine(locking.RootDirectory, "web", "bin", "locked.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(locked));
            File.WriteAllText(locked, "in use");
            // chattr +i makes the file immutable, so its deletion fails. The finally block clears
            // the flag again so the folder can be removed later.
            Chattr("+i", locked);
            try
            {
                new Uninstaller(locking).Uninstall(true, true);
            }
            finally
            {
                Chattr("-i", locked);
            }

            // The web folder survives because of the locked file, while logs is removed and the
            // database is still dropped.
            Assert.Equal(new[] { "web" }, Directory.GetDirectories(locking.RootDirectory).Select(Path.GetFileName).ToArray());
            using (MsSqlHandler handler = new MsSqlHandler(new GlobalSettings(), locking.Database))
            {
                Assert.False(handler.Exist(locking.Database.Database));
            }
        }

        /// <summary>
        /// Runs chattr with the flag and quoted path, and fails the test on a nonzero exit code.
        /// </summary>
        private static void Chattr(string flag, string file)
        {
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start("chattr", flag + " \"" + file + "\""))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void UpdaterDeliversThePackageToTheApplicationsBuiltInWebServer()
        {
            ApplicationInformation information = TestEnvironment.NewInstalledApplication();
            InformationService.Save(information);
            // EnsureWebServer starts the application's built-in web server. The information is
            // then read again so Updater works with what the service stored after that.
            InformationService.EnsureWebServer(information.Id);
            Assert.True(InformationService.TryGet(information.Id, out information));
            string package = Path.Combine(TestEnvironment.NewDirectory(), "crm.isp");
            // 70000 bytes cycling through every byte value, so a truncated or reordered copy fails
            // the comparison.
            File.WriteAllBytes(package, Enumerable.Range(0, 70000).Select(i => (byte)i).ToArray());

            new Updater(information, package).Update();
            // The package must arrive unchanged as App_Data/publishing.pkg under the web physical
            // path.
            Assert.Equal(File.ReadAllBytes(package), File.ReadAllBytes(Path.Combine(information.Web.PhysicalPath, "App_Data", "publishing.pkg")));
            InformationService.StopWebServer(information.Id);
        }

        /// <summary>
        /// Set from the setup dialog's buttons and compared with the main window's save button
        /// after creation.
        /// </summary>
        private System.Drawing.Size okButtonSize;

        /// <summary>
        /// Opens the main window as the tray menu does and gives back its application list.
        /// </summary>
        private ListBox OpenMain()
        {
            // Opens Main through the context as the tray menu does, then finds the form among open
            // forms by name.
            this.service.Context.ShowDialog<Main>(null);
            return (ListBox)Application.OpenForms["Main"].Controls.Find("applicationList", true)[0];
        }

        /// <summary>
        /// Runs ProcessCreation while a timer fills the setup dialog with the given values, presses OK once,
        /// then Cancel, and closes every message box; returns the message boxes' captions.
        /// </summary>
        private List<string> ProcessCreation(ApplicationSetupInformation setup, Dictionary<string, string> values)
        {
            List<string> captions = new List<string>();
            // After the first press, later appearances of the setup dialog get Cancel. This ends
            // the flow when validation fails and the dialog is shown again.
            bool confirmed = false;
            using (Timer timer = new Timer())
            {
                // A WinForms timer ticks on the UI thread, so it keeps firing while
                // ProcessCreation runs its modal loops.
                timer.Interval = 200;
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form is ApplicationSetupDialog)
                        {
                            foreach (KeyValuePair<string, string> value in values)
                            {
                                form.Controls.Find(value.Key, true)[0].Text = value.Value;
                            }
                            Button button = (Button)form.Controls.Find(confirmed ? "cancelButton" : "okButton", true)[0];
                            this.okButtonSize = button.Size;
                            confirmed = true;
                            // Posting the click with BeginInvoke lets the tick handler return
                            // before the click starts its own modal work.
                            form.BeginInvoke(new MethodInvoker(button.PerformClick));
                        }
                        else if (form.Modal)
                        {
                            captions.Add(form.Text);
                            form.BeginInvoke(new MethodInvoker(form.Close));
                        }
                    }
                };
                timer.Start();
                // Blocks until the creation flow ends. The timer is disposed only afterwards.
                this.service.Context.ProcessCreation(setup);
            }
            return captions;
        }

        [Fact]
        public void ProcessCreationInstallsTheApplicationFromTheDialogsValues()
        {
            string folder = TestEnvironment.NewDirectory();
            string package = Path.Combine(folder, "shop.isp");
            string licence = Path.Combine(folder, "shop.lic");
            File.WriteAllBytes(package, Enumerable.Range(0, 50000).Select(i => (byte)(i * 7)).ToArray());
            File.WriteAllText(licence, "licence");
            string root = Path.Combine(folder, "apps", "shop");
            // A random six-character suffix keeps database names apart across runs against the
            // same server.
            string database = "shop" + Guid.NewGuid().ToString("N").Substring(0, 6);
            ListBox list = this.OpenMain();

            List<string> captions = this.ProcessCreation(new ApplicationSetupInformation(package, licence), new Dictionary<string, string>
            {
                { "rootDirectoryEdit", root }, { "serverEdit", "127.0.0.1," + this.sql.Port }, { "databaseEdit", database }
            });

            // A successful install shows exactly one message box, and its caption is compared
            // verbatim.
            Assert.Equal(new[] { "安装成功" }, captions);
            ApplicationInformation stored = InformationService.GetByRootDirectory(root);
            Assert.Contains(stored.Id, list.Items.Cast<ApplicationInformation>().Select(a => a.Id));
            // The setup dialog's OK button must match the size of the main window's save button.
            Assert.Equal(list.FindForm().Controls.Find("saveButton", true)[0].Size, this.okButtonSize);
            list.FindForm().Close();
            Assert.Equal("shop", stored.Web.SiteComment);
            Assert.Equal(new Version(2, 5, 0, 0), stored.PlatformVersion);
            Assert.True(stored.Web.WebServerPort > 0);
            // The licence file is copied into the web folder under its own file name, and the
            // package lands as publishing.pkg.
            Assert.Equal("licence", File.ReadAllText(Path.Combine(root, "web", "shop.lic")));
            Assert.Equal(File.ReadAllBytes(package), File.ReadAllBytes(Path.Combine(root, "web", "App_Data", "publishing.pkg")));
            using (MsSqlHandler handler = new MsSqlHandler(new GlobalSettings(), stored.Database))
            {
                Assert.True(handler.Exist(database));
            }
            InformationService.StopWebServer(stored.Id);
        }

        [Fact]
        public void ProcessCreationRefusesAnEmptySiteCommentAndCreatesNothing()
        {
            string folder = TestEnvironment.NewDirectory();
            string root = Path.Combine(folder, "apps", "blog");
            ListBox list = this.OpenMain();
            object shown = list.DataSource;
            // The package path does not exist and there is no licence, and the site comment is
            // emptied, so validation refuses the values.
            List<string> captions = this.ProcessCreation(new ApplicationSetupInformation(Path.Combine(folder, "blog.isp"), null),
                new Dictionary<string, string> { { "rootDirectoryEdit", root }, { "siteCommentEdit", string.Empty } });

            // Exactly one message box appears, and the test compares its caption verbatim. No
            // folder and no stored application are created, and the list keeps its DataSource
            // object.
            Assert.Equal(new[] { "安装应用" }, captions);
            Assert.False(Directory.Exists(root));
            Assert.Null(InformationService.GetByRootDirectory(root));
            Assert.Same(shown, list.DataSource);
            list.FindForm().Close();
        }
    }
}
