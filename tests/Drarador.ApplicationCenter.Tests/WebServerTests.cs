/*
 * Exercises the built-in web server through ApplicationInformationService. EnsureWebServer starts
 * a server for a stored application, saves the port it used, and returns the same port while the
 * server runs; StopWebServer ends it. A saved port held by another listener, or an unknown id,
 * yields 0. Wake-ups are checked both directly and through the Scheduler, and a large POST through
 * WebServerContext must arrive unchanged. Applications come from the extracted runtime-libraries
 * zip, and results are observed through HTTP answers and files the pages write into App_Data. Most
 * tests call Reset first so stored applications and singletons from earlier tests do not carry
 * over.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Drarador.ApplicationCenter.Tests
{
    public class WebServerTests
    {
        private static string Get(string url)
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadString(url);
            }
        }

        /// <summary>
        /// Each wake-up is counted as one line of wakeups.txt, and a missing file counts as zero
        /// wake-ups.
        /// </summary>
        private static int CountWakeUps(ApplicationInformation information)
        {
            string file = Path.Combine(information.Web.PhysicalPath, "App_Data", "wakeups.txt");
            return File.Exists(file) ? File.ReadAllLines(file).Length : 0;
        }

        [Fact]
        public void EnsureWebServerServesTheApplicationOnASavedPortUntilStopped()
        {
            TestEnvironment.Reset();
            ApplicationInformationService service = new ApplicationInformationService();
            ApplicationInformation information = TestEnvironment.NewInstalledApplication();
            service.Save(information);

            // The first start picks a port of 8081 or higher, and the saved copy read back below
            // must hold that same port.
            int port = service.EnsureWebServer(information.Id);
            Assert.True(port >= 8081);
            ApplicationInformation stored;
            Assert.True(new ApplicationCenterPersistence().TryGet(information.Id, out stored));
            Assert.Equal(port, stored.Web.WebServerPort);
            Assert.Contains("Drarador application running", Get(string.Format("http://127.0.0.1:{0}/Default.aspx", port)));
            // While the server runs, a repeat call returns the existing port instead of starting a
            // second server.
            Assert.Equal(port, service.EnsureWebServer(information.Id));
            Assert.True(service.IsWebServerRunning(information.Id));

            service.StopWebServer(information.Id);
            Assert.False(service.IsWebServerRunning(information.Id));
            Assert.Throws<WebException>(() => Get(string.Format("http://127.0.0.1:{0}/Default.aspx", port)));
            // After stopping, the server restarts on the saved port, so the same URL answers
            // again.
            Assert.Equal(port, service.EnsureWebServer(information.Id));
            Assert.Contains("Drarador application running", Get(string.Format("http://127.0.0.1:{0}/Default.aspx", port)));
            // An id with no stored application gives 0, meaning no server was started.
            Assert.Equal(0, service.EnsureWebServer(Guid.NewGuid()));
        }

        [Fact]
        public void ASavedPortThatAnotherListenerHoldsGivesNoServer()
        {
            TestEnvironment.Reset();
            TcpListener other = new TcpListener(IPAddress.Any, 0);
            other.Start();
            try
            {
                ApplicationInformationService service = new ApplicationInformationService();
                ApplicationInformation information = TestEnvironment.NewInstalledApplication();
                // The saved port is held by another listener on all addresses, so the server
                // cannot bind it. EnsureWebServer then returns 0 and reports no server running.
                information.Web.WebServerPort = ((IPEndPoint)other.LocalEndpoint).Port;
                service.Save(information);

                Assert.Equal(0, service.EnsureWebServer(information.Id));
                Assert.False(service.IsWebServerRunning(information.Id));
            }
            finally
            {
                other.Stop();
            }
        }

        [Fact]
        public void WakeUpReachesTheWakeUpPageDirectlyAndThroughTheScheduledJob()
        {
            TestEnvironment.Reset();
            ApplicationInformationService service = new ApplicationInformationService();
            ApplicationInformation information = TestEnvironment.NewInstalledApplication();
            service.Save(information);
            // Saving again stores the live port and EnableWakeUp, which the scheduled job reads
            // from the stored application.
            information.Web.Port = service.EnsureWebServer(information.Id);
            information.EnableWakeUp = true;
            service.Save(information);

            // A direct wake-up must add exactly one line before the scheduler is involved.
            information.Web.WakeUp();
            Assert.Equal(1, CountWakeUps(information));

            // InformChanged hands the changed application to the service. Check at a fixed moment
            // is then expected to run the wake-up job, which works asynchronously, hence the
            // polling for up to about 10 seconds.
            service.InformChanged(information);
            Scheduler.Instance.Check(new DateTime(2026, 12, 14, 10, 5, 0));
            for (int i = 0; i < 100 && CountWakeUps(information) < 2; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(2, CountWakeUps(information));
            // Resetting again releases the Scheduler so its job does not fire during later tests.
            TestEnvironment.Reset();
        }

        [Fact]
        public void APostReachesTheSetupPageWithItsBodyIntact()
        {
            ApplicationInformation information = TestEnvironment.NewInstalledApplication();
            // A probe on port 0 yields a free loopback port, which is released before
            // WebServerContext binds it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // A fixed seed of 7 makes the 300000 random bytes the same on every run.
            byte[] package = new byte[300000];
            new Random(7).NextBytes(package);

            using (new WebServerContext(information.Web.PhysicalPath, port))
            using (WebClient client = new WebClient())
            {
                byte[] answer = client.UploadData(string.Format("http://127.0.0.1:{0}/Drarador.Web.Distribution.Publishing.Setup.aspx", port), package);
                // The setup page answers with the byte count it read, so a truncated body would
                // show a smaller number.
                Assert.Equal("received 300000 bytes", System.Text.Encoding.UTF8.GetString(answer).Trim());
            }
            // The page saves the body to publishing.pkg, and a byte-for-byte match shows nothing
            // was altered in transit.
            Assert.Equal(package, File.ReadAllBytes(Path.Combine(information.Web.PhysicalPath, "App_Data", "publishing.pkg")));
        }
    }
}
