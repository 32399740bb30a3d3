/*
 * Hosts the maintenance service either as a console program or under the Windows service manager,
 * depending on Environment.UserInteractive. In console mode, Main prints version and environment
 * details, starts a ServiceRunner and waits for ENTER before stopping it. Under the service
 * manager, ServiceBootstrap starts the same runner in OnStart and stops it in OnStop. DebugLogger
 * writes timestamped lines to the console.
 */
using System;
using System.Security.Permissions;
using System.ServiceProcess;

namespace Drarador.ApplicationCenter.Service
{
    internal static class DebugLogger
    {
        /// <summary>
        /// Null text prints nothing, not even the timestamp, and every other line gets a bracketed
        /// prefix with the date and the time to the millisecond.
        /// </summary>
        public static void Log(string text)
        {
            if (text == null)
                return;
            Console.Write(DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss,fff] "));
            Console.WriteLine(text);
        }

        /// <summary>
        /// Passes args to composite formatting, so placeholders such as {0} in text are replaced,
        /// and a malformed format string throws instead of being skipped.
        /// </summary>
        public static void Log(string text, params object[] args)
        {
            if (text == null)
                return;
            Console.Write(DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss,fff] "));
            Console.WriteLine(text, args);
        }
    }

    internal static class EntryPoint
    {
        [SecurityPermission(SecurityAction.Demand)]
        private static void Main()
        {
            // UserInteractive is true when the program is launched from a console and false when
            // the service control manager starts it.
            if (Environment.UserInteractive)
            {
                var runner = new ServiceRunner();
                try
                {
                    Console.WriteLine("Copyright (C) 2003-2010 Alrolor Software Technologies Co., Ltd. All Rights Reserved.");

                    Console.WriteLine("Alrolor Application Center Service {0}",
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);

                    Console.WriteLine(
                        ".Net Runtime Version: {0}\tImage Runtime Version:{1}", Environment.Version,
                        System.Reflection.Assembly.GetExecutingAssembly().ImageRuntimeVersion);

                    Console.WriteLine("OS Version: " + Environment.OSVersion);
                    Console.WriteLine("Now: " + DateTimeUtility.Format(DateTimeUtility.Now));
                    Console.WriteLine();

                    runner.StartListening();

                    Console.WriteLine("Press ENTER to exit the server.");
                    Console.ReadLine();

                    Console.WriteLine("The server is exiting.");
                }
                catch (DraradorException exception)
                {
                    // Only DraradorException is printed here. Any other exception still runs the
                    // finally block and then escapes Main.
                    Console.WriteLine(exception);
                }
                finally
                {
                    // Runs even when StartListening failed partway, so any channels or scheduler
                    // already started are released before Main returns or rethrows.
                    runner.StopListening();
                }
            }
            else
            {
                // ServiceBase.Run blocks until the service manager stops the service.
                ServiceBase.Run(new ServiceBootstrap());
            }
        }
    }

    public class ServiceBootstrap : ServiceBase
    {
        private readonly ServiceRunner runner = null;
        private System.ComponentModel.IContainer components = null;

        public ServiceBootstrap()
        {
            InitializeComponent();

            // This name must match the one the installer registered, or the service manager cannot
            // tie this process to the installed service.
            ServiceName = ApplicationCenterProperties.Current.GetServiceName();
            runner = new ServiceRunner();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                runner.StartListening();
            }
            catch (DraradorException)
            {
                // Releases whatever started before the failure, then rethrows, so the service
                // manager reports that the service failed to start.
                runner.StopListening();
                throw;
            }
        }

        protected override void OnStop()
        {
            runner.StopListening();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
        }
    }
}
