/*
 * Keeps backup scheduling in step with applications: a change registers a DatabaseBackupJob for
 * the application with the shared Scheduler, and a deletion unschedules it.
 */
using System;

namespace Drarador.ApplicationCenter.Database
{
    [Serializable]
    public class ApplicationDatabaseService : AbstractMaintenanceService
    {
        public override string Name
        {
            get { return "应用数据库服务"; }
        }

        public void InformChanged(ApplicationInformation applicationInformation)
        {
            Scheduler.Instance.AddBackup<DatabaseBackupJob>(applicationInformation);
        }
        public void InformDeleted(ApplicationInformation applicationInformation)
        {
            Scheduler.Instance.Unschedule(applicationInformation);
        }
    }
}
