// Stand-in for the Quartz.NET 1.x job API (the registry serves 3.x and later only, whose API differs).
// Only the members this project calls; running jobs is the Scheduler's (Drarador.ApplicationCenter).
using System;
using System.Collections.Generic;

namespace Quartz
{
    /// <summary>
    /// 有状态任务：同一任务的两次执行不会同时进行。
    /// </summary>
    public interface IStatefulJob
    {
        void Execute(JobExecutionContext context);
    }

    /// <summary>
    /// 任务执行上下文。
    /// </summary>
    public class JobExecutionContext
    {
        private readonly JobDetail jobDetail;

        public JobExecutionContext(JobDetail jobDetail)
        {
            this.jobDetail = jobDetail;
        }

        public JobDetail JobDetail
        {
            get { return this.jobDetail; }
        }
    }

    /// <summary>
    /// 任务明细。
    /// </summary>
    public class JobDetail
    {
        private readonly JobDataMap jobDataMap = new JobDataMap();

        public JobDataMap JobDataMap
        {
            get { return this.jobDataMap; }
        }
    }

    /// <summary>
    /// 任务数据表。
    /// </summary>
    [Serializable]
    public class JobDataMap
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object Get(string key)
        {
            object value;
            this.values.TryGetValue(key, out value);
            return value;
        }

        public void Put(string key, object value)
        {
            this.values[key] = value;
        }
    }
}
