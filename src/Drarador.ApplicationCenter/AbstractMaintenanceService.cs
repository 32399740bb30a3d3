/*
 * Base for background services reached over .NET Remoting. It keeps a status that Start and Stop
 * set and that Hello reports, and the GUI's CreateService hands out a proxy only while Hello
 * answers Running.
 */
using System;

namespace Drarador.ApplicationCenter
{
    /// <summary>
    /// 维护服务基类：通过远程处理以单件方式提供，租约永不过期。
    /// </summary>
    public abstract class AbstractMaintenanceService : MarshalByRefObject, IMaintenanceService
    {
        /// <summary>
        /// Starts as Running, so a new instance already answers Hello as running before Start is
        /// called.
        /// </summary>
        private MaintenanceServiceStatus status = MaintenanceServiceStatus.Running;

        public abstract string Name { get; }

        public void Start()
        {
            this.status = MaintenanceServiceStatus.Running;
        }

        public void Stop()
        {
            // Stop only changes the reported status; the object stays reachable, but CreateService
            // then returns null for it.
            this.status = MaintenanceServiceStatus.Stop;
        }

        public MaintenanceServiceStatus Hello()
        {
            return this.status;
        }

        /// <summary>
        /// 返回 null 表示无限租约，远程单件不会被回收。
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
