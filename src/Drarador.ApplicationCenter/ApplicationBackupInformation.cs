/*
 * Holds one application's scheduled database backup settings, which XML serialization stores with
 * everything except Owner. Scheduler.AddBackup reads Enable and Timetable to decide whether to
 * register a backup job. GetTargetDirectory resolves where backups go: the special directory when
 * one is set, otherwise the global backup root combined with the owning application's default
 * subdirectory.
 */
using System;
using System.Xml.Serialization;
using Drarador.Data.Timing;

namespace Drarador.ApplicationCenter
{
    /// <summary>
    /// 应用的数据库定时备份设置。
    /// </summary>
    [Serializable]
    public sealed class ApplicationBackupInformation
    {
        /// <summary>
        /// Scheduler.AddBackup schedules a job only when this is true and a Timetable is also set;
        /// otherwise it removes any existing backup job for the application.
        /// </summary>
        private bool enable;
        private Timetable timetable;
        private bool deleteHistory;
        /// <summary>
        /// The retention amount, read together with ReserveTimespanUnit. No range check is made, so
        /// zero or negative values are stored as given.
        /// </summary>
        private int reserveTimespan;
        private BackupReserveTimespanUnit reserveTimespanUnit;
        private string specialDirectory;
        private bool shrink;
        private string preCmd;
        /// <summary>
        /// Because of XmlIgnore this is null after deserialization until it is assigned again.
        /// GetTargetDirectory dereferences it whenever no special directory is set.
        /// </summary>
        private ApplicationInformation owner;

        public bool Enable
        {
            get { return this.enable; }
            set { this.enable = value; }
        }

        /// <summary>
        /// Scheduler.AddBackup binds this instance's IsDue as the job's due check. Assigning a new
        /// Timetable takes effect only after AddBackup is called again.
        /// </summary>
        public Timetable Timetable
        {
            get { return this.timetable; }
            set { this.timetable = value; }
        }

        /// <summary>
        /// 是否删除早于保留时间的备份。
        /// </summary>
        public bool DeleteHistory
        {
            get { return this.deleteHistory; }
            set { this.deleteHistory = value; }
        }

        public int ReserveTimespan
        {
            get { return this.reserveTimespan; }
            set { this.reserveTimespan = value; }
        }

        public BackupReserveTimespanUnit ReserveTimespanUnit
        {
            get { return this.reserveTimespanUnit; }
            set { this.reserveTimespanUnit = value; }
        }

        /// <summary>
        /// 特殊指定的备份目录；为空时使用默认目录。
        /// </summary>
        public string SpecialDirectory
        {
            get { return this.specialDirectory; }
            set { this.specialDirectory = value; }
        }

        /// <summary>
        /// 备份后是否收缩数据库。
        /// </summary>
        public bool Shrink
        {
            get { return this.shrink; }
            set { this.shrink = value; }
        }

        /// <summary>
        /// 备份前执行的命令。
        /// </summary>
        public string PreCmd
        {
            get { return this.preCmd; }
            set { this.preCmd = value; }
        }

        /// <summary>
        /// 所属应用，由 ApplicationInformation.Backup 赋值时设置。
        /// </summary>
        [XmlIgnore]
        public ApplicationInformation Owner
        {
            get { return this.owner; }
            set { this.owner = value; }
        }

        /// <summary>
        /// 备份目标目录：特殊指定的目录，否则为备份根目录下此应用的默认子目录。
        /// </summary>
        public string GetTargetDirectory(GlobalSettings globalSettings)
        {
            // Both null and "" fall through to the default. A whitespace-only value is not empty,
            // so it is returned unchanged.
            if (!string.IsNullOrEmpty(this.specialDirectory))
            {
                return this.specialDirectory;
            }
            // The root comes from GlobalSettings.GetBackupRootDirectory, which falls back to the
            // default root when none is configured. globalSettings and Owner must be non-null
            // here.
            return Utils.Path.Combine(globalSettings.GetBackupRootDirectory(), this.owner.GetDefaultBackupSubdirectory());
        }
    }
}
