// Stand-in for SQL Server (with Service Broker), which can't be had here. It listens on 127.0.0.1 at
// the port given first on its command line and speaks as much TDS 7.4 as the managed SqlClient needs
// (pre-login without encryption, any SQL login, SQL batches, sp_executesql calls, transactions).
// The statements go to SQLite in the database file given second (see Database.cs).
// Usage: dotnet SqlServer.dll <port> <database file>
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Accepts connections in a loop and gives each its own background thread, TdsSession and
    /// Database connection on the shared file. A session reads packets until one carries the
    /// end-of-message bit, then dispatches on the message type. It collects the answer in a
    /// TokenWriter and sends it split into packets of at most PacketSize bytes. Batches and
    /// sp_executesql calls both reach Execute, which hands the text and named parameters to
    /// Database and turns each Result into row and DONE tokens. Transaction requests map to BEGIN,
    /// COMMIT and ROLLBACK on the session's Database.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            string file = args[1];
            Database.Create(file, Path.Combine(AppContext.BaseDirectory, "ResourceLoadBalancer.sql"));
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0] + ", database " + file);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client, file).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// One client connection: reads TDS messages and answers each with a token stream.
    /// </summary>
    public class TdsSession
    {
        // SQL_Latin1_General_CP1_CI_AS: code page 1252 for varchar data.
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly Encoding VarCharEncoding = Encoding.GetEncoding(1252);
        private const int PacketSize = 4096;

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly string file;
        private Database database;
        private long transaction;
        private long transactionCount;

        public TdsSession(TcpClient client, string file)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.file = file;
        }

        public void Run()
        {
            try
            {
                database = new Database(file);
                byte type, status;
                byte[] message;
                while ((message = ReadMessage(out type, out status)) != null)
                {
                    // A pooled connection's first request after reuse asks for a reset.
                    if ((status & 0x08) != 0 && transaction != 0)
                    {
                        database.Rollback();
                        transaction = 0;
                    }
                    TokenWriter reply = new TokenWriter();
                    switch (type)
                    {
                        case 0x12: PreLogin(reply); break;
                        case 0x10: Login(reply); break;
                        case 0x01: Batch(message, reply); break;
                        case 0x03: Rpc(message, reply); break;
                        case 0x0E: TransactionRequest(message, reply); break;
                        // Acknowledges an attention at once; each request has already run to its
                        // end, so nothing is cancelled, unlike SQL Server, which stops the running
                        // batch.
                        case 0x06: reply.Done(0xFD, 0x20, 0); break;
                        default: throw new InvalidDataException("TDS message type " + type);
                    }
                    Send(reply.ToArray());
                }
            }
            catch (IOException)
            {
            }
            catch (Exception e)
            {
                Console.WriteLine("Connection closed: " + e.Message);
            }
            finally
            {
                database?.Dispose();
                client.Close();
            }
        }

        private byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            status = 0;
            do
            {
                if (stream.ReadAtLeast(header, 8, false) < 8)
                {
                    return null;
                }
                if (message.Length == 0)
                {
                    type = header[0];
                    status = header[1];
                }
                byte[] payload = new byte[((header[2] << 8) | header[3]) - 8];
                stream.ReadExactly(payload);
                message.Write(payload);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private void Send(byte[] data)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet);
                offset += length;
            }
            while (offset < data.Length);
        }

        private void PreLogin(TokenWriter reply)
        {
            // Options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then their data.
            byte[][] data = { new byte[] { 10, 50, 0x06, 0x40, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = data.Length * 5 + 1;
            for (int i = 0; i < data.Length; i++)
            {
                reply.Bytes((byte)i, (byte)(offset >> 8), (byte)offset, (byte)(data[i].Length >> 8), (byte)data[i].Length);
                offset += data[i].Length;
            }
            reply.Bytes(0xFF);
            foreach (byte[] option in data)
            {
                reply.Bytes(option);
            }
        }

        private void Login(TokenWriter reply)
        {
            // Names the same database whatever the login record asked for, since the login message
            // is not read; SQL Server switches to the requested one.
            reply.EnvChange(1, BVarCharBytes("ResourceLoadBalancer"), BVarCharBytes("master"));
            reply.EnvChange(7, Collation, new byte[0], true);
            // Fixes the packet size at PacketSize instead of taking the size the client requests.
            reply.EnvChange(4, BVarCharBytes(PacketSize.ToString()), BVarCharBytes(PacketSize.ToString()));
            TokenWriter ack = new TokenWriter();
            // Interface, TDS 7.4, program name, version 10.50.1600 (SQL Server 2008 R2).
            ack.Bytes(1, 0x74, 0x00, 0x00, 0x04);
            ack.BVarChar("Microsoft SQL Server");
            ack.Bytes(10, 50, 0x06, 0x40);
            reply.Token(0xAD, ack.ToArray());
            reply.Done(0xFD, 0, 0);
        }

        private static byte[] BVarCharBytes(string text)
        {
            byte[] chars = Encoding.Unicode.GetBytes(text);
            return new[] { (byte)text.Length }.Concat(chars).ToArray();
        }

        private void Batch(byte[] message, TokenWriter reply)
        {
            TdsReader reader = new TdsReader(message);
            reader.SkipHeaders();
            string text = Encoding.Unicode.GetString(message, reader.Position, message.Length - reader.Position);
            Execute(text, new List<Parameter>(), reply, false);
        }

        private void Rpc(byte[] message, TokenWriter reply)
        {
            TdsReader reader = new TdsReader(message);
            reader.SkipHeaders();
            int nameLength = reader.UShort();
            string procedure = nameLength == 0xFFFF ? (reader.UShort() == 10 ? "sp_executesql" : "?") : reader.Chars(nameLength);
            reader.UShort();
            List<Parameter> parameters = new List<Parameter>();
            while (!reader.AtEnd)
            {
                Parameter parameter = new Parameter { Ordinal = parameters.Count, Name = reader.Chars(reader.Byte()) };
                parameter.Output = (reader.Byte() & 0x01) != 0;
                parameter.Value = reader.Value(reader.TypeInfo());
                parameters.Add(parameter);
            }
            // Runs only sp_executesql; every other procedure gets error 2812, even one that SQL
            // Server has.
            if (procedure != "sp_executesql")
            {
                reply.Error(2812, "Could not find stored procedure '" + procedure + "'.");
                reply.Done(0xFE, 0x02, 0);
                return;
            }
            Execute((string)parameters[0].Value, parameters.Skip(2).ToList(), reply, true);
        }

        private void Execute(string text, List<Parameter> parameters, TokenWriter reply, bool procedure)
        {
            Console.WriteLine(text.Trim());
            try
            {
                Dictionary<string, Parameter> named = parameters.ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
                foreach (Result result in database.Execute(text, named))
                {
                    if (result.Columns != null)
                    {
                        reply.Rows(result);
                    }
                    reply.Done(procedure ? (byte)0xFF : (byte)0xFD, 0x01 | 0x10, result.RowCount);
                }
                if (procedure)
                {
                    reply.Token(0x79, BitConverter.GetBytes(0), false);
                    foreach (Parameter output in parameters.Where(p => p.Output))
                    {
                        reply.ReturnValue(output);
                    }
                }
                reply.Done(procedure ? (byte)0xFE : (byte)0xFD, 0, 0);
            }
            catch (SqlError e)
            {
                Console.WriteLine("Error: " + e.Message);
                reply.Error(e.Number, e.Message);
                reply.Done(procedure ? (byte)0xFE : (byte)0xFD, 0x02, 0);
            }
        }

        private void TransactionRequest(byte[] message, TokenWriter reply)
        {
            TdsReader reader = new TdsReader(message);
            reader.SkipHeaders();
            // Only the request type is read; the isolation level and transaction name that follow
            // are ignored, and every transaction is a SQLite BEGIN IMMEDIATE.
            int request = reader.UShort();
            byte[] descriptor = BitConverter.GetBytes(transaction);
            if (request == 5)
            {
                database.Begin();
                transaction = ++transactionCount;
                reply.EnvChange(8, BitConverter.GetBytes(transaction), new byte[0], true);
            }
            else if ((request == 7 || request == 8) && transaction != 0)
            {
                if (request == 7)
                {
                    database.Commit();
                }
                else
                {
                    database.Rollback();
                }
                transaction = 0;
                reply.EnvChange((byte)(request == 7 ? 9 : 10), new byte[0], descriptor, true);
            }
            reply.Done(0xFD, 0, 0);
        }

        public class Parameter
        {
            public int Ordinal;
            public string Name;
            public bool Output;
            public object Value;
        }

        /// <summary>
        /// Reads the client's requests: headers, type infos and parameter values.
        /// </summary>
        private class TdsReader
        {
            private readonly byte[] data;

            public TdsReader(byte[] data)
            {
                this.data = data;
            }

            public int Position { get; private set; }

            public bool AtEnd
            {
                get { return Position >= data.Length; }
            }

            public void SkipHeaders()
            {
                Position += BitConverter.ToInt32(data, Position);
            }

            public byte Byte()
            {
                return data[Position++];
            }

            public int UShort()
            {
                return BitConverter.ToUInt16(Take(2), 0);
            }

            public byte[] Take(int count)
            {
                byte[] bytes = new byte[count];
                Array.Copy(data, Position, bytes, 0, count);
                Position += count;
                return bytes;
            }

            public string Chars(int count)
            {
                return Encoding.Unicode.GetString(Take(count * 2));
            }

            /// <summary>
            /// Returns the type byte and its length (0xFFFF for a MAX type).
            /// </summary>
            public (byte Type, int Length) TypeInfo()
            {
                byte type = Byte();
                switch (type)
                {
                    case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                        int length = UShort();
                        Take(5);
                        return (type, length);
                    case 0xA5: case 0xAD:
                        return (type, UShort());
                    case 0x2A: case 0x29: case 0x2B:
                        return (type, Byte());
                    case 0x28:
                        return (type, 3);
                    default:
                        return (type, Byte());
                }
            }

            public object Value((byte Type, int Length) info)
            {
                byte[] bytes;
                if (info.Length == 0xFFFF)
                {
                    bytes = Plp();
                }
                else if (info.Type == 0xA7 || info.Type == 0xAF || info.Type == 0xE7 || info.Type == 0xEF || info.Type == 0xA5 || info.Type == 0xAD)
                {
                    int length = UShort();
                    bytes = length == 0xFFFF ? null : Take(length);
                }
                else
                {
                    int length = Byte();
                    bytes = length == 0 ? null : Take(length);
                }
                if (bytes == null)
                {
                    return null;
                }
                switch (info.Type)
                {
                    case 0xA7: case 0xAF: return VarCharEncoding.GetString(bytes);
                    case 0xE7: case 0xEF: return Encoding.Unicode.GetString(bytes);
                    case 0xA5: case 0xAD: return bytes;
                    case 0x24: return new Guid(bytes);
                    case 0x68: return bytes[0] != 0;
                    case 0x6D: return bytes.Length == 4 ? BitConverter.ToSingle(bytes, 0) : BitConverter.ToDouble(bytes, 0);
                    case 0x26:
                        byte[] wide = new byte[8];
                        Array.Copy(bytes, wide, bytes.Length);
                        if (bytes.Length < 8 && bytes.Length > 1 && (bytes[bytes.Length - 1] & 0x80) != 0)
                        {
                            Array.Fill(wide, (byte)0xFF, bytes.Length, 8 - bytes.Length);
                        }
                        return BitConverter.ToInt64(wide, 0);
                    case 0x6F:
                        return bytes.Length == 4
                            ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(bytes, 0)).AddMinutes(BitConverter.ToUInt16(bytes, 2))
                            : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(bytes, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(bytes, 4) / 0.3));
                    case 0x28: case 0x2A:
                        int timeLength = bytes.Length - 3;
                        long time = 0;
                        for (int i = timeLength - 1; i >= 0; i--)
                        {
                            time = (time << 8) | bytes[i];
                        }
                        int days = bytes[timeLength] | (bytes[timeLength + 1] << 8) | (bytes[timeLength + 2] << 16);
                        return new DateTime(1, 1, 1).AddDays(days).AddTicks(timeLength == 0 ? 0 : time * (long)Math.Pow(10, 7 - info.Length));
                    default:
                        throw new InvalidDataException("TDS type " + info.Type);
                }
            }

            private byte[] Plp()
            {
                ulong total = BitConverter.ToUInt64(Take(8), 0);
                if (total == ulong.MaxValue)
                {
                    return null;
                }
                MemoryStream value = new MemoryStream();
                int chunk;
                while ((chunk = BitConverter.ToInt32(Take(4), 0)) != 0)
                {
                    value.Write(Take(chunk));
                }
                return value.ToArray();
            }
        }

        /// <summary>
        /// Builds the token stream of one reply.
        /// </summary>
        private class TokenWriter
        {
            private readonly MemoryStream data = new MemoryStream();

            public byte[] ToArray()
            {
                return data.ToArray();
            }

            public void Bytes(params byte[] bytes)
            {
                data.Write(bytes);
            }

            public void BVarChar(string text)
            {
                Bytes(BVarCharBytes(text ?? ""));
            }

            public void UsVarChar(string text)
            {
                Bytes(BitConverter.GetBytes((ushort)text.Length));
                Bytes(Encoding.Unicode.GetBytes(text));
            }

            public void Token(byte token, byte[] body, bool withLength = true)
            {
                Bytes(token);
                if (withLength)
                {
                    Bytes(BitConverter.GetBytes((ushort)body.Length));
                }
                Bytes(body);
            }

            public void EnvChange(byte type, byte[] newValue, byte[] oldValue, bool binary = false)
            {
                TokenWriter body = new TokenWriter();
                body.Bytes(type);
                if (binary)
                {
                    body.Bytes((byte)newValue.Length);
                    body.Bytes(newValue);
                    body.Bytes((byte)oldValue.Length);
                    body.Bytes(oldValue);
                }
                else
                {
                    body.Bytes(newValue);
                    body.Bytes(oldValue);
                }
                Token(0xE3, body.ToArray());
            }

            public void Done(byte token, ushort status, long count)
            {
                Bytes(token);
                Bytes(BitConverter.GetBytes(status));
                Bytes(0, 0);
                Bytes(BitConverter.GetBytes(count));
            }

            public void Error(int number, string message)
            {
                TokenWriter body = new TokenWriter();
                body.Bytes(BitConverter.GetBytes(number));
                // Sends every error with state 1 and severity 16, where SQL Server varies them by
                // error (a duplicate key, 2627, has severity 14).
                body.Bytes(1, 16);
                body.UsVarChar(message);
                body.BVarChar("127.0.0.1");
                body.BVarChar("");
                body.Bytes(BitConverter.GetBytes(1));
                Token(0xAA, body.ToArray());
            }

            public void Rows(Result result)
            {
                Bytes(0x81);
                Bytes(BitConverter.GetBytes((ushort)result.Columns.Length));
                for (int i = 0; i < result.Columns.Length; i++)
                {
                    Bytes(0, 0, 0, 0, 0x01, 0x00);
                    TypeInfo(result.Types[i]);
                    BVarChar(result.Columns[i]);
                }
                foreach (object[] row in result.Rows)
                {
                    Bytes(0xD1);
                    for (int i = 0; i < row.Length; i++)
                    {
                        Value(result.Types[i], row[i]);
                    }
                }
            }

            public void ReturnValue(Parameter parameter)
            {
                SqlType type = Database.TypeOf(null, parameter.Value);
                Bytes(0xAC);
                Bytes(BitConverter.GetBytes((ushort)parameter.Ordinal));
                BVarChar(parameter.Name);
                Bytes(0x01, 0, 0, 0, 0, 0x01, 0x00);
                TypeInfo(type);
                Value(type, parameter.Value);
            }

            private void TypeInfo(SqlType type)
            {
                switch (type)
                {
                    case SqlType.Int: Bytes(0x26, 4); break;
                    case SqlType.BigInt: Bytes(0x26, 8); break;
                    case SqlType.Float: Bytes(0x6D, 8); break;
                    case SqlType.DateTime: Bytes(0x6F, 8); break;
                    case SqlType.Guid: Bytes(0x24, 16); break;
                    // Every text or binary value goes out as nvarchar(max) or varbinary(max),
                    // while SQL Server describes each column by its declared length.
                    case SqlType.NVarChar: Bytes(0xE7, 0xFF, 0xFF); Bytes(Collation); break;
                    case SqlType.VarBinary: Bytes(0xA5, 0xFF, 0xFF); break;
                }
            }

            private void Value(SqlType type, object value)
            {
                if (type == SqlType.NVarChar || type == SqlType.VarBinary)
                {
                    if (value == null)
                    {
                        Bytes(BitConverter.GetBytes(ulong.MaxValue));
                        return;
                    }
                    byte[] bytes = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    Bytes(BitConverter.GetBytes((ulong)bytes.Length));
                    if (bytes.Length > 0)
                    {
                        Bytes(BitConverter.GetBytes(bytes.Length));
                        Bytes(bytes);
                    }
                    Bytes(0, 0, 0, 0);
                    return;
                }
                if (value == null)
                {
                    Bytes(0);
                    return;
                }
                switch (type)
                {
                    case SqlType.Int: Bytes(4); Bytes(BitConverter.GetBytes(Convert.ToInt32(value))); break;
                    case SqlType.BigInt: Bytes(8); Bytes(BitConverter.GetBytes(Convert.ToInt64(value))); break;
                    case SqlType.Float: Bytes(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(value))); break;
                    case SqlType.Guid: Bytes(16); Bytes((value is Guid guid ? guid : Guid.Parse((string)value)).ToByteArray()); break;
                    case SqlType.DateTime:
                        DateTime time = value is DateTime dateTime ? dateTime : DateTime.Parse((string)value, System.Globalization.CultureInfo.InvariantCulture);
                        Bytes(8);
                        Bytes(BitConverter.GetBytes((time.Date - new DateTime(1900, 1, 1)).Days));
                        Bytes(BitConverter.GetBytes((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3)));
                        break;
                }
            }
        }
    }
}
