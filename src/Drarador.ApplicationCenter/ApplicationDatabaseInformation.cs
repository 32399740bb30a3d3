/*
 * Carries an application's database connection details, whether installation creates the database,
 * and the data and log file sizes. It is marked Serializable. Clone produces an independent copy.
 */
using System;

namespace Drarador.ApplicationCenter
{
    /// <summary>
    /// 应用的数据库信息。
    /// </summary>
    [Serializable]
    public sealed class ApplicationDatabaseInformation
    {
        private string server;
        private string database;
        private string user;
        private string password;
        private bool creation;
        /// <summary>
        /// Stays 0 until it is filled; the same holds for LogFileSize.
        /// </summary>
        private long dataFileSize;
        private long logFileSize;

        public string Server
        {
            get { return this.server; }
            set { this.server = value; }
        }

        public string Database
        {
            get { return this.database; }
            set { this.database = value; }
        }

        public string User
        {
            get { return this.user; }
            set { this.user = value; }
        }

        public string Password
        {
            get { return this.password; }
            set { this.password = value; }
        }

        /// <summary>
        /// 安装时是否新建数据库；否则只测试连接。
        /// </summary>
        public bool Creation
        {
            get { return this.creation; }
            set { this.creation = value; }
        }

        /// <summary>
        /// 数据文件大小（字节），由 MsSqlHandler.ReadDatabaseSize 填写。
        /// </summary>
        public long DataFileSize
        {
            get { return this.dataFileSize; }
            set { this.dataFileSize = value; }
        }

        /// <summary>
        /// 日志文件大小（字节），由 MsSqlHandler.ReadDatabaseSize 填写。
        /// </summary>
        public long LogFileSize
        {
            get { return this.logFileSize; }
            set { this.logFileSize = value; }
        }

        public ApplicationDatabaseInformation Clone()
        {
            // Every field is a string or a value type, so this memberwise copy is independent:
            // setting a property on the copy leaves the original unchanged.
            return (ApplicationDatabaseInformation)this.MemberwiseClone();
        }
    }
}
