/*
 * A scheduled job that looks up an application by the Id in its job data and calls WakeUp on that
 * application's Web information when it exists.
 */
using System;
using Quartz;

namespace Drarador.ApplicationCenter
{
    /// <summary>
    /// 定时唤醒任务：访问应用的唤醒页面，防止应用被挂起。
    /// </summary>
    public sealed class WakeUpJob : IStatefulJob
    {
        public void Execute(JobExecutionContext context)
        {
            // Scheduler.Run stores the Id under this key as a boxed Guid, and this unboxing cast
            // depends on that.
            Guid id = (Guid)context.JobDetail.JobDataMap.Get("ApplicationInformation");
            ApplicationInformation applicationInformation;
            // 应用已经不存在时什么都不做。
            if (ApplicationCenterPersistence.Instance.TryGet(id, out applicationInformation) && applicationInformation.Web != null)
            {
                // The application is looked up fresh on each run, so a deletion or a change to its
                // Web settings takes effect on the next run.
                applicationInformation.Web.WakeUp();
            }
        }
    }
}
