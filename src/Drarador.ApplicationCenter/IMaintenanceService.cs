namespace Drarador.ApplicationCenter
{
    /// <summary>
    /// 维护服务接口。
    /// </summary>
    public interface IMaintenanceService
    {
        /// <summary>
        /// 启动维护服务。
        /// </summary>
        void Start();

        /// <summary>
        /// 终止维护服务。
        /// </summary>
        void Stop();

        /// <summary>
        /// 获取维护服务当前状态。
        /// </summary>
        MaintenanceServiceStatus Hello();

        /// <summary>
        /// 获取维护服务名称。
        /// </summary>
        string Name { get; }
    }

    /// <summary>
    /// Status reported by IMaintenanceService.Hello. Running is 0 and Stop is 1, so the order must
    /// be kept for persisted or remoted values.
    /// </summary>
    public enum MaintenanceServiceStatus
    {
        Running,
        Stop
    }
}
