/*
 * Runs application jobs once per minute. Jobs are stored in a dictionary keyed by job kind and
 * application Id, and each entry holds a factory and a due predicate. Start arms a one-shot Timer
 * that fires just after each minute boundary, and OnTimer re-arms it after every tick. Check
 * truncates the time to the minute, marks due jobs as running, and queues them to the thread pool.
 * Run builds a fresh job, passes it the application Id, and clears the running mark when it
 * finishes. AddBackup and AddWakeUp replace an application's entry, so they can be called again
 * when its settings change.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Drarador.Logging;
using Quartz;

namespace Drarador.ApplicationCenter
{
    /// <summary>
    /// 任务调度器：每分钟检查一次，把到期的任务放到线程池中执行。任务的 JobDataMap 中
    /// "ApplicationInformation" 为应用的 Id；同一任务不会同时执行两次，执行失败只记日志。
    /// </summary>
    public sealed class Scheduler
    {
        private static readonly ILogger logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string APPLICATION_INFORMATION_KEY = "ApplicationInformation";

        /// <summary>
        /// 唤醒任务的间隔（分钟）。
        /// </summary>
        private const int WAKE_UP_INTERVAL = 5;

        private const string BACKUP_JOB = "Backup";

        private const string WAKE_UP_JOB = "WakeUp";

        /// <summary>
        /// Also the lock that guards running and timer.
        /// </summary>
        private readonly Dictionary<string, ScheduledJob> jobs = new Dictionary<string, ScheduledJob>();

        /// <summary>
        /// 正在执行的任务的键。
        /// </summary>
        private readonly HashSet<string> running = new HashSet<string>();

        private Timer timer;

        /// <summary>
        /// 启用备份时按备份时间表执行 T，否则移除此应用的备份任务。
        /// </summary>
        public void AddBackup<T>(ApplicationInformation applicationInformation) where T : IStatefulJob, new()
        {
            ApplicationBackupInformation backup = applicationInformation.Backup;
            // A null Backup, a disabled backup, or a missing timetable all lead to removal.
            if (backup != null && backup.Enable && backup.Timetable != null)
            {
                // Replaces any existing entry under the same key. IsDue is bound to the Timetable
                // instance present at this moment.
                this.Add(GetKey(BACKUP_JOB, applicationInformation.Id), new ScheduledJob(
                    applicationInformation.Id, delegate() { return new T(); }, backup.Timetable.IsDue));
            }
            else
            {
                this.Remove(GetKey(BACKUP_JOB, applicationInformation.Id));
            }
        }

        /// <summary>
        /// 应用开启唤醒且有 WEB 信息时每隔几分钟执行 T，否则移除此应用的唤醒任务。
        /// </summary>
        public void AddWakeUp<T>(ApplicationInformation applicationInformation) where T : IStatefulJob, new()
        {
            if (applicationInformation.EnableWakeUp && applicationInformation.Web != null)
            {
                this.Add(GetKey(WAKE_UP_JOB, applicationInformation.Id), new ScheduledJob(
                    applicationInformation.Id, delegate() { return new T(); },
                    delegate(DateTime time) { return time.Minute % WAKE_UP_INTERVAL == 0; }));
            }
            else
            {
                this.Remove(GetKey(WAKE_UP_JOB, applicationInformation.Id));
            }
        }

        /// <summary>
        /// 移除此应用的全部任务。
        /// </summary>
        public void Unschedule(ApplicationInformation applicationInformation)
        {
            // Removal does not stop a run already in progress; that run still clears its own
            // running mark when it ends.
            this.Remove(GetKey(BACKUP_JOB, applicationInformation.Id));
            this.Remove(GetKey(WAKE_UP_JOB, applicationInformation.Id));
        }

        public void Start()
        {
            lock (this.jobs)
            {
                // Calling Start again while the timer exists does nothing. After Shutdown sets the
                // timer to null, Start creates a new one.
                if (this.timer == null)
                {
                    // Timeout.Infinite makes the timer fire once; OnTimer recomputes the delay
                    // from the clock each time, so the ticks do not drift off the minute.
                    this.timer = new Timer(this.OnTimer, null, GetDelayToNextMinute(), Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// 启动此刻所在分钟到期、且没有在执行的任务。
        /// </summary>
        internal void Check(DateTime time)
        {
            // Example: 10:35:00.050 becomes 10:35:00.000, with Kind kept, so the predicates always
            // see a whole minute.
            DateTime minute = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind);
            List<KeyValuePair<string, ScheduledJob>> due = new List<KeyValuePair<string, ScheduledJob>>();
            lock (this.jobs)
            {
                foreach (KeyValuePair<string, ScheduledJob> pair in this.jobs)
                {
                    // The running mark is set under the same lock as this check, so a tick cannot
                    // start a job whose previous run is still going.
                    if (!this.running.Contains(pair.Key) && pair.Value.IsDue(minute))
                    {
                        this.running.Add(pair.Key);
                        due.Add(pair);
                    }
                }
            }
            foreach (KeyValuePair<string, ScheduledJob> pair in due)
            {
                // Gives each queued delegate its own copy of the pair instead of the shared loop
                // variable.
                KeyValuePair<string, ScheduledJob> job = pair;
                ThreadPool.QueueUserWorkItem(delegate { this.Run(job.Key, job.Value); });
            }
        }

        private void Run(string key, ScheduledJob job)
        {
            try
            {
                // WakeUpJob reads this value back under the same key and casts it to Guid.
                JobDetail detail = new JobDetail();
                detail.JobDataMap.Put(APPLICATION_INFORMATION_KEY, job.ApplicationId);
                // The factory creates a new job instance for every run, so no state carries over
                // between runs.
                job.Create().Execute(new JobExecutionContext(detail));
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("执行任务{0}时发生错误。", key), exception);
            }
            finally
            {
                lock (this.jobs)
                {
                    // Clearing the mark in finally keeps a failed job eligible for later minutes;
                    // without it, the job would never run again.
                    this.running.Remove(key);
                }
            }
        }

        private void OnTimer(object state)
        {
            try
            {
                // The finally block re-arms the timer even if Check throws.
                this.Check(DateTimeUtility.Now);
            }
            finally
            {
                lock (this.jobs)
                {
                    // Shutdown sets the timer to null, so a tick that is already running when
                    // Shutdown happens does not re-arm it.
                    if (this.timer != null)
                    {
                        this.timer.Change(GetDelayToNextMinute(), Timeout.Infinite);
                    }
                }
            }
        }

        private void Add(string key, ScheduledJob job)
        {
            lock (this.jobs)
            {
                this.jobs[key] = job;
            }
        }

        private void Remove(string key)
        {
            lock (this.jobs)
            {
                this.jobs.Remove(key);
            }
        }

        private static string GetKey(string kind, Guid applicationId)
        {
            // Produces "Backup:" or "WakeUp:" followed by the Guid's hyphenated form, so an
            // application has at most one job of each kind.
            return kind + ":" + applicationId;
        }

        /// <summary>
        /// 到下一分钟开始（稍后一点）的毫秒数。
        /// </summary>
        private static int GetDelayToNextMinute()
        {
            DateTime now = DateTimeUtility.Now;
            // Example: at 12:00:30.200 the delay is 60000 - 30200 + 50 = 29850 ms, so the timer
            // fires at 12:01:00.050.
            return 60000 - (now.Second * 1000 + now.Millisecond) + 50;
        }

        private void Shutdown()
        {
            lock (this.jobs)
            {
                if (this.timer != null)
                {
                    this.timer.Dispose();
                    this.timer = null;
                }
                // The running set is not cleared, because in-progress runs remove their own keys.
                this.jobs.Clear();
            }
        }

        #region 单件模式

        public static Scheduler Instance
        {
            get { return Platform.Current.Plugin.GetSingleton<Scheduler>(); }
        }

        /// <summary>
        /// 停止计时并清空任务，然后释放单件。
        /// </summary>
        public static void Release()
        {
            // Shutting down before the release stops the released instance's timer, so it does not
            // keep ticking.
            Scheduler.Instance.Shutdown();
            Platform.Current.Plugin.ReleaseSingleton<Scheduler>();
        }

        #endregion

        /// <summary>
        /// 一个已计划的任务。
        /// </summary>
        private sealed class ScheduledJob
        {
            public readonly Guid ApplicationId;
            public readonly ReturnAction<IStatefulJob> Create;
            /// <summary>
            /// Receives the minute-truncated time produced by Check.
            /// </summary>
            public readonly Predicate<DateTime> IsDue;

            public ScheduledJob(Guid applicationId, ReturnAction<IStatefulJob> create, Predicate<DateTime> isDue)
            {
                this.ApplicationId = applicationId;
                this.Create = create;
                this.IsDue = isDue;
            }
        }
    }
}
