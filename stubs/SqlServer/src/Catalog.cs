// Stand-in for SQL Server for this project (not Microsoft's code): the list of databases and their
// files, kept as catalog.txt in the data folder (one tab-separated line per database).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{

    /// <summary>One database file: logical name, type D (data) or L (log), physical path.</summary>
    public sealed class DbFile
    {
        public string Logical;
        public string Type;
        public string Path;
    }

    /// <summary>A database: name, recovery model and files.</summary>
    public sealed class Database
    {
        public string Name;
        public string Recovery = "FULL";
        public List<DbFile> Files = new List<DbFile>();
    }

    /// <summary>
    /// The databases of the server. Line format: name TAB recovery (TAB logical TAB type TAB path)*.
    /// </summary>
    public sealed class Catalog
    {
        /// <summary>Page size used for sizes and file growth.</summary>
        public const int Page = 8192;

        private readonly string file;

        /// <summary>Opens the catalog in the folder, creating the folder and master when missing.</summary>
        public Catalog(string folder)
        {
            Directory.CreateDirectory(folder);
            this.file = System.IO.Path.Combine(folder, "catalog.txt");
            if (File.Exists(this.file))
            {
                foreach (string line in File.ReadAllLines(this.file, Encoding.UTF8).Where(l => l.Length > 0))
                {
                    string[] parts = line.Split('\t');
                    Database db = new Database { Name = parts[0], Recovery = parts[1] };
                    for (int i = 2; i + 2 < parts.Length; i += 3)
                    {
                        db.Files.Add(new DbFile { Logical = parts[i], Type = parts[i + 1], Path = parts[i + 2] });
                    }
                    this.Databases.Add(db);
                }
            }
            if (this.Find("master") == null)
            {
                Database master = new Database { Name = "master", Recovery = "SIMPLE" };
                master.Files.Add(new DbFile { Logical = "master", Type = "D", Path = System.IO.Path.Combine(folder, "master.mdf") });
                master.Files.Add(new DbFile { Logical = "mastlog", Type = "L", Path = System.IO.Path.Combine(folder, "mastlog.ldf") });
                foreach (DbFile f in master.Files.Where(f => !File.Exists(f.Path)))
                {
                    CreateFile(f, "master");
                }
                this.Databases.Insert(0, master);
                this.Save();
            }
        }

        /// <summary>All databases, master first.</summary>
        public List<Database> Databases { get; } = new List<Database>();

        /// <summary>The database of that name (case-insensitive), or null.</summary>
        public Database Find(string name)
        {
            lock (this)
            {
                return this.Databases.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>The database that has a file at the path, or null.</summary>
        public Database Owner(string path) => this.Databases.FirstOrDefault(d => d.Files.Any(f => f.Path == path));

        /// <summary>Writes catalog.txt (through a temporary file).</summary>
        public void Save()
        {
            string text = string.Concat(this.Databases.Select(d => string.Join("\t", new[] { d.Name, d.Recovery }
                .Concat(d.Files.SelectMany(f => new[] { f.Logical, f.Type, f.Path }))) + "\n"));
            File.WriteAllText(this.file + ".tmp", text, new UTF8Encoding(false));
            File.Copy(this.file + ".tmp", this.file, true);
            File.Delete(this.file + ".tmp");
        }

        /// <summary>
        /// Creates a new file: a header page naming it, then zero pages (data 1 MB, log 512 KB).
        /// </summary>
        public static void CreateFile(DbFile f, string database)
        {
            using (FileStream stream = new FileStream(f.Path, FileMode.CreateNew, FileAccess.Write))
            {
                WriteHeader(stream, f, database);
                stream.SetLength((f.Type == "D" ? 128 : 64) * Page);
            }
        }

        /// <summary>Writes the header page at the start of a file.</summary>
        public static void WriteHeader(Stream stream, DbFile f, string database)
        {
            byte[] header = Encoding.UTF8.GetBytes(string.Format(
                "SqlServer stand-in {0} file\ndatabase: {1}\nlogical: {2}\ncreated: {3:u}\n",
                f.Type == "D" ? "data" : "log", database, f.Logical, DateTime.UtcNow));
            stream.Position = 0;
            stream.Write(header, 0, Math.Min(header.Length, Page));
        }

        /// <summary>Turns a SQL Server (Windows-style) path into a full local path.</summary>
        public static string Local(string path)
        {
            if (System.IO.Path.DirectorySeparatorChar == '/')
            {
                path = path.Replace('\\', '/');
            }
            return System.IO.Path.GetFullPath(path);
        }

        /// <summary>Size in 8 KB pages (0 for a missing file).</summary>
        public static int Pages(string path) => File.Exists(path) ? (int)((new FileInfo(path).Length + Page - 1) / Page) : 0;
    }
}
