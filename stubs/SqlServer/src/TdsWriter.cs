// Stand-in for SQL Server for this project (not Microsoft's code): builds TDS 7.3 token streams
// (MS-TDS 2.2.7) for the answers of the stand-in server.
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{

    /// <summary>
    /// Writes TDS tokens (little-endian) into a buffer that the session sends as one message.
    /// Column kinds: 'N' nvarchar, 'V' varchar, 'I' int, 'B' bigint (all nullable).
    /// </summary>
    public sealed class TdsWriter
    {
        /// <summary>SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, CI/AI flags, sort id 52.</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly MemoryStream buffer = new MemoryStream();
        private string kinds = string.Empty;

        /// <summary>The bytes written so far.</summary>
        public byte[] ToArray() => this.buffer.ToArray();

        /// <summary>Writes bytes as they are.</summary>
        public void Raw(params byte[] bytes) => this.buffer.Write(bytes, 0, bytes.Length);

        /// <summary>Writes a little-endian integer of the given byte count.</summary>
        public void Int(long value, int size)
        {
            for (int i = 0; i < size; i++)
            {
                this.buffer.WriteByte((byte)(value >> (8 * i)));
            }
        }

        /// <summary>B_VARCHAR (size 1) or US_VARCHAR (size 2): the char count, then UCS-2.</summary>
        public void Str(string text, int size = 1)
        {
            this.Int(text.Length, size);
            this.Raw(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>A token with a two-byte length before its body.</summary>
        public void Token(int type, Action<TdsWriter> body)
        {
            TdsWriter inner = new TdsWriter();
            body(inner);
            byte[] bytes = inner.ToArray();
            this.Int(type, 1);
            this.Int(bytes.Length, 2);
            this.Raw(bytes);
        }

        /// <summary>ENVCHANGE with string values (database 1, language 2, packet size 4).</summary>
        public void Env(int type, string newValue, string oldValue)
        {
            this.Token(0xE3, w =>
            {
                w.Int(type, 1);
                w.Str(newValue);
                w.Str(oldValue);
            });
        }

        /// <summary>INFO (class up to 10) or ERROR token.</summary>
        public void Message(int number, int severity, string text)
        {
            this.Token(severity > 10 ? 0xAA : 0xAB, w =>
            {
                w.Int(number, 4);
                w.Raw(1, (byte)severity);
                w.Str(text, 2);
                w.Str("SQLSTANDIN");
                w.Str(string.Empty);
                w.Int(1, 4);
            });
        }

        /// <summary>DONE token: status 1 more, 2 error, 0x10 count, 0x20 attention.</summary>
        public void Done(int status, int command, long rows)
        {
            this.Int(0xFD, 1);
            this.Int(status, 2);
            this.Int(command, 2);
            this.Int(rows, 8);
        }

        /// <summary>COLMETADATA, e.g. Columns("LogicalName:N", "Size:B").</summary>
        public void Columns(params string[] columns)
        {
            this.kinds = string.Empty;
            this.Int(0x81, 1);
            this.Int(columns.Length, 2);
            foreach (string column in columns)
            {
                char kind = column[column.Length - 1];
                this.kinds += kind;
                this.Raw(0, 0, 0, 0, 1, 0);
                if (kind == 'I' || kind == 'B')
                {
                    this.Raw(0x26, (byte)(kind == 'I' ? 4 : 8));
                }
                else
                {
                    this.Raw((byte)(kind == 'N' ? 0xE7 : 0xA7), 0x40, 0x1F);
                    this.Raw(Collation);
                }
                this.Str(column.Substring(0, column.Length - 2));
            }
        }

        /// <summary>ROW token with one value per column of the last COLMETADATA.</summary>
        public void Row(params object[] values)
        {
            this.Int(0xD1, 1);
            for (int i = 0; i < values.Length; i++)
            {
                int size = this.kinds[i] == 'I' ? 4 : this.kinds[i] == 'B' ? 8 : 0;
                if (size > 0)
                {
                    this.Int(values[i] == null ? 0 : size, 1);
                    this.Int(values[i] == null ? 0 : Convert.ToInt64(values[i]), values[i] == null ? 0 : size);
                    continue;
                }
                string text = values[i]?.ToString();
                byte[] bytes = text == null ? null : this.kinds[i] == 'N' ? Encoding.Unicode.GetBytes(text) : Encoding.GetEncoding(28591).GetBytes(text);
                this.Int(bytes == null ? 0xFFFF : bytes.Length, 2);
                this.Raw(bytes ?? new byte[0]);
            }
        }
    }
}
