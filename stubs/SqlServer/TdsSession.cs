/*
 * Serves one client socket as a SQL Server endpoint. Run reads each TDS message, dispatches it by
 * type, and sends what the handlers wrote to buffer as TABULAR packets of at most 4096 bytes.
 * LOGIN7 opens a SqlEngine on the database file named in the login. SQL batches, sp_executesql
 * calls and transaction requests then run on that engine, and their results are written as
 * COLMETADATA, ROW, DONE and ERROR tokens. Every token writer appends to the shared writer w, and
 * Send empties the buffer after each request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    // One client connection: reads TDS messages, answers PRELOGIN/LOGIN7, SQL batches, sp_executesql RPCs and
    // transaction requests. Facts about Mono's SqlClient: /work/shared/TDS-NOTES.md.
    public sealed class TdsSession
    {
        const int PacketSize = 4096;
        const byte Tabular = 0x04;
        const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        // TYPE_INFO by Kind: INTN 4, INTN 8, BITN, DATETIMEN, FLTN 8, NVARCHAR(max) + collation, VARBINARY(max)
        static readonly byte[][] TypeInfo =
        {
            new byte[] { 0x26, 4 }, new byte[] { 0x26, 8 }, new byte[] { 0x68, 1 }, new byte[] { 0x6F, 8 }, new byte[] { 0x6D, 8 },
            new byte[] { 0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34 }, new byte[] { 0xA5, 0xFF, 0xFF }
        };
        static int nextSpid = 51;

        readonly Socket socket;
        readonly Stream stream;
        readonly string dataDir;
        readonly ushort spid;
        readonly MemoryStream buffer = new MemoryStream();
        readonly BinaryWriter w;
        SqlEngine engine;
        long transactionId;

        public TdsSession(Socket socket, string dataDir)
        {
            this.socket = socket;
            this.dataDir = dataDir;
            stream = new NetworkStream(socket, true);
            spid = (ushort)System.Threading.Interlocked.Increment(ref nextSpid);
            w = new BinaryWriter(buffer, Encoding.Unicode);
        }

        public void Run()
        {
            try
            {
                while (ReadMessage(out byte type, out byte status, out byte[] data))
                {
                    // When the client sets the reset-connection bit, this only rolls back an open
                    // transaction. SQL Server also restores the session's settings and drops its
                    // temporary objects.
                    if ((status & 0x08) != 0 && engine != null)
                    {
                        engine.Rollback();
                    }
                    switch (type)
                    {
                        case 0x12:
                            PreLogin();
                            break;
                        case 0x10:
                            if (!Login(data))
                            {
                                Send();
                                return;
                            }
                            break;
                        case 0x01:
                            Batch(data);
                            break;
                        case 0x03:
                            Rpc(data);
                            break;
                        case 0x0E:
                            TransactionRequest(data);
                            break;
                        case 0x06:
                            Done(0xFD, DoneAttention, 0, 0);
                            break;
                        default:
                            Error(0x0FFF, "Unsupported TDS message type " + type);
                            Done(0xFD, DoneError, 0, 0);
                            break;
                    }
                    Send();
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                Console.WriteLine("session " + spid + ": " + e);
            }
            finally
            {
                engine?.Dispose();
                stream.Dispose();
                socket.Dispose();
            }
        }

        // ---- packets ----

        bool ReadMessage(out byte type, out byte status, out byte[] data)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            status = 0;
            bool first = true;
            while (true)
            {
                if (!ReadExact(header, 8))
                {
                    data = null;
                    return false;
                }
                if (first)
                {
                    type = header[0];
                    status = header[1];
                    first = false;
                }
                int length = (header[2] << 8) | header[3];
                var payload = new byte[Math.Max(0, length - 8)];
                if (!ReadExact(payload, payload.Length))
                {
                    data = null;
                    return false;
                }
                message.Write(payload, 0, payload.Length);
                if ((header[1] & 0x01) != 0)
                {
                    data = message.ToArray();
                    return true;
                }
            }
        }

        bool ReadExact(byte[] target, int count)
        {
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(target, done, count - done);
                if (n <= 0)
                {
                    return false;
                }
                done += n;
            }
            return true;
        }

        void Send()
        {
            w.Flush();
            byte[] data = buffer.ToArray();
            buffer.SetLength(0);
            int offset = 0;
            byte packetId = 1;
            var output = new MemoryStream();
            do
            {
                int chunk = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + chunk >= data.Length;
                output.Write(new byte[] { Tabular, (byte)(last ? 0x01 : 0x00), (byte)((chunk + 8) >> 8), (byte)(chunk + 8), (byte)(spid >> 8), (byte)spid, packetId++, 0 });
                output.Write(data, offset, chunk);
                offset += chunk;
            }
            while (offset < data.Length);
            output.WriteTo(stream);
            stream.Flush();
        }

        // ---- login ----

        void PreLogin()
        {
            // VERSION, ENCRYPTION = 2 (not supported: the login comes in the clear), INSTOPT, THREADID, MARS
            w.Write(new byte[]
            {
                0x00, 0x00, 26, 0x00, 6, 0x01, 0x00, 32, 0x00, 1, 0x02, 0x00, 33, 0x00, 1, 0x03, 0x00, 34, 0x00, 0, 0x04, 0x00, 34, 0x00, 1, 0xFF,
                0x0B, 0x00, 0x08, 0x34, 0x00, 0x00, 0x02, 0x00, 0x00
            });
        }

        bool Login(byte[] data)
        {
            // Only the database name is read from LOGIN7, and the user name and password are not
            // checked, unlike SQL Server, which authenticates each login. An empty name opens
            // master.db. Any name made of word characters, dots and hyphens opens that file in
            // dataDir, and SQLite's default open mode creates it if it does not exist, where SQL
            // Server would fail with 4060.
            int offset = BitConverter.ToUInt16(data, 68), length = BitConverter.ToUInt16(data, 70);
            string database = length > 0 ? Encoding.Unicode.GetString(data, offset, length * 2) : "master";
            if (!Regex.IsMatch(database, @"^[\w.\-]+$") || database.StartsWith("."))
            {
                Error(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                Done(0xFD, DoneError, 0, 0);
                return false;
            }
            try
            {
                engine = new SqlEngine(Path.Combine(dataDir, database + ".db"));
            }
            catch (Exception e)
            {
                Error(4060, "Cannot open database \"" + database + "\": " + e.Message);
                Done(0xFD, DoneError, 0, 0);
                return false;
            }
            EnvChange(1, database, "master");
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + Collation.Length));
            w.Write((byte)7);
            w.Write((byte)Collation.Length);
            w.Write(Collation);
            w.Write((byte)0);
            EnvChange(2, "us_english", "");
            string program = "Microsoft SQL Server";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(program);
            w.Write(new byte[] { 0x0B, 0x00, 0x08, 0x34 });
            Done(0xFD, 0, 0, 0);
            return true;
        }

        // ---- requests ----

        static int SkipHeaders(byte[] data)
        {
            return data.Length >= 4 ? BitConverter.ToInt32(data, 0) : 0;
        }

        void Batch(byte[] data)
        {
            int start = SkipHeaders(data);
            string sql = Encoding.Unicode.GetString(data, start, data.Length - start);
            RunSql(sql, null, false);
        }

        void Rpc(byte[] data)
        {
            int pos = SkipHeaders(data);
            ushort nameLength = BitConverter.ToUInt16(data, pos);
            pos += 2;
            string procedure;
            if (nameLength == 0xFFFF)
            {
                ushort id = BitConverter.ToUInt16(data, pos);
                pos += 2;
                procedure = id == 10 ? "sp_executesql" : "procedure id " + id;
            }
            else
            {
                procedure = Encoding.Unicode.GetString(data, pos, nameLength * 2);
                pos += nameLength * 2;
            }
            pos += 2;
            var values = new List<object>();
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            try
            {
                while (pos < data.Length && data[pos] != 0x80 && data[pos] != 0xFF)
                {
                    int n = data[pos++];
                    string name = Encoding.Unicode.GetString(data, pos, n * 2);
                    pos += n * 2 + 1;
                    object value = ReadValue(data, ref pos);
                    values.Add(value);
                    if (values.Count > 2 && name.Length > 0)
                    {
                        parameters[name.StartsWith("@") ? name : "@" + name] = value;
                    }
                }
            }
            catch (NotSupportedException e)
            {
                Error(8016, e.Message);
                Done(0xFE, DoneError, 0, 0);
                return;
            }
            // Only sp_executesql can be called here; any other procedure name or id fails with
            // 2812, while SQL Server would run that procedure.
            if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0 || !(values[0] is string))
            {
                Error(2812, "Could not find stored procedure '" + procedure + "'.");
                Done(0xFE, DoneError, 0, 0);
                return;
            }
            RunSql((string)values[0], parameters, true);
        }

        void TransactionRequest(byte[] data)
        {
            int pos = SkipHeaders(data);
            ushort request = BitConverter.ToUInt16(data, pos);
            try
            {
                switch (request)
                {
                    case 5:
                        engine.Begin();
                        transactionId++;
                        TransactionEnvChange(8, transactionId, 0);
                        break;
                    case 7:
                        engine.Commit();
                        TransactionEnvChange(9, 0, transactionId);
                        break;
                    case 8:
                        engine.Rollback();
                        TransactionEnvChange(10, 0, transactionId);
                        break;
                    // Begin, commit and rollback are the only requests handled. A savepoint or
                    // distributed-transaction request fails with 8509 here, while SQL Server
                    // carries it out.
                    default:
                        throw new SqlFault(8509, "Unsupported transaction manager request " + request);
                }
                Done(0xFD, 0, 0, 0);
            }
            catch (SqlFault e)
            {
                Error(e.Number, e.Message);
                Done(0xFD, DoneError, 0, 0);
            }
        }

        // Runs a batch (DONE tokens, the last without the more bit) or an RPC (DONEINPROC tokens, RETURNSTATUS, DONEPROC).
        void RunSql(string sql, IDictionary<string, object> parameters, bool rpc)
        {
            Result pending = null;
            try
            {
                engine.Execute(sql, parameters, result =>
                {
                    if (pending != null)
                    {
                        ResultDone(pending, rpc ? (byte)0xFF : (byte)0xFD, DoneMore);
                    }
                    WriteRows(result);
                    pending = result;
                });
            }
            catch (SqlFault e)
            {
                if (pending != null)
                {
                    ResultDone(pending, rpc ? (byte)0xFF : (byte)0xFD, DoneMore);
                }
                if (SqlEngine.Trace)
                {
                    Console.WriteLine("error " + e.Number + ": " + e.Message);
                }
                Error(e.Number, e.Message);
                Done(rpc ? (byte)0xFE : (byte)0xFD, DoneError, 0, 0);
                return;
            }
            if (rpc)
            {
                if (pending != null)
                {
                    ResultDone(pending, 0xFF, DoneMore);
                }
                // The return status is 0 on every successful call, and no RETURNVALUE tokens are
                // sent, so sp_executesql output parameters get no values back. SQL Server would
                // send them.
                w.Write((byte)0x79);
                w.Write(0);
                Done(0xFE, 0, 0, 0);
            }
            else if (pending != null)
            {
                ResultDone(pending, 0xFD, 0);
            }
            else
            {
                Done(0xFD, 0, 0, 0);
            }
        }

        void ResultDone(Result result, byte token, ushort status)
        {
            ushort command = CmdSelect;
            if (!result.IsSelect)
            {
                // Every write is reported as UPDATE, or as INSERT when it returns rows, whatever
                // the statement was. SQL Server sends the command code of the actual statement.
                command = result.Columns == null ? CmdUpdate : CmdInsert;
            }
            Done(token, (ushort)(status | (result.Count >= 0 ? DoneCount : 0)), command, Math.Max(0, result.Count));
        }

        // ---- parameter values ----

        static object ReadValue(byte[] d, ref int pos)
        {
            byte type = d[pos++];
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                case 0x6F: // DATETIMEN
                case 0x24: // GUID
                {
                    pos++;
                    int length = d[pos++];
                    object value = length == 0 ? null : Fixed(type, d, pos, length);
                    pos += length;
                    return value;
                }
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                {
                    pos += 2;
                    int scale = d[pos++];
                    int length = d[pos++];
                    if (length == 0)
                    {
                        return null;
                    }
                    var mantissa = new byte[length - 1];
                    Array.Copy(d, pos + 1, mantissa, 0, length - 1);
                    // Decimal and numeric parameters become double here, so any digits beyond
                    // double precision are lost, while SQL Server keeps the exact value.
                    double value = (double)new BigInteger(mantissa, true) / Math.Pow(10, scale);
                    value = d[pos] == 0 ? -value : value;
                    pos += length;
                    return value;
                }
                case 0x28: // DATE
                {
                    int length = d[pos++];
                    object value = length == 0 ? null : (object)new DateTime(1, 1, 1).AddDays(d[pos] | d[pos + 1] << 8 | d[pos + 2] << 16);
                    pos += length;
                    return value;
                }
                case 0x2A: // DATETIME2
                {
                    int scale = d[pos++];
                    int length = d[pos++];
                    if (length == 0)
                    {
                        return null;
                    }
                    var time = new byte[8];
                    Array.Copy(d, pos, time, 0, length - 3);
                    long ticks = BitConverter.ToInt64(time, 0) * (long)Math.Pow(10, 7 - scale);
                    int days = d[pos + length - 3] | d[pos + length - 2] << 8 | d[pos + length - 1] << 16;
                    pos += length;
                    return new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks);
                }
                case 0xE7: case 0xA7: case 0xEF: case 0xAF: // NVARCHAR, VARCHAR, NCHAR, CHAR
                case 0xA5: case 0xAD: // VARBINARY, BINARY
                {
                    ushort max = BitConverter.ToUInt16(d, pos);
                    pos += 2;
                    bool binary = type == 0xA5 || type == 0xAD;
                    if (!binary)
                    {
                        pos += 5;
                    }
                    byte[] bytes;
                    if (max == 0xFFFF)
                    {
                        bytes = ReadPlp(d, ref pos);
                    }
                    else
                    {
                        ushort length = BitConverter.ToUInt16(d, pos);
                        pos += 2;
                        bytes = length == 0xFFFF ? null : d.AsSpan(pos, length).ToArray();
                        pos += length == 0xFFFF ? 0 : length;
                    }
                    return bytes == null || binary ? bytes : Decode(type, bytes);
                }
                case 0x63: case 0x23: case 0x22: // NTEXT, TEXT, IMAGE
                {
                    pos += 4;
                    if (type != 0x22)
                    {
                        pos += 5;
                    }
                    int length = BitConverter.ToInt32(d, pos);
                    pos += 4;
                    if (length < 0)
                    {
                        return null;
                    }
                    byte[] bytes = d.AsSpan(pos, length).ToArray();
                    pos += length;
                    return type == 0x22 ? bytes : Decode(type == 0x63 ? (byte)0xE7 : (byte)0xA7, bytes);
                }
                // Parameter types outside these cases, such as TIME, DATETIMEOFFSET, MONEYN or
                // table-valued parameters, end the request with error 8016 here, while SQL Server
                // accepts them.
                default:
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported by this SQL Server stand-in.");
            }
        }

        static string Decode(byte type, byte[] bytes)
        {
            return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
        }

        static byte[] ReadPlp(byte[] d, ref int pos)
        {
            ulong total = BitConverter.ToUInt64(d, pos);
            pos += 8;
            if (total == ulong.MaxValue)
            {
                return null;
            }
            var bytes = new MemoryStream();
            while (true)
            {
                int chunk = BitConverter.ToInt32(d, pos);
                pos += 4;
                if (chunk == 0)
                {
                    return bytes.ToArray();
                }
                bytes.Write(d, pos, chunk);
                pos += chunk;
            }
        }

        static object Fixed(byte type, byte[] d, int pos, int length)
        {
            switch (type)
            {
                case 0x68:
                    return d[pos] != 0;
                case 0x6D:
                    return length == 4 ? (double)BitConverter.ToSingle(d, pos) : BitConverter.ToDouble(d, pos);
                case 0x6F:
                    if (length == 4)
                    {
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(d, pos)).AddMinutes(BitConverter.ToUInt16(d, pos + 2));
                    }
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(d, pos)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, pos + 4) * 10 / 3.0));
                case 0x24:
                    return new Guid(d.AsSpan(pos, 16));
                default:
                    return length switch
                    {
                        1 => (long)d[pos],
                        2 => (long)BitConverter.ToInt16(d, pos),
                        4 => (long)BitConverter.ToInt32(d, pos),
                        _ => BitConverter.ToInt64(d, pos)
                    };
            }
        }

        // ---- tokens ----

        void WriteRows(Result result)
        {
            if (result.Columns == null)
            {
                return;
            }
            w.Write((byte)0x81);
            w.Write((ushort)result.Columns.Length);
            foreach (Column column in result.Columns)
            {
                w.Write(0u);
                w.Write((ushort)0x0009);
                w.Write(TypeInfo[(int)column.Kind]);
                BVarChar(column.Name.Length > 128 ? column.Name.Substring(0, 128) : column.Name);
            }
            foreach (object[] row in result.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    WriteValue(result.Columns[i].Kind, row[i]);
                }
            }
        }

        void WriteValue(Kind kind, object value)
        {
            if (kind == Kind.NVarChar || kind == Kind.VarBinary)
            {
                if (value == null)
                {
                    w.Write(ulong.MaxValue);
                    return;
                }
                byte[] bytes = value as byte[] ?? Encoding.Unicode.GetBytes((string)value);
                w.Write((ulong)bytes.Length);
                if (bytes.Length > 0)
                {
                    w.Write(bytes.Length);
                    w.Write(bytes);
                }
                w.Write(0);
                return;
            }
            if (value == null)
            {
                w.Write((byte)0);
                return;
            }
            switch (kind)
            {
                case Kind.Int:
                    w.Write((byte)4);
                    w.Write((int)value);
                    break;
                case Kind.BigInt:
                    w.Write((byte)8);
                    w.Write((long)value);
                    break;
                case Kind.Bit:
                    w.Write((byte)1);
                    w.Write((bool)value ? (byte)1 : (byte)0);
                    break;
                case Kind.Float:
                    w.Write((byte)8);
                    w.Write((double)value);
                    break;
                case Kind.DateTime:
                {
                    var dt = (DateTime)value;
                    int days = (int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays;
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                    if (ticks >= 300L * 86400)
                    {
                        days++;
                        ticks = 0;
                    }
                    w.Write((byte)8);
                    w.Write(days);
                    w.Write((uint)ticks);
                    break;
                }
            }
        }

        void Done(byte token, ushort status, ushort command, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(count);
        }

        void Error(int number, string message)
        {
            string server = "SQLSTUB";
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            w.Write(number);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(server);
            BVarChar("");
            w.Write(1);
        }

        void EnvChange(byte type, string newValue, string oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2));
            w.Write(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        void TransactionEnvChange(byte type, long newId, long oldId)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + 1 + (newId != 0 ? 8 : 0) + 1 + (oldId != 0 ? 8 : 0)));
            w.Write(type);
            w.Write((byte)(newId != 0 ? 8 : 0));
            if (newId != 0)
            {
                w.Write(newId);
            }
            w.Write((byte)(oldId != 0 ? 8 : 0));
            if (oldId != 0)
            {
                w.Write(oldId);
            }
        }

        void BVarChar(string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }
    }
}
