/*
 * Starts and stops the service's background work. StartListening loads .NET Remoting settings from
 * the service's config file and then runs StartApps. For every stored application, StartApps
 * schedules a database backup job and a wake-up job, ensures the built-in web server when the
 * global setting allows it, and then starts the scheduler. StopListening unregisters every
 * remoting channel, releases the scheduler and releases the web server manager. Each step has its
 * own try block, so a failure is logged and the remaining steps still run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using Drarador.ApplicationCenter.Database;
using Drarador.Logging;

namespace Drarador.ApplicationCenter.Service
{
    public class ServiceRunner
    {
        private static readonly ILogger logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ServiceRunner()
        {
        }

        public void StartListening()
        {
            // The true argument turns on the remoting security check. If this call throws,
            // StartApps never runs and the exception goes to the caller.
            RemotingConfiguration.Configure(
                Path.Combine(Platform.GetCurrentAssemblyDirectory(), "Drarador.ApplicationCenter.Service.exe.config"),
                true);
            StartApps();
        }

        #region

        private void StartApps()
        {
            var scheduler = Scheduler.Instance;
            var webServerService = new ApplicationInformationService();
            // Each application has three separate try blocks, so a failed backup job does not
            // prevent its wake-up job, its web server or any later application.
            var applicationInformations = ApplicationCenterPersistence.Instance.List();
            foreach (ApplicationInformation applicationInformation in applicationInformations)
            {
                #region ---------DataBaseBackup

                try
                {
                    Scheduler.Instance.AddBackup<DatabaseBackupJob>(applicationInformation);
                }
                catch (Exception exception)
                {
                    logger.Error(
                        string.Format("加入应用{0}的数据库定时备份任务时发生错误。", applicationInformation.FriendlyName), exception);
                }

                #endregion

                #region ---------WakeUp

                try
                {
                    Scheduler.Instance.AddWakeUp<WakeUpJob>(applicationInformation);
                }
                catch (Exception exception)
                {
                    logger.Error(string.Format("加入应用{0}的定时唤醒任务时发生错误。", applicationInformation.FriendlyName), exception);
                }

                #endregion

                #region ---------WebServer

                try
                {
                    // The setting is checked again for each application, not once before the loop.
                    if (GlobalSettings.Instance.IsEnableWebServer())
                    {
                        webServerService.EnsureWebServer(applicationInformation.Id);
                    }
                }
                catch (Exception exception)
                {
                    logger.Error(string.Format("启动应用{0}的内置WEB服务时发生错误。", applicationInformation.FriendlyName), exception);
                }

                #endregion
            }

            logger.Debug("任务调度器准备启动。");
            try
            {
                // All jobs are added before the scheduler starts. A failure here is only logged,
                // so StartListening still returns normally even though no jobs will run.
                scheduler.Start();
                logger.Debug("任务调度器启动成功。");
            }
            catch (Exception exception)
            {
                logger.Error("启动任务调度器时发生错误。", exception);
            }
        }

        #endregion

        public void StopListening()
        {
            var channels = ChannelServices.RegisteredChannels;
            foreach (IChannel channel in channels)
            {
                try
                {
                    // Only TCP channels are told to stop listening before they are unregistered.
                    // Other channel types are only unregistered.
                    var tcpChannel = channel as System.Runtime.Remoting.Channels.Tcp.TcpChannel;
                    if (tcpChannel != null) tcpChannel.StopListening(null);
                    ChannelServices.UnregisterChannel(channel);
                }
                catch (Exception exception)
                {
                    logger.Error(string.Format("注销信道{0}时发生错误。", channel.ChannelName), exception);
                }
            }

            // The scheduler and the web server are released in separate try blocks, so a failure
            // in one still lets the other shut down.
            try
            {
                Scheduler.Release();
            }
            catch (Exception exception)
            {
                logger.Error("关闭任务调度器时发生错误。", exception);
            }

            try
            {
                WebServerManager.Release();
            }
            catch (Exception exception)
            {
                logger.Error("关闭内置WEB服务时发生错误。", exception);
            }
        }
    }
}
