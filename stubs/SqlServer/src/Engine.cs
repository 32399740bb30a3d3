// Stand-in for SQL Server for this project (not Microsoft's code): recognises the T-SQL statements
// MsSqlHandler sends, with tolerant regexes, and carries them out on the catalog and its files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Handler = System.Func<SqlServerStandIn.TdsSession, System.Text.RegularExpressions.Match, SqlServerStandIn.TdsWriter, int>;

namespace SqlServerStandIn
{

    /// <summary>A statement failure: one or two SQL Server errors (class 16); the first gives SqlException.Number.</summary>
    public sealed class SqlFault : Exception
    {
        public readonly int Number;
        public readonly int Number2;
        public readonly string Message2;

        /// <summary>Both texts come from Engine.Text with the same arguments.</summary>
        public SqlFault(int number, int number2, params object[] args) : base(Engine.Text(number, args))
        {
            this.Number = number;
            this.Number2 = number2;
            this.Message2 = number2 == 0 ? null : Engine.Text(number2, args);
        }
    }

    /// <summary>
    /// Runs SQL batches: the whole batch is matched statement by statement first (nothing runs on a
    /// syntax error), then each statement runs and ends with DONE; the first failure ends the batch.
    /// A handler returns its row count, or -1 when it returns no rows.
    /// </summary>
    public sealed class Engine
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;
        private static readonly Regex Separator = new Regex(@"\G[\s;]*");

        /// <summary>Message texts by number; {2} is always the statement verb of error 3013.</summary>
        private static readonly Dictionary<int, string> Texts = new Dictionary<int, string>
        {
            [102] = "Incorrect syntax near '{0}'.",
            [911] = "Database '{0}' does not exist. Make sure that the name is entered correctly.",
            [1801] = "Database '{0}' already exists. Choose a different database name.",
            [1802] = "CREATE DATABASE failed. Some file names listed could not be created. Check related errors.",
            [1834] = "The file '{0}' cannot be overwritten.  It is being used by database '{1}'.",
            [2520] = "Could not find database '{0}'. The database either does not exist, or was dropped before a statement tried to use it.",
            [2528] = "DBCC execution completed. If DBCC printed error messages, contact your system administrator.",
            [3013] = "{2} is terminating abnormally.",
            [3014] = "{2} successfully processed {0} pages in 0.010 seconds.",
            [3201] = "Cannot open backup device '{0}'. Operating system error {1}.",
            [3241] = "The media family on device '{0}' is incorrectly formed ({1}). SQL Server cannot process this media family.",
            [3262] = "The backup set on file {0} is valid.",
            [3701] = "Cannot drop the database '{0}', because it does not exist or you do not have permission.",
            [3702] = "Cannot drop database \"{0}\" because it is currently in use.",
            [3708] = "Cannot {1} the database '{0}' because it is a system database.",
            [5011] = "User does not have permission to alter database '{0}', the database does not exist, or the database is not in a state that allows access checks.",
            [5021] = "The database name '{0}' has been set.",
            [5069] = "ALTER DATABASE statement failed.",
            [5133] = "Directory lookup for the file \"{0}\" failed with the operating system error 3(The system cannot find the path specified.).",
            [5170] = "Cannot create file '{0}' because it already exists. Change the file path or the file name, and retry the operation.",
            [5701] = "Changed database context to '{0}'.",
            [15010] = "The database '{0}' does not exist. Supply a valid database name. To see available databases, use sys.databases.",
            [50000] = "{0}",
        };

        private readonly List<Tuple<Regex, Handler>> rules = new List<Tuple<Regex, Handler>>();

        /// <summary>Creates the engine with its statement rules.</summary>
        public Engine(Catalog catalog)
        {
            this.Catalog = catalog;
            string sysdb = @"(?:master\s*\.\s*(?:dbo\s*)?\.\s*)?sysdatabases\s+where\s+name\s*=\s*";
            string item = @"move\s+" + S("mv") + @"\s+to\s+" + S("to") + @"|\w+(?:\s*=\s*(?:\d+|N?'(?:[^']|'')*'))?";
            string with = @"(?:\s+with\s+(?<w>" + item + @")(?:\s*,\s*(?<w>" + item + @"))*)?";
            string disk = @"\s+from\s+disk\s*=\s*" + S("f") + with;
            string file = @"\s*\(\s*name\s*=\s*{0}\s*,\s*filename\s*=\s*{1}[^)]*\)";
            this.Add(@"select\s+@@version", this.Version);
            this.Add(@"use\s+" + N("db"), this.Use);
            this.Add(@"select\s+filename\s+from\s+" + sysdb + S("db"), this.DatabaseFile);
            this.Add(@"(?:exec(?:ute)?\s+)?sp_databases", this.SpDatabases);
            this.Add(@"create\s+database\s+" + N("db") + @"(?:\s+on(?:\s+primary)?" + string.Format(file, N("dl"), S("df"))
                + @"\s*log\s+on" + string.Format(file, N("ll"), S("lf")) + ")?", this.Create);
            this.Add(@"backup\s+database\s+" + N("db") + @"\s+to\s+disk\s*=\s*" + S("f") + with, this.Backup);
            this.Add(@"restore\s+verifyonly" + disk, this.Verify);
            this.Add(@"restore\s+filelistonly" + disk, this.FileList);
            this.Add(@"restore\s+database\s+" + N("db") + disk, this.Restore);
            // The batch is accepted and nothing in it runs, whereas SQL Server would run the
            // string built into the variable.
            this.Add(@"declare\s+@\w+\s+n?varchar.*?sysprocesses.*?exec\s*\(\s*@\w+\s*\)", (s, m, w) => -1);
            this.Add(@"if\s+exists\s*\(\s*select\s+1\s+from\s+" + sysdb + S("ex") + @"\s*\)\s*drop\s+database\s+" + N("db"), this.Drop);
            this.Add(@"drop\s+database\s+" + N("db"), this.Drop);
            this.Add(@"(?:exec(?:ute)?\s+)?sp_renamedb\s+(?:@dbname\s*=\s*)?" + S("old") + @"\s*,\s*(?:@newname\s*=\s*)?" + S("new"), this.Rename);
            this.Add(@"select\s+filename\s*,\s*size\s+from\s+(?:dbo\s*\.\s*)?sysfiles", this.SysFiles);
            this.Add(@"alter\s+database\s+" + N("db") + @"\s+set\s+recovery\s+(?<m>simple|full|bulk_logged)", this.Recovery);
            this.Add(@"dbcc\s+shrinkdatabase\s*\(\s*(?:" + S("dbs") + "|" + N("db") + @")(?:\s*,\s*\d+)?\s*\)(?:\s+with\s+no_infomsgs)?", this.Shrink);
        }

        /// <summary>The server's databases; also the lock every batch runs under.</summary>
        public Catalog Catalog { get; private set; }

        /// <summary>The text of a message number with its arguments.</summary>
        public static string Text(int number, params object[] args) => string.Format(Texts[number], args.Concat(new object[3]).ToArray());

        /// <summary>Runs a batch for the session and returns the token stream to send.</summary>
        public byte[] Execute(TdsSession session, string sql)
        {
            TdsWriter w = new TdsWriter();
            List<Tuple<Match, Handler>> steps = new List<Tuple<Match, Handler>>();
            for (int pos = Separator.Match(sql, 0).Length; pos < sql.Length; pos += Separator.Match(sql, pos).Length)
            {
                Tuple<Match, Handler> step = this.rules.Select(r => Tuple.Create(r.Item1.Match(sql, pos), r.Item2)).FirstOrDefault(p => p.Item1.Success);
                if (step == null)
                {
                    // Any statement outside the rules above gives error 102 here, even valid T-SQL
                    // that SQL Server would run.
                    w.Message(102, 16, Text(102, Regex.Match(sql.Substring(pos), @"^(?:\w+|.)").Value));
                    w.Done(2, 0, 0);
                    return w.ToArray();
                }
                steps.Add(step);
                pos = step.Item1.Index + step.Item1.Length;
            }
            // Batches of all sessions run one at a time under this lock, whereas SQL Server runs
            // batches of different sessions concurrently.
            lock (this.Catalog)
            {
                for (int i = 0; i < steps.Count; i++)
                {
                    try
                    {
                        int rows = steps[i].Item2(session, steps[i].Item1, w);
                        w.Done((i < steps.Count - 1 ? 1 : 0) | (rows >= 0 ? 0x10 : 0), rows >= 0 ? 0xC1 : 0, Math.Max(rows, 0));
                    }
                    catch (Exception ex)
                    {
                        SqlFault fault = ex as SqlFault ?? new SqlFault(50000, 0, ex.Message);
                        w.Message(fault.Number, 16, fault.Message);
                        if (fault.Number2 != 0)
                        {
                            w.Message(fault.Number2, 16, fault.Message2);
                        }
                        w.Done(2, 0, 0);
                        return w.ToArray();
                    }
                }
            }
            if (steps.Count == 0)
            {
                w.Done(0, 0, 0);
            }
            return w.ToArray();
        }

        /// <summary>A name, [bracketed] with ']]' or bare, captured as g.</summary>
        private static string N(string g) => @"(?:\[(?<" + g + @">(?:[^\]]|\]\])*)\]|(?<" + g + @">[\w#$@]+))";

        /// <summary>A string literal '...' or N'...', captured as g.</summary>
        private static string S(string g) => @"N?'(?<" + g + @">(?:[^']|'')*)'";

        private static string Name(Match m, string g) => m.Groups[g].Value.Replace("]]", "]");

        private static string Str(Match m, string g) => m.Groups[g].Value.Replace("''", "'");

        /// <summary>True when a WITH option starts with the word (INIT, FORMAT, ...).</summary>
        private static bool Has(Match m, string word) => m.Groups["w"].Captures.Cast<Capture>().Any(c => Regex.IsMatch(c.Value, "^" + word + @"\b", Options));

        /// <summary>The operating system error SQL Server quotes for an I/O failure.</summary>
        private static string Os(Exception ex)
        {
            // Any other failure is quoted as error 5 here, whereas SQL Server quotes the actual
            // operating system error.
            return ex is FileNotFoundException ? "2(The system cannot find the file specified.)"
                : ex is DirectoryNotFoundException ? "3(The system cannot find the path specified.)" : "5(Access is denied.)";
        }

        private void Add(string pattern, Handler handler)
        {
            this.rules.Add(Tuple.Create(new Regex(@"\G(?:" + pattern + @")(?=[\s;]|\z)", Options), handler));
        }

        /// <summary>The database of that name, or a fault with the given numbers.</summary>
        private Database Need(string name, int number = 911, int number2 = 0) => this.Catalog.Find(name) ?? throw new SqlFault(number, number2, name);

        private int Version(TdsSession s, Match m, TdsWriter w)
        {
            w.Columns(":N");
            // The version row is a fixed text, whereas SQL Server reports its own build.
            w.Row("Microsoft SQL Server 2008 (SP1) - 10.0.1600.22 (X64) \n\tStand-in for SQL Server for this project (not Microsoft's code), on Mono\n");
            return 1;
        }

        private int Use(TdsSession s, Match m, TdsWriter w)
        {
            Database db = this.Need(Name(m, "db"));
            w.Env(1, db.Name, s.Database);
            w.Message(5701, 0, Text(5701, db.Name));
            s.Database = db.Name;
            return -1;
        }

        private int DatabaseFile(TdsSession s, Match m, TdsWriter w)
        {
            Database db = this.Catalog.Find(Str(m, "db"));
            w.Columns("filename:N");
            if (db != null)
            {
                w.Row(db.Files.First(f => f.Type == "D").Path);
            }
            return db != null ? 1 : 0;
        }

        private int SpDatabases(TdsSession s, Match m, TdsWriter w)
        {
            w.Columns("DATABASE_NAME:N", "DATABASE_SIZE:I", "REMARKS:V");
            foreach (Database db in this.Catalog.Databases.OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase))
            {
                w.Row(db.Name, db.Files.Sum(f => Catalog.Pages(f.Path)) * 8, null);
            }
            return this.Catalog.Databases.Count;
        }

        /// <summary>CREATE DATABASE: files as given by ON / LOG ON, else name.mdf and name_log.ldf beside master's.</summary>
        private int Create(TdsSession s, Match m, TdsWriter w)
        {
            string name = Name(m, "db");
            string dir = Path.GetDirectoryName(this.Catalog.Find("master").Files[0].Path);
            if (this.Catalog.Find(name) != null || name.Contains("\t"))
            {
                throw new SqlFault(1801, 0, name);
            }
            Database db = new Database { Name = name };
            db.Files.Add(new DbFile { Logical = m.Groups["dl"].Success ? Name(m, "dl") : name, Type = "D", Path = Catalog.Local(m.Groups["df"].Success ? Str(m, "df") : Path.Combine(dir, name + ".mdf")) });
            db.Files.Add(new DbFile { Logical = m.Groups["ll"].Success ? Name(m, "ll") : name + "_log", Type = "L", Path = Catalog.Local(m.Groups["lf"].Success ? Str(m, "lf") : Path.Combine(dir, name + "_log.ldf")) });
            foreach (DbFile f in db.Files)
            {
                if (!Directory.Exists(Path.GetDirectoryName(f.Path)))
                {
                    throw new SqlFault(5133, 1802, f.Path);
                }
                if (File.Exists(f.Path) || this.Catalog.Owner(f.Path) != null || db.Files.Count(g => g.Path == f.Path) > 1)
                {
                    throw new SqlFault(5170, 1802, f.Path);
                }
            }
            db.Files.ForEach(f => Catalog.CreateFile(f, name));
            this.Catalog.Databases.Add(db);
            this.Catalog.Save();
            return -1;
        }

        /// <summary>Writes a backup set; WITH INIT or FORMAT starts the file anew, otherwise the set is appended.</summary>
        private int Backup(TdsSession s, Match m, TdsWriter w)
        {
            Database db = this.Need(Name(m, "db"));
            string path = Catalog.Local(Str(m, "f"));
            byte[] set = BackupSet.Build(db);
            try
            {
                using (FileStream stream = new FileStream(path, Has(m, "INIT") || Has(m, "FORMAT") ? FileMode.Create : FileMode.Append, FileAccess.Write))
                {
                    stream.Write(set, 0, set.Length);
                }
            }
            catch (Exception ex)
            {
                throw new SqlFault(3201, 3013, path, Os(ex), "BACKUP DATABASE");
            }
            // The count is the pages of the database files, and the time in message 3014 is always
            // 0.010 seconds, whereas SQL Server reports the pages actually processed and the
            // elapsed time.
            w.Message(3014, 0, Text(3014, db.Files.Sum(f => Catalog.Pages(f.Path)), null, "BACKUP DATABASE"));
            return -1;
        }

        /// <summary>Reads the sets of a backup file, with SQL Server's errors when missing or damaged.</summary>
        private List<BackupSet> Sets(Match m, string verb)
        {
            string path = Catalog.Local(Str(m, "f"));
            try
            {
                return BackupSet.ReadAll(path);
            }
            catch (InvalidDataException ex)
            {
                throw new SqlFault(3013, 3241, path, ex.Message, verb);
            }
            catch (Exception ex)
            {
                throw new SqlFault(3201, 3013, path, Os(ex), verb);
            }
        }

        private int Verify(TdsSession s, Match m, TdsWriter w)
        {
            int count = this.Sets(m, "VERIFY DATABASE").Count;
            for (int i = 1; i <= count; i++)
            {
                w.Message(3262, 0, Text(3262, i));
            }
            return -1;
        }

        private int FileList(TdsSession s, Match m, TdsWriter w)
        {
            BackupSet set = this.Sets(m, "RESTORE FILELIST")[0];
            // SQL Server returns many more columns for RESTORE FILELISTONLY; only these six are
            // sent here.
            w.Columns("LogicalName:N", "PhysicalName:N", "Type:N", "FileGroupName:N", "Size:B", "FileId:B");
            for (int i = 0; i < set.Contents.Count; i++)
            {
                DbFile f = set.Database.Files[i];
                w.Row(f.Logical, f.Path, f.Type, f.Type == "D" ? "PRIMARY" : null, set.Contents[i].LongLength, i + 1);
            }
            return set.Contents.Count;
        }

        /// <summary>Restores the file's first set as a new database; MOVE places files (unknown names are ignored), the others keep their paths.</summary>
        private int Restore(TdsSession s, Match m, TdsWriter w)
        {
            const string Verb = "RESTORE DATABASE";
            string name = Name(m, "db");
            BackupSet set = this.Sets(m, Verb)[0];
            if (this.Catalog.Find(name) != null || name.Contains("\t"))
            {
                // WITH options other than MOVE, REPLACE among them, are matched but ignored, so an
                // existing name always fails here, whereas SQL Server can restore over it with
                // REPLACE.
                throw new SqlFault(1801, 3013, name, null, Verb);
            }
            List<string> moves = m.Groups["mv"].Captures.Cast<Capture>().Select(c => c.Value.Replace("''", "'").ToUpperInvariant()).ToList();
            List<string> targets = m.Groups["to"].Captures.Cast<Capture>().Select(c => c.Value.Replace("''", "'")).ToList();
            Database db = new Database { Name = name, Recovery = set.Database.Recovery };
            foreach (DbFile f in set.Database.Files)
            {
                // A MOVE whose logical name is not in the backup is skipped here, whereas SQL
                // Server fails the restore.
                int i = moves.IndexOf(f.Logical.ToUpperInvariant());
                string path = Catalog.Local(i >= 0 ? targets[i] : f.Path);
                Database owner = this.Catalog.Owner(path) ?? (db.Files.Any(g => g.Path == path) ? db : null);
                if (!Directory.Exists(Path.GetDirectoryName(path)))
                {
                    throw new SqlFault(5133, 3013, path, null, Verb);
                }
                if (owner != null)
                {
                    throw new SqlFault(1834, 3013, path, owner.Name, Verb);
                }
                db.Files.Add(new DbFile { Logical = f.Logical, Type = f.Type, Path = path });
            }
            for (int i = 0; i < db.Files.Count; i++)
            {
                File.WriteAllBytes(db.Files[i].Path, set.Contents[i]);
            }
            this.Catalog.Databases.Add(db);
            this.Catalog.Save();
            w.Message(3014, 0, Text(3014, db.Files.Sum(f => Catalog.Pages(f.Path)), null, Verb));
            return -1;
        }

        /// <summary>DROP DATABASE, or IF EXISTS(... name='x') DROP DATABASE: deletes the files and the entry.</summary>
        private int Drop(TdsSession s, Match m, TdsWriter w)
        {
            if (m.Groups["ex"].Success && this.Catalog.Find(Str(m, "ex")) == null)
            {
                return -1;
            }
            Database db = this.Need(Name(m, "db"), 3701);
            // Only master counts as a system database here, and only the calling session's current
            // database counts as in use, whereas SQL Server also protects model, msdb and tempdb
            // and checks every connection.
            if (db.Name == "master" || string.Equals(db.Name, s.Database, StringComparison.OrdinalIgnoreCase))
            {
                throw new SqlFault(db.Name == "master" ? 3708 : 3702, 0, db.Name, "drop");
            }
            this.Catalog.Databases.Remove(db);
            this.Catalog.Save();
            db.Files.Where(f => File.Exists(f.Path)).ToList().ForEach(f => File.Delete(f.Path));
            return -1;
        }

        /// <summary>sp_renamedb: renames in the catalog only; the files keep their paths.</summary>
        private int Rename(TdsSession s, Match m, TdsWriter w)
        {
            string old = Str(m, "old");
            string name = Str(m, "new");
            Database db = this.Need(old, 15010);
            Database other = this.Catalog.Find(name);
            if (db.Name == "master")
            {
                throw new SqlFault(3708, 0, "master", "rename");
            }
            if ((other != null && other != db) || name.Length == 0 || name.Contains("\t"))
            {
                throw new SqlFault(1801, 0, name);
            }
            db.Name = name;
            this.Catalog.Save();
            s.Database = string.Equals(s.Database, old, StringComparison.OrdinalIgnoreCase) ? name : s.Database;
            w.Message(5021, 0, Text(5021, name));
            return -1;
        }

        private int SysFiles(TdsSession s, Match m, TdsWriter w)
        {
            Database db = this.Need(s.Database);
            w.Columns("filename:N", "size:I");
            db.Files.ForEach(f => w.Row(f.Path, Catalog.Pages(f.Path)));
            return db.Files.Count;
        }

        private int Recovery(TdsSession s, Match m, TdsWriter w)
        {
            this.Need(Name(m, "db"), 5011, 5069).Recovery = m.Groups["m"].Value.ToUpperInvariant();
            this.Catalog.Save();
            return -1;
        }

        /// <summary>
        /// Cuts each file's trailing zero pages down to a minimum (data 24 pages, log 8); in SIMPLE
        /// recovery the log's contents are discarded first.
        /// </summary>
        private int Shrink(TdsSession s, Match m, TdsWriter w)
        {
            string name = m.Groups["dbs"].Success ? Str(m, "dbs") : Name(m, "db");
            Database db = this.Need(name == "0" ? s.Database : name, 2520);
            foreach (DbFile f in db.Files.Where(f => File.Exists(f.Path)))
            {
                byte[] bytes = File.ReadAllBytes(f.Path);
                int last = bytes.Length - 1;
                while (last >= 0 && bytes[last] == 0)
                {
                    last--;
                }
                bool discard = f.Type == "L" && db.Recovery == "SIMPLE";
                // Unlike SQL Server, no pages are moved toward the start of the file; only the
                // trailing run of zero bytes is cut.
                int used = discard ? 1 : (last + Catalog.Page) / Catalog.Page;
                int current = Catalog.Pages(f.Path);
                int size = Math.Min(current, Math.Max(used, f.Type == "D" ? 24 : 8));
                using (FileStream stream = new FileStream(f.Path, FileMode.Open, FileAccess.Write))
                {
                    if (discard)
                    {
                        stream.SetLength(0);
                        Catalog.WriteHeader(stream, f, db.Name);
                    }
                    stream.SetLength((long)size * Catalog.Page);
                }
            }
            w.Message(2528, 0, Text(2528));
            return -1;
        }
    }
}
