// Part of the SQL Server stand-in: the TDS 7.4 side of one client connection (PRELOGIN without
// encryption, LOGIN7, SQL batch, RPC to sp_executesql, transaction manager requests, attention).
using System.Globalization;
using System.Net.Sockets;
using System.Text;

namespace SqlServer
{
    class TdsSession
    {
        const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login = 0x10, TransactionManager = 0x0E, PreLogin = 0x12;
        const byte DoneToken = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly string dbPath;
        Database database;
        long transactionId;

        public TdsSession(TcpClient client, string dbPath)
        {
            this.client = client;
            this.dbPath = dbPath;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                using (client)
                using (database = new Database(dbPath))
                    while (ReadMessage(out byte type, out byte status, out Reader body))
                    {
                        // A reset only rolls back the open transaction, whereas SQL Server also
                        // resets other session state such as SET options and temporary tables.
                        if ((status & 0x08) != 0) // the client resets a pooled connection
                            database.Rollback();
                        var reply = new Writer();
                        switch (type)
                        {
                            case PreLogin: WritePreLogin(reply); break;
                            case Login: WriteLogin(reply, body); break;
                            case SqlBatch:
                                body.SkipAllHeaders();
                                Execute(reply, body.Unicode(body.Remaining / 2), new Dictionary<string, object>(), false);
                                break;
                            case Rpc: ExecuteRpc(reply, body); break;
                            case TransactionManager: Transaction(reply, body); break;
                            // Attention gets a DONE with the attention bit and cancels nothing,
                            // because each request has already run to its end before the next
                            // message is read.
                            case Attention: Done(reply, DoneToken, 0x20, 0, 0); break;
                            default: throw new NotSupportedException("TDS message type 0x" + type.ToString("X2"));
                        }
                        Send(reply.ToArray());
                    }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine(e); }
        }

        bool ReadMessage(out byte type, out byte status, out Reader body)
        {
            var data = new MemoryStream();
            var header = new byte[8];
            type = status = 0;
            body = null;
            do
            {
                if (!Fill(header))
                    return false;
                if (data.Length == 0)
                {
                    type = header[0];
                    status = header[1];
                }
                var payload = new byte[((header[2] << 8) | header[3]) - 8];
                if (!Fill(payload))
                    return false;
                data.Write(payload, 0, payload.Length);
            } while ((header[1] & 0x01) == 0);
            body = new Reader(data.ToArray());
            return true;
        }

        bool Fill(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            return true;
        }

        void Send(byte[] message)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                // Packets are at most 4096 bytes whatever size the client asked for, and the login
                // reply sends no packet-size change.
                int size = Math.Min(4088, message.Length - offset);
                var packet = new byte[size + 8];
                packet[0] = Reply;
                packet[1] = (byte)(offset + size == message.Length ? 1 : 0);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[5] = 0x33;
                packet[6] = packetId++;
                Buffer.BlockCopy(message, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            } while (offset < message.Length);
        }

        static void WritePreLogin(Writer w)
        {
            // Options VERSION, ENCRYPTION (0x02: not supported), INSTOPT, THREADID, MARS; then their data.
            byte[][] options = { new byte[] { 10, 50, 0x09, 0xC4, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (byte i = 0; i < options.Length; i++)
            {
                w.Byte(i);
                w.U16BE((ushort)offset);
                w.U16BE((ushort)options[i].Length);
                offset += options[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] option in options)
                w.Bytes(option);
        }

        static void WriteLogin(Writer w, Reader login)
        {
            int at = login.U16At(68), length = login.U16At(70); // ibDatabase, cchDatabase
            // The database name from the login is only echoed back, and every session works on the
            // one SQLite file. No user name or password is checked, unlike in SQL Server.
            string name = length == 0 ? "master" : login.UnicodeAt(at, length);
            w.Token(0xE3, t => { t.Byte(1); t.BVarChar(name); t.BVarChar("master"); });
            w.Token(0xE3, t => { t.Byte(7); t.Byte(5); t.Bytes(Collation); t.Byte(0); });
            // LOGINACK: SQL interface, TDS 7.4, program name and version 10.50 (no EngineEdition probe from EF).
            w.Token(0xAD, t => { t.Byte(1); t.Bytes(new byte[] { 0x74, 0, 0, 0x04 }); t.BVarChar("Microsoft SQL Server"); t.Bytes(new byte[] { 10, 50, 0x09, 0xC4 }); });
            Done(w, DoneToken, 0, 0, 0);
        }

        void ExecuteRpc(Writer w, Reader r)
        {
            r.SkipAllHeaders();
            int nameLength = r.U16();
            // Only sp_executesql can run, named either by name or by procedure id 10. Any other
            // procedure gets an error instead of running.
            string procedure = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Unicode(nameLength);
            r.U16(); // option flags
            var values = new List<object>();
            var parameters = new Dictionary<string, object>();
            while (r.Remaining > 0)
            {
                string name = r.Unicode(r.Byte());
                r.Byte(); // status flags
                object value = ReadValue(r);
                // The first value is the SQL and the second is its parameter declarations, which
                // are ignored, so parameter types are never checked against them.
                if (values.Count >= 2)
                    parameters[name] = value;
                values.Add(value);
            }
            if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                Error(w, "Could not find stored procedure '" + procedure + "'.");
                Done(w, DoneProc, DoneError, 0, 0);
                return;
            }
            Execute(w, (string)values[0], parameters, true);
        }

        void Execute(Writer w, string sql, Dictionary<string, object> parameters, bool rpc)
        {
            List<Result> results;
            try
            {
                results = database.Execute(sql, parameters);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e.Message + Environment.NewLine + "  in: " + sql);
                Error(w, e.Message);
                Done(w, rpc ? DoneProc : DoneToken, DoneError, 0, 0);
                return;
            }
            for (int i = 0; i < results.Count; i++)
            {
                Result result = results[i];
                if (result.Columns != null)
                    WriteResultSet(w, result);
                ushort status = (ushort)((result.Counted ? DoneCount : 0) | (rpc || i < results.Count - 1 ? DoneMore : 0));
                Done(w, rpc ? DoneInProc : DoneToken, status, (ushort)(result.Columns != null ? 0xC1 : 0xC3), result.Count);
            }
            if (rpc)
            {
                w.Byte(0x79); // RETURNSTATUS
                w.U32(0);
                Done(w, DoneProc, 0, 0xE0, 0);
            }
            else if (results.Count == 0)
                Done(w, DoneToken, 0, 0, 0);
        }

        void Transaction(Writer w, Reader r)
        {
            r.SkipAllHeaders();
            int request = r.U16();
            long id = request == 5 ? ++transactionId : transactionId;
            byte change;
            switch (request)
            {
                case 5: database.Begin(); change = 8; break;
                case 7: database.Commit(); change = 9; break;
                case 8: database.Rollback(); change = 10; break;
                // Only begin, commit and rollback are handled, and other requests such as a save
                // point get an error.
                default:
                    Error(w, "Transaction request " + request + " is not supported.");
                    Done(w, DoneToken, DoneError, 0, 0);
                    return;
            }
            // Begin gives the new transaction descriptor; commit and rollback give the old one.
            w.Token(0xE3, t =>
            {
                t.Byte(change);
                if (change != 8)
                    t.Byte(0);
                t.Byte(8);
                t.Bytes(BitConverter.GetBytes(id));
                if (change == 8)
                    t.Byte(0);
            });
            Done(w, DoneToken, 0, 0, 0);
        }

        static object ReadValue(Reader r)
        {
            byte type = r.Byte();
            switch (type)
            {
                case 0x26: case 0x68: // INTN, BITN
                    {
                        r.Byte();
                        int length = r.Byte();
                        if (length == 0)
                            return null;
                        byte[] b = r.Bytes(length);
                        return length == 1 ? b[0] : length == 2 ? BitConverter.ToInt16(b, 0) : length == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                    }
                case 0x6A: case 0x6C: // DECIMALN, NUMERICN
                    {
                        r.Byte();
                        r.Byte();
                        byte scale = r.Byte();
                        int length = r.Byte();
                        if (length == 0)
                            return null;
                        bool positive = r.Byte() == 1;
                        var magnitude = new byte[16];
                        Array.Copy(r.Bytes(length - 1), magnitude, length - 1);
                        var d = new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), !positive, scale);
                        // A decimal with a fraction reaches SQLite as a double and can lose digits
                        // that SQL Server would keep.
                        return d == decimal.Truncate(d) ? (object)(long)d : (double)d;
                    }
                case 0xE7: case 0xA5: // NVARCHAR, BIGVARBINARY
                    {
                        bool binary = type == 0xA5;
                        int max = r.U16();
                        if (!binary)
                            r.Bytes(5);
                        byte[] b = max == 0xFFFF ? r.Plp() : r.U16Bytes();
                        return b == null || binary ? (object)b : Encoding.Unicode.GetString(b);
                    }
                default:
                    // Any other parameter type, such as a date or time type, throws here and ends
                    // the session in Run, whereas SQL Server accepts it.
                    throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
            }
        }

        static void WriteResultSet(Writer w, Result result)
        {
            w.Byte(0x81); // COLMETADATA
            w.U16((ushort)result.Columns.Count);
            foreach (Column column in result.Columns)
            {
                w.U32(0);
                w.U16(0x0001); // nullable
                switch (column.Type)
                {
                    case SqlType.TinyInt: w.Byte(0x26); w.Byte(1); break;
                    case SqlType.SmallInt: w.Byte(0x26); w.Byte(2); break;
                    case SqlType.Int: w.Byte(0x26); w.Byte(4); break;
                    case SqlType.BigInt: w.Byte(0x26); w.Byte(8); break;
                    case SqlType.Bit: w.Byte(0x68); w.Byte(1); break;
                    // Every decimal column is described as decimal(18,0), and WriteValue rounds
                    // values to whole numbers, whereas SQL Server keeps the declared scale.
                    case SqlType.Decimal: w.Byte(0x6A); w.Byte(9); w.Byte(18); w.Byte(0); break;
                    // Text is always described as nvarchar(max) and binary as varbinary(max), and
                    // every column as nullable, whatever the table declares.
                    case SqlType.NVarChar: w.Byte(0xE7); w.U16(0xFFFF); w.Bytes(Collation); break;
                    case SqlType.VarBinary: w.Byte(0xA5); w.U16(0xFFFF); break;
                }
                w.BVarChar(column.Name);
            }
            foreach (object[] row in result.Rows)
            {
                w.Byte(0xD1); // ROW
                for (int i = 0; i < row.Length; i++)
                    WriteValue(w, result.Columns[i].Type, row[i]);
            }
        }

        static void WriteValue(Writer w, SqlType type, object value)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            if (value == null || value is DBNull)
            {
                if (type == SqlType.NVarChar || type == SqlType.VarBinary)
                    w.U64(ulong.MaxValue);
                else
                    w.Byte(0);
                return;
            }
            switch (type)
            {
                case SqlType.TinyInt: w.Byte(1); w.Byte(Convert.ToByte(value, c)); break;
                case SqlType.SmallInt: w.Byte(2); w.Bytes(BitConverter.GetBytes(Convert.ToInt16(value, c))); break;
                case SqlType.Int: w.Byte(4); w.Bytes(BitConverter.GetBytes(Convert.ToInt32(value, c))); break;
                case SqlType.BigInt: w.Byte(8); w.Bytes(BitConverter.GetBytes(Convert.ToInt64(value, c))); break;
                case SqlType.Bit: w.Byte(1); w.Byte((byte)(Convert.ToDecimal(value, c) != 0 ? 1 : 0)); break;
                case SqlType.Decimal:
                    decimal d = decimal.Round(Convert.ToDecimal(value, c));
                    w.Byte(9);
                    w.Byte((byte)(d < 0 ? 0 : 1));
                    w.U64((ulong)Math.Abs(d));
                    break;
                default: // PLP: total length, one chunk, terminator
                    byte[] b = value as byte[] ?? (type == SqlType.NVarChar ? Encoding.Unicode : Encoding.UTF8).GetBytes(Convert.ToString(value, c));
                    w.U64((ulong)b.Length);
                    if (b.Length > 0)
                    {
                        w.U32((uint)b.Length);
                        w.Bytes(b);
                    }
                    w.U32(0);
                    break;
            }
        }

        static void Error(Writer w, string message)
        {
            w.Token(0xAA, t => { t.U32(50000); t.Byte(1); t.Byte(16); t.U16((ushort)message.Length); t.Bytes(Encoding.Unicode.GetBytes(message)); t.BVarChar("SqlServer"); t.BVarChar(""); t.U32(1); });
        }

        static void Done(Writer w, byte token, ushort status, ushort command, long count)
        {
            w.Byte(token);
            w.U16(status);
            w.U16(command);
            w.U64((ulong)count);
        }
    }

    class Reader
    {
        readonly byte[] data;
        int position;

        public Reader(byte[] data) { this.data = data; }

        public int Remaining => data.Length - position;
        public byte Byte() => data[position++];
        public ushort U16() { position += 2; return BitConverter.ToUInt16(data, position - 2); }
        public int U16At(int at) => BitConverter.ToUInt16(data, at);
        public string UnicodeAt(int at, int chars) => Encoding.Unicode.GetString(data, at, chars * 2);
        public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
        public void SkipAllHeaders() => position += BitConverter.ToInt32(data, position);

        public byte[] Bytes(int count)
        {
            var b = new byte[count];
            Buffer.BlockCopy(data, position, b, 0, count);
            position += count;
            return b;
        }

        public byte[] U16Bytes()
        {
            int length = U16();
            return length == 0xFFFF ? null : Bytes(length);
        }

        /// <summary>A partially length-prefixed value: total length, then chunks up to a zero one.</summary>
        public byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(Bytes(8), 0);
            if (total == ulong.MaxValue)
                return null;
            var value = new MemoryStream();
            for (int chunk; (chunk = BitConverter.ToInt32(Bytes(4), 0)) != 0;)
                value.Write(Bytes(chunk), 0, chunk);
            return value.ToArray();
        }
    }

    class Writer
    {
        readonly MemoryStream buffer = new MemoryStream();

        public void Byte(byte b) => buffer.WriteByte(b);
        public void Bytes(byte[] b) => buffer.Write(b, 0, b.Length);
        public void U16(ushort v) => Bytes(BitConverter.GetBytes(v));
        public void U16BE(ushort v) { Byte((byte)(v >> 8)); Byte((byte)v); }
        public void U32(uint v) => Bytes(BitConverter.GetBytes(v));
        public void U64(ulong v) => Bytes(BitConverter.GetBytes(v));
        public byte[] ToArray() => buffer.ToArray();

        public void BVarChar(string s)
        {
            Byte((byte)s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        /// <summary>A token with a two-byte length before its content.</summary>
        public void Token(byte token, Action<Writer> content)
        {
            var inner = new Writer();
            content(inner);
            byte[] b = inner.ToArray();
            Byte(token);
            U16((ushort)b.Length);
            Bytes(b);
        }
    }
}
