/*
 * Keeps the installed applications in an in-memory list. The constructor loads it once from
 * Applications.config beside the global settings file, or starts empty when that file is missing.
 * Save and DeleteApplication each rewrite the whole file while still holding the lock. Every
 * member locks the list itself, so updates and the file writes that follow them happen in order.
 * WakeUpJob finds applications through TryGet on the shared Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Drarador.ApplicationCenter
{
    /// <summary>
    /// 已安装应用的存储：与 GlobalSettings.config 同目录的 Applications.config，每次修改后立即写回。
    /// </summary>
    public sealed class ApplicationCenterPersistence
    {
        private const string FILE_NAME = "Applications.config";

        /// <summary>
        /// Computed once at construction, so later runs of Write use this path even if the settings
        /// file location would now resolve differently.
        /// </summary>
        private readonly string filePath;

        /// <summary>
        /// Also serves as the lock object for every member of this class.
        /// </summary>
        private readonly List<ApplicationInformation> applications;

        public ApplicationCenterPersistence()
        {
            this.filePath = Path.Combine(Path.GetDirectoryName(ApplicationEnvironment.GlobalSettingsFilePath), FILE_NAME);
            if (File.Exists(this.filePath))
            {
                using (StreamReader reader = new StreamReader(this.filePath))
                {
                    // A malformed file makes XmlSerializer throw InvalidOperationException, which
                    // escapes the constructor.
                    this.applications = (List<ApplicationInformation>)CreateSerializer().Deserialize(reader);
                }
            }
            else
            {
                this.applications = new List<ApplicationInformation>();
            }
        }

        public static ApplicationCenterPersistence Instance
        {
            get { return Platform.Current.Plugin.GetSingleton<ApplicationCenterPersistence>(); }
        }

        public List<ApplicationInformation> List()
        {
            lock (this.applications)
            {
                // A shallow copy: callers can add to or remove from it freely, but the
                // ApplicationInformation objects are shared with the stored list.
                return new List<ApplicationInformation>(this.applications);
            }
        }

        /// <summary>
        /// 按 Id 替换已有的应用，没有则加入。
        /// </summary>
        public void Save(ApplicationInformation information)
        {
            ArgumentValidation.CheckForNullReference(information, "information");
            lock (this.applications)
            {
                // Matching is by Id only; if two entries shared an Id, only the first would be
                // replaced.
                int index = this.applications.FindIndex(delegate(ApplicationInformation item) { return item.Id == information.Id; });
                if (index >= 0)
                {
                    this.applications[index] = information;
                }
                else
                {
                    this.applications.Add(information);
                }
                // If writing fails, the exception propagates after the in-memory list has already
                // changed.
                this.Write();
            }
        }

        /// <summary>
        /// 按根目录（不区分大小写）查找应用，找不到时返回 null。
        /// </summary>
        public ApplicationInformation GetByRootDirectory(string rootDirectory)
        {
            lock (this.applications)
            {
                return this.applications.Find(delegate(ApplicationInformation item)
                {
                    // Returns the first match. A null rootDirectory matches entries whose
                    // RootDirectory is also null, since string.Equals treats two nulls as equal.
                    return string.Equals(item.RootDirectory, rootDirectory, StringComparison.InvariantCultureIgnoreCase);
                });
            }
        }

        public bool TryGet(Guid id, out ApplicationInformation applicationInformation)
        {
            lock (this.applications)
            {
                applicationInformation = this.applications.Find(delegate(ApplicationInformation item) { return item.Id == id; });
                return applicationInformation != null;
            }
        }

        public void DeleteApplication(Guid applicationId)
        {
            lock (this.applications)
            {
                // Removes every entry with this Id. The file is rewritten even when nothing
                // matched.
                this.applications.RemoveAll(delegate(ApplicationInformation item) { return item.Id == applicationId; });
                this.Write();
            }
        }

        private void Write()
        {
            // This StreamWriter constructor creates or truncates the file; the directory must
            // already exist.
            using (StreamWriter writer = new StreamWriter(this.filePath))
            {
                CreateSerializer().Serialize(writer, this.applications);
            }
        }

        private static XmlSerializer CreateSerializer()
        {
            return new XmlSerializer(typeof(List<ApplicationInformation>));
        }
    }
}
