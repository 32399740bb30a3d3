/*
 * Two xUnit fixtures start external processes for one test collection: one runs bin/SqlServer.exe
 * under mono, and the other runs the background service under mono-service from a copy of bin.
 * Each constructor blocks until its process shows it is ready, so tests can use it right away.
 * Each Dispose ends its process. The collection definition at the end shares one instance of each
 * fixture across every test in that collection.
 */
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
            // FreePort binds port 0 briefly and returns the port the system chose; the listener is
            // stopped before the server binds it.
            this.Port = TestEnvironment.FreePort();
            this.DataDirectory = TestEnvironment.NewDirectory();
            // The arguments are the quoted executable path, the port, and the quoted data folder,
            // so paths containing spaces stay single arguments.
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"",
                Path.Combine(TestEnvironment.RepositoryBin, "SqlServer.exe"), this.Port, this.DataDirectory));
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            this.process = Process.Start(startInfo);
            // Reading the first stdout line blocks until the server writes it. The fixture fails
            // at once if that line does not contain "listening".
            Assert.Contains("listening", this.process.StandardOutput.ReadLine());
        }

        public int Port { get; private set; }

        public string DataDirectory { get; private set; }

        public ApplicationDatabaseInformation NewDatabase(bool creation)
        {
            ApplicationDatabaseInformation database = new ApplicationDatabaseInformation();
            database.Server = "127.0.0.1," + this.Port;
            // The first 8 hex digits of a new Guid give each call its own database name, shaped
            // like "db" followed by eight characters.
            database.Database = "db" + Guid.NewGuid().ToString("N").Substring(0, 8);
            database.User = "sa";
            database.Password = "secret";
            database.Creation = creation;
            return database;
        }

        public void Dispose()
        {
            // WaitForExit after Kill makes sure the process has ended before Dispose returns.
            this.process.Kill();
            this.process.WaitForExit();
        }
    }

    /// <summary>
    /// Runs the background service under mono-service from a copy of bin/, as the README starts it, and
    /// makes the GUI's context, connected to it, the running one.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        private readonly Process process;

        public ServiceFixture()
        {
            this.Directory = TestEnvironment.NewDirectory();
            // Every file under bin is copied with its relative path kept. The Substring drops the
            // bin path plus its separator, so bin/a/b.dll becomes Directory/a/b.dll.
            foreach (string file in System.IO.Directory.GetFiles(TestEnvironment.RepositoryBin, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(this.Directory, file.Substring(TestEnvironment.RepositoryBin.Length + 1));
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // --no-daemon keeps mono-service in the foreground so this Process tracks the service
            // itself. The lock file lives in the copy, away from any other run.
            ProcessStartInfo startInfo = new ProcessStartInfo("mono-service", string.Format("--no-daemon -l:\"{0}\" \"{1}\"",
                Path.Combine(this.Directory, "service.lock"), Path.Combine(this.Directory, "Drarador.ApplicationCenter.Service.exe")));
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardError = true;
            // MONO_PATH lets the runtime resolve assemblies from the copied folder.
            startInfo.EnvironmentVariables["MONO_PATH"] = this.Directory;
            this.process = Process.Start(startInfo);
            // Stderr is drained asynchronously and discarded, so the service cannot stall on a
            // full pipe.
            this.process.ErrorDataReceived += delegate { };
            this.process.BeginErrorReadLine();
            // The loop makes up to 300 attempts 100 ms apart, about 30 seconds in all, and ends as
            // soon as Context is set.
            for (int i = 0; i < 300 && this.Context == null; i++)
            {
                try
                {
                    // The connect throws SocketException until the service listens, so the context
                    // is only created once the port accepts.
                    new System.Net.Sockets.TcpClient("127.0.0.1", 18125).Close();
                    this.Context = Platform.Current.Plugin.GetSingleton<GUI.ApplicationCenterContext>(
                        new ReturnAction<GUI.ApplicationCenterContext>(GUI.ApplicationCenterContext.Create));
                }
                catch (System.Net.Sockets.SocketException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            Assert.NotNull(this.Context);
        }

        public string Directory { get; private set; }

        public GUI.ApplicationCenterContext Context { get; private set; }

        public void Dispose()
        {
            // Running kill with no signal option sends SIGTERM, letting mono-service stop the
            // service rather than being killed outright. The fixture then waits up to 10 seconds
            // for exit.
            Process.Start("kill", this.process.Id.ToString()).WaitForExit();
            this.process.WaitForExit(10000);
            // The singleton is released before the context is disposed, so later lookups cannot
            // return the disposed instance.
            Platform.Current.Plugin.ReleaseSingleton<GUI.ApplicationCenterContext>();
            this.Context.Dispose();
        }
    }

    /// <summary>
    /// Test classes marked with this collection name share one SqlServerFixture and one
    /// ServiceFixture, created before their first test and disposed after their last.
    /// </summary>
    [CollectionDefinition("Stand-ins")]
    public class StandInsCollection : ICollectionFixture<SqlServerFixture>, ICollectionFixture<ServiceFixture>
    {
    }
}
