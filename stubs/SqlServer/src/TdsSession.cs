// Stand-in for SQL Server for this project (not Microsoft's code): one client connection speaking
// TDS (MS-TDS 2.2): PRELOGIN, LOGIN7, SQL batches and attention, without TLS.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{

    /// <summary>
    /// Serves one connection: reads messages (packets up to EOM), answers with tabular results.
    /// </summary>
    public sealed class TdsSession
    {
        private readonly TcpClient client;
        private readonly Stream stream;
        private readonly Engine engine;
        private readonly int spid;
        private int packetSize = 4096;
        private byte packetId;
        private string loginDatabase = "master";

        /// <summary>Creates the session for an accepted client.</summary>
        public TdsSession(TcpClient client, Engine engine, int spid)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.engine = engine;
            this.spid = spid;
        }

        /// <summary>The current database (login database or the last USE).</summary>
        public string Database { get; set; } = "master";

        /// <summary>Message loop until the client closes the connection.</summary>
        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type;
                    byte[] payload = this.ReadMessage(out type);
                    if (type == 0x12)
                    {
                        // PRELOGIN answer: VERSION 10.0.1600, ENCRYPTION 2 (not supported), INSTOPT 0, MARS 0.
                        this.Send(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 10, 0, 6, 0x40, 0, 0, 2, 0, 0 });
                    }
                    else if (type == 0x10 && !this.Login(payload))
                    {
                        break;
                    }
                    else if (type == 0x01)
                    {
                        // ALL_HEADERS (TDS 7.2+): its total length comes first, then the UCS-2 text.
                        int skip = payload.Length >= 4 ? BitConverter.ToInt32(payload, 0) : 0;
                        skip = skip >= 4 && skip <= payload.Length && skip < 1000 ? skip : 0;
                        this.Send(this.engine.Execute(this, Encoding.Unicode.GetString(payload, skip, (payload.Length - skip) & ~1)));
                    }
                    else if (type != 0x10)
                    {
                        TdsWriter w = new TdsWriter();
                        if (type != 0x06)
                        {
                            w.Message(40000 + type, 16, "The stand-in SQL Server does not support TDS message type " + type + ".");
                        }
                        w.Done(type == 0x06 ? 0x20 : 2, 0, 0);
                        this.Send(w.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                if (!(ex is IOException || ex is SocketException || ex is ObjectDisposedException))
                {
                    Console.Error.WriteLine(ex);
                }
            }
            finally
            {
                this.client.Close();
            }
        }

        /// <summary>Answers LOGIN7; false (after an ERROR) when the named database does not exist.</summary>
        private bool Login(byte[] p)
        {
            this.packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(p, 8)));
            string user = LoginString(p, 40);
            string database = LoginString(p, 68);
            Database db = this.engine.Catalog.Find(database.Length > 0 ? database : "master");
            TdsWriter w = new TdsWriter();
            if (db == null)
            {
                w.Message(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                w.Message(18456, 14, "Login failed for user '" + user + "'.");
                w.Done(2, 0, 0);
                this.Send(w.ToArray());
                return false;
            }
            this.loginDatabase = this.Database = db.Name;
            w.Env(1, this.Database, "master");
            w.Message(5701, 0, "Changed database context to '" + this.Database + "'.");
            w.Token(0xE3, t =>
            {
                t.Raw(7, 5);
                t.Raw(TdsWriter.Collation);
                t.Raw(0);
            });
            w.Env(2, "us_english", string.Empty);
            w.Message(5703, 0, "Changed language setting to us_english.");
            w.Token(0xAD, t =>
            {
                t.Raw(1, 0x73, 0x0B, 0x00, 0x03);
                t.Str("Microsoft SQL Server");
                t.Raw(10, 0, 0x06, 0x40);
            });
            w.Env(4, this.packetSize.ToString(), "4096");
            w.Done(0, 0, 0);
            this.Send(w.ToArray());
            return true;
        }

        /// <summary>A LOGIN7 variable field: offset and char count at the given header position.</summary>
        private static string LoginString(byte[] p, int at)
        {
            int offset = BitConverter.ToUInt16(p, at);
            int count = BitConverter.ToUInt16(p, at + 2);
            return offset + count * 2 <= p.Length ? Encoding.Unicode.GetString(p, offset, count * 2) : string.Empty;
        }

        /// <summary>Reads packets until EOM; a reset-connection status restores the login database.</summary>
        private byte[] ReadMessage(out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = this.Read(8);
            type = header[0];
            if ((header[1] & 0x18) != 0)
            {
                this.Database = this.loginDatabase;
            }
            while (true)
            {
                byte[] body = this.Read(Math.Max(0, ((header[2] << 8) | header[3]) - 8));
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
                header = this.Read(8);
            }
        }

        /// <summary>Reads exactly count bytes; EndOfStreamException when the peer closes.</summary>
        private byte[] Read(int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0, n; done < count; done += n)
            {
                n = this.stream.Read(buffer, done, count - done);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
            }
            return buffer;
        }

        /// <summary>Sends a tabular result (type 4) split into packets of the negotiated size.</summary>
        private void Send(byte[] payload)
        {
            int chunk = this.packetSize - 8;
            int offset = 0;
            do
            {
                int n = Math.Min(chunk, payload.Length - offset);
                bool last = offset + n >= payload.Length;
                int length = n + 8;
                byte[] header = { 4, (byte)(last ? 1 : 0), (byte)(length >> 8), (byte)length, (byte)(this.spid >> 8), (byte)this.spid, ++this.packetId, 0 };
                this.stream.Write(header, 0, 8);
                this.stream.Write(payload, offset, n);
                offset += n;
            }
            while (offset < payload.Length);
            this.stream.Flush();
        }
    }
}
