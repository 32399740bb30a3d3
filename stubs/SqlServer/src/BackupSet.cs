// Stand-in for SQL Server for this project (not Microsoft's code): the stand-in's own backup file
// format. A .bak holds one or more sets (WITH INIT starts a new file, otherwise sets are appended).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SqlServerStandIn
{

    /// <summary>
    /// One backup set: "SQLSTANDIN-BACKUP", format 1, database name, recovery, UTC ticks, file count,
    /// then per file logical name, type, original path, length and bytes (BinaryWriter encoding,
    /// UTF-8 strings), then the SHA-256 of all of that.
    /// </summary>
    public sealed class BackupSet
    {
        private const string Magic = "SQLSTANDIN-BACKUP";

        /// <summary>The database as it was backed up (its files carry the original paths).</summary>
        public Database Database = new Database();

        /// <summary>File contents, one per entry in Database.Files.</summary>
        public List<byte[]> Contents = new List<byte[]>();

        /// <summary>Backs up the database's files into one set.</summary>
        public static byte[] Build(Database db)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms, Encoding.UTF8);
            bw.Write(Magic);
            bw.Write(1);
            bw.Write(db.Name);
            bw.Write(db.Recovery);
            bw.Write(DateTime.UtcNow.Ticks);
            bw.Write(db.Files.Count);
            foreach (DbFile f in db.Files)
            {
                byte[] bytes = File.ReadAllBytes(f.Path);
                bw.Write(f.Logical);
                bw.Write(f.Type);
                bw.Write(f.Path);
                bw.Write(bytes.Length);
                bw.Write(bytes);
            }
            bw.Flush();
            using (SHA256 sha = SHA256.Create())
            {
                bw.Write(sha.ComputeHash(ms.ToArray()));
            }
            bw.Flush();
            return ms.ToArray();
        }

        /// <summary>
        /// Reads and checks every set of a backup file. FileNotFoundException when missing,
        /// InvalidDataException when malformed or damaged.
        /// </summary>
        public static List<BackupSet> ReadAll(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(path);
            }
            byte[] all = File.ReadAllBytes(path);
            List<BackupSet> sets = new List<BackupSet>();
            try
            {
                MemoryStream ms = new MemoryStream(all);
                BinaryReader br = new BinaryReader(ms, Encoding.UTF8);
                while (ms.Position < all.Length)
                {
                    long start = ms.Position;
                    if (br.ReadString() != Magic || br.ReadInt32() != 1)
                    {
                        throw new InvalidDataException("not a stand-in backup set");
                    }
                    BackupSet set = new BackupSet();
                    set.Database.Name = br.ReadString();
                    set.Database.Recovery = br.ReadString();
                    br.ReadInt64();
                    int count = br.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        set.Database.Files.Add(new DbFile { Logical = br.ReadString(), Type = br.ReadString(), Path = br.ReadString() });
                        int length = br.ReadInt32();
                        if (length < 0 || length > all.Length - ms.Position)
                        {
                            throw new InvalidDataException("truncated file contents");
                        }
                        set.Contents.Add(br.ReadBytes(length));
                    }
                    int size = (int)(ms.Position - start);
                    byte[] stored = br.ReadBytes(32);
                    using (SHA256 sha = SHA256.Create())
                    {
                        if (!sha.ComputeHash(all, (int)start, size).SequenceEqual(stored))
                        {
                            throw new InvalidDataException("checksum mismatch");
                        }
                    }
                    sets.Add(set);
                }
            }
            catch (Exception ex) when (!(ex is InvalidDataException))
            {
                throw new InvalidDataException("malformed backup set (" + ex.GetType().Name + ")");
            }
            if (sets.Count == 0)
            {
                throw new InvalidDataException("no backup set");
            }
            return sets;
        }
    }
}
