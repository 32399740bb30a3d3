using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Drarador.ApplicationCenter.Tests
{
    /// <summary>
    /// Runs the SQL Server stand-in (bin/SqlServer.exe) on a free loopback port with its own data folder.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        private readonly Process process;

        public SqlServerFixture()
        {
            this.Port = TestEnvironment.FreePort();
            this.DataDirectory = TestEnvironment.NewDirectory();
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"",
                Path.Combine(TestEnvironment.RepositoryBin, "SqlServer.exe"), this.Port, this.DataDirectory));
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            this.process = Process.Start(startInfo);
            Assert.Contains("listening", this.process.StandardOutput.ReadLine());
        }

        public int Port { get; private set; }

        public string DataDirectory { get; private set; }

        public ApplicationDatabaseInformation NewDatabase(bool creation)
        {
            ApplicationDatabaseInformation database = new ApplicationDatabaseInformation();
            database.Server = "127.0.0.1," + this.Port;
            database.Database = "db" + Guid.NewGuid().ToString("N").Substring(0, 8);
            database.User = "sa";
            database.Password = "secret";
            database.Creation = creation;
            return database;
        }

        public void Dispose()
        {
            this.process.Kill();
            this.process.WaitForExit();
        }
    }

    [CollectionDefinition("SQL Server")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
    }
}
