/*
 * Runs ServiceRunner in-process and reaches its two remoting services over TCP on loopback port
 * 18125. Each service must answer Hello with Running, and the information service must list the
 * single application saved beforehand. The database service must accept change and delete notices.
 * After StopListening, the port must refuse connections.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Remoting;
using Drarador.ApplicationCenter.Database;
using Drarador.ApplicationCenter.Service;
using Xunit;

namespace Drarador.ApplicationCenter.Tests
{
    public class ServiceTests
    {
        private static T Connect<T>()
        {
            return (T)Activator.GetObject(typeof(T), "tcp://127.0.0.1:18125/" + typeof(T).Name + ".rem");
        }

        [Fact]
        public void ServiceRunnerServesBothServicesThroughTheShippedConfigurationUntilStopped()
        {
            // Reset clears the stored applications first, so List returns exactly the one saved
            // below.
            TestEnvironment.Reset();
            ApplicationInformation information = TestEnvironment.NewApplication(TestEnvironment.NewDirectory());
            new ApplicationCenterPersistence().Save(information);

            ServiceRunner runner = new ServiceRunner();
            runner.StartListening();
            try
            {
                ApplicationInformationService informationService = Connect<ApplicationInformationService>();
                // A transparent proxy shows that calls go through remoting, not to a local
                // instance.
                Assert.True(RemotingServices.IsTransparentProxy(informationService));
                Assert.Equal(MaintenanceServiceStatus.Running, informationService.Hello());
                Assert.Equal(information.Id, Assert.Single(informationService.List()).Id);

                ApplicationDatabaseService databaseService = Connect<ApplicationDatabaseService>();
                Assert.Equal(MaintenanceServiceStatus.Running, databaseService.Hello());
                // Backup is disabled before the notices, so the database service receives an
                // application with no backup to schedule.
                information.Backup.Enable = false;
                databaseService.InformChanged(information);
                databaseService.InformDeleted(information);
            }
            finally
            {
                runner.StopListening();
            }
            // Once listening has stopped, a plain TCP connect to the same port fails with
            // SocketException.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 18125));
        }
    }
}
