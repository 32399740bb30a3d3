/*
 * Acts as the maintenance-service facade for application records, forwarding listing, saving,
 * lookup and deletion to ApplicationCenterPersistence.Instance. It also holds a single pending
 * setup request between PushApplicationSetup and PopApplicationSetup and picks the release or beta
 * runtime-library version from GlobalSettings. Per-application web servers are managed through
 * WebServerManager. RefreshCache and Save(GlobalSettings) release the WebServerManager,
 * GlobalSettings and environment singletons, then call EnsureWebServer for every stored
 * application when the web server is enabled.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;

namespace Drarador.ApplicationCenter
{
    [Serializable]
    public class ApplicationInformationService : AbstractMaintenanceService
    {
        public override string Name
        {
            get { return "应用信息服务"; }
        }

        public List<ApplicationInformation> List()
        {
            return ApplicationCenterPersistence.Instance.List();
        }

        public void Save(ApplicationInformation information)
        {
            ApplicationCenterPersistence.Instance.Save(information);
        }

        public ApplicationInformation GetByRootDirectory(string rootDirectory)
        {
            return ApplicationCenterPersistence.Instance.GetByRootDirectory(rootDirectory);
        }

        public bool TryGet(Guid id, out ApplicationInformation applicationInformation)
        {
            return ApplicationCenterPersistence.Instance.TryGet(id, out applicationInformation);
        }

        public void DeleteApplication(Guid applicationId)
        {
            ApplicationCenterPersistence.Instance.DeleteApplication(applicationId);
        }

        public GlobalSettings GlobalSettings
        {
            get { return GlobalSettings.Instance; }
        }

        public Version GetCurrentRuntimeLibrariesVersion()
        {
            // Beta mode in the global settings selects the beta zip's version. Either version is
            // 0.0 when its zip or the zip's comment is missing.
            if (!this.GlobalSettings.IsBetaMode)
                return ApplicationEnvironment.RuntimeLibrariesReleaseVersion;
            else
                return ApplicationEnvironment.RuntimeLibrariesBetaVersion;
        }

        #region Application-Management
         
        #region Setup

        /// <summary>
        /// Holds only one request. A second push before a pop replaces the first, and a pop returns
        /// the request once and clears it, returning null when nothing is pending.
        /// </summary>
        private ApplicationSetupInformation unhandledApplicationSetupInformation;
               
        public void PushApplicationSetup(ApplicationSetupInformation applicationSetupInformation)
        {
            this.unhandledApplicationSetupInformation = applicationSetupInformation;
        }
                
        public ApplicationSetupInformation PopApplicationSetup()
        {
            if (this.unhandledApplicationSetupInformation != null) {
                ApplicationSetupInformation result = this.unhandledApplicationSetupInformation;
                this.unhandledApplicationSetupInformation = null;
                return result;
            }
            return null;
        }
        #endregion

        #endregion
        /// <summary>
        /// The releases come first, so GlobalSettings.Instance and WebServerManager.Instance are
        /// read again only after them.
        /// </summary>
        public void RefreshCache()
        {
            WebServerManager.Release();
            GlobalSettings.Release();

            ApplicationEnvironment.Refresh();

            if (GlobalSettings.Instance.IsEnableWebServer())
            {
                foreach (ApplicationInformation information in ApplicationCenterPersistence.Instance.List())
                {
                    EnsureWebServer(information.Id);
                }
            }
        }

        public void Save(GlobalSettings settings)
        {
            // Saving comes first, so the refresh below and the web-server checks run only after
            // the new settings have been written.
            settings.Save();

            WebServerManager.Release();
            GlobalSettings.Release();

            ApplicationEnvironment.Refresh();

            if (GlobalSettings.Instance.IsEnableWebServer())
            {
                foreach (ApplicationInformation information in ApplicationCenterPersistence.Instance.List())
                {
                    EnsureWebServer(information.Id);
                }
            }
        }

        /// <summary>
        /// Returns 0 when no stored application has the given id; otherwise returns whatever
        /// EnsureStarted returns for that record.
        /// </summary>
        public int EnsureWebServer(Guid applicationId)
        {
            ApplicationInformation information;
            if (ApplicationCenterPersistence.Instance.TryGet(applicationId, out information))
            {
                return WebServerManager.Instance.EnsureStarted(this, information);
            }
            return 0;
        }

        public void StopWebServer(Guid applicationId)
        {
            WebServerManager.Instance.Stop(applicationId);
        }

        public bool IsWebServerRunning(Guid applicationId)
        {
            return WebServerManager.Instance.IsRunning(applicationId);
        }

        public void InformChanged(ApplicationInformation applicationInformation)
        {
            Scheduler.Instance.AddWakeUp<WakeUpJob>(applicationInformation);
        }
    }
}
