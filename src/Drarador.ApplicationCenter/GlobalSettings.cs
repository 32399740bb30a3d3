/*
 * Holds program-wide settings that are serialized as XML to
 * ApplicationEnvironment.GlobalSettingsFilePath. Instance loads them lazily through the platform's
 * plugin singleton, using Load as the factory. Save overwrites the file with whichever object it
 * is called on, but the cached Instance keeps its old values until Release drops it and the next
 * read of Instance loads the file again.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Drarador.ApplicationCenter
{
    /// <summary>
    /// 全局设置，保存在程序目录下的 GlobalSettings.config 中；没有该文件时取默认值。
    /// </summary>
    [Serializable]
    public sealed class GlobalSettings
    {
        private string backupRootDirectory;

        private int databaseConnectionTimeout;

        private bool isBetaMode;

        /// <summary>
        /// XmlSerializer builds the object through its constructor, so this initializer still
        /// applies when the file has no EnableWebServer element, and also when no file exists.
        /// </summary>
        private bool enableWebServer = true;

        /// <summary>
        /// 备份根目录；为空时使用默认备份根目录。
        /// </summary>
        public string BackupRootDirectory
        {
            get { return this.backupRootDirectory; }
            set { this.backupRootDirectory = value; }
        }

        /// <summary>
        /// 数据库连接超时时间（秒）；0 表示使用默认值。
        /// </summary>
        public int DatabaseConnectionTimeout
        {
            get { return this.databaseConnectionTimeout; }
            set { this.databaseConnectionTimeout = value; }
        }

        /// <summary>
        /// 是否使用测试版运行库。
        /// </summary>
        public bool IsBetaMode
        {
            get { return this.isBetaMode; }
            set { this.isBetaMode = value; }
        }

        /// <summary>
        /// 是否启用内置 WEB 服务，默认启用。
        /// </summary>
        public bool EnableWebServer
        {
            get { return this.enableWebServer; }
            set { this.enableWebServer = value; }
        }

        /// <summary>
        /// Returns the same field as the EnableWebServer getter.
        /// </summary>
        public bool IsEnableWebServer()
        {
            return this.enableWebServer;
        }

        public string GetBackupRootDirectory()
        {
            if (string.IsNullOrEmpty(this.backupRootDirectory))
            {
                // Example: BackupRootDirectory set to "" or null returns
                // ApplicationEnvironment.DefaultBackupRootDirectory.
                return ApplicationEnvironment.DefaultBackupRootDirectory;
            }
            return this.backupRootDirectory;
        }

        public void Save()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GlobalSettings));
            // Creates or truncates the file; the directory must already exist.
            using (StreamWriter writer = new StreamWriter(ApplicationEnvironment.GlobalSettingsFilePath))
            {
                serializer.Serialize(writer, this);
            }
        }

        #region 单件模式

        public static GlobalSettings Instance
        {
            get { return Platform.Current.Plugin.GetSingleton<GlobalSettings>(new ReturnAction<GlobalSettings>(Load)); }
        }

        /// <summary>
        /// 释放单件，下次读取 Instance 时重新载入文件。
        /// </summary>
        public static void Release()
        {
            Platform.Current.Plugin.ReleaseSingleton<GlobalSettings>();
        }

        private static GlobalSettings Load()
        {
            string filePath = ApplicationEnvironment.GlobalSettingsFilePath;
            if (!File.Exists(filePath))
            {
                // Returns the defaults: empty backup root, timeout 0, not beta, web server
                // enabled. Nothing is written until Save is called.
                return new GlobalSettings();
            }
            XmlSerializer serializer = new XmlSerializer(typeof(GlobalSettings));
            using (StreamReader reader = new StreamReader(filePath))
            {
                // Malformed XML throws InvalidOperationException, which propagates to whoever read
                // Instance.
                return (GlobalSettings)serializer.Deserialize(reader);
            }
        }

        #endregion
    }
}
