// TdsServer.cs - a stand-in for SQL Server, which cannot run here; not a database engine.
// Speaks just enough TDS 7.4 on loopback for System.Data.SqlClient (Mono) to log in, run
// batches and sp_executesql RPCs against the in-memory TableStore.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SelsaRen.Stubs.SqlServer
{
    /// <summary>
    /// Accepts TDS connections on 127.0.0.1 and answers PRELOGIN, LOGIN7, SQL batch and RPC messages.
    /// </summary>
    public sealed class TdsServer
    {
        /// <summary>
        /// Replies are cut at 4096 bytes whatever packet size the client asked for in LOGIN7; SQL
        /// Server uses the negotiated size.
        /// </summary>
        private const int PacketSize = 4096;
        private static readonly byte[] m_collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TableStore m_store;
        private readonly TcpListener m_listener;

        public TdsServer(TableStore store, int port)
        {
            m_store = store;
            m_listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>Binds the listening socket.</summary>
        public void Start()
        {
            m_listener.Start();
        }

        /// <summary>Accepts clients forever, each on its own thread.</summary>
        public void Serve()
        {
            while (true)
            {
                TcpClient client = m_listener.AcceptTcpClient();
                new Thread(() => HandleClient(client)) { IsBackground = true }.Start();
            }
        }

        private void HandleClient(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte type;
                    byte[] message;
                    while (ReadMessage(stream, out type, out message))
                    {
                        WriteMessage(stream, Answer(type, message));
                    }
                }
                catch (IOException)
                {
                    // Client went away.
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Connection failed: " + e);
                }
            }
        }

        /// <summary>Builds the reply payload for one client message.</summary>
        private byte[] Answer(byte type, byte[] message)
        {
            var reply = new BinaryWriter(new MemoryStream());
            switch (type)
            {
                case 0x12: // PRELOGIN: VERSION and ENCRYPTION = 2 (not supported)
                    reply.Write(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF,
                                             0x10, 0x00, 0x00, 0x00, 0x00, 0x00, 0x02 });
                    break;
                case 0x10: // LOGIN7: any login is accepted
                    reply.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05 });
                    reply.Write(m_collation);
                    reply.Write((byte)0);
                    WriteToken(reply, 0xAD, body =>
                    {
                        body.Write((byte)1);
                        body.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                        WriteBVarChar(body, "Microsoft SQL Server");
                        body.Write(new byte[] { 0x0B, 0x00, 0x0C, 0x38 });
                    });
                    WriteDone(reply, 0xFD, 0, 0, null);
                    break;
                case 0x01: // SQL batch
                    RunBatch(reply, Encoding.Unicode.GetString(message, HeadersLength(message), message.Length - HeadersLength(message)), null);
                    break;
                case 0x03: // RPC (sp_executesql)
                    try
                    {
                        var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        string statement = ReadRpc(message, parameters);
                        RunBatch(reply, statement, parameters);
                    }
                    catch (SqlErrorException e)
                    {
                        WriteError(reply, e);
                        WriteDone(reply, 0xFE, 0x02, 0, null);
                    }
                    break;
                default:
                    // An ATTENTION message (type 0x06) lands here and gets an error, while SQL
                    // Server cancels the request and answers with a DONE that carries the
                    // attention bit.
                    WriteError(reply, new SqlErrorException(102, "Unsupported TDS message type " + type + "."));
                    WriteDone(reply, 0xFD, 0x02, 0, null);
                    break;
            }
            return ((MemoryStream)reply.BaseStream).ToArray();
        }

        #region Requests

        /// <summary>Runs statement text and writes result sets, DONE tokens and any error.</summary>
        private void RunBatch(BinaryWriter reply, string sql, IDictionary<string, object> parameters)
        {
            bool rpc = parameters != null;
            SqlErrorException error;
            List<StatementResult> results = m_store.Execute(sql, parameters, out error);
            for (int i = 0; i < results.Count; i++)
            {
                StatementResult result = results[i];
                if (result.Columns != null)
                {
                    WriteResultSet(reply, result);
                }
                bool more = rpc || error != null || i < results.Count - 1;
                WriteDone(reply, rpc ? (byte)0xFF : (byte)0xFD, (ushort)(more ? 0x01 : 0), result.Command, result.RowCount);
            }
            if (error != null)
            {
                WriteError(reply, error);
                WriteDone(reply, rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0, null);
            }
            else if (rpc)
            {
                WriteDone(reply, 0xFE, 0, 0, null);
            }
            else if (results.Count == 0)
            {
                WriteDone(reply, 0xFD, 0, 0, null);
            }
        }

        /// <summary>
        /// Reads an sp_executesql RPC: returns the statement text (first parameter) and fills the
        /// real parameters (third onwards; the second is the declaration text and is ignored).
        /// </summary>
        private static string ReadRpc(byte[] message, IDictionary<string, object> parameters)
        {
            int pos = HeadersLength(message);
            // The procedure name or id is skipped unread, so any RPC runs as sp_executesql here,
            // while SQL Server runs the procedure the RPC names.
            int nameLength = BitConverter.ToUInt16(message, pos);
            pos += nameLength == 0xFFFF ? 4 : 2 + nameLength * 2;
            pos += 2; // option flags
            string statement = null;
            for (int index = 0; pos < message.Length; index++)
            {
                int length = message[pos++];
                string name = Encoding.Unicode.GetString(message, pos, length * 2).TrimStart('@');
                pos += length * 2 + 1; // name and status byte
                object value = ReadValue(message, ref pos);
                if (index == 0)
                {
                    statement = value as string;
                }
                else if (index > 1)
                {
                    parameters[name] = value;
                }
            }
            if (statement == null)
            {
                throw new SqlErrorException(102, "Incorrect syntax near the end of the statement.");
            }
            return statement;
        }

        /// <summary>Reads type info and value of one RPC parameter.</summary>
        private static object ReadValue(byte[] message, ref int pos)
        {
            byte type = message[pos++];
            switch (type)
            {
                case 0x26: // INTN
                {
                    pos += 6; // max length and length (both 4), then the value
                    return BitConverter.ToInt32(message, pos - 4);
                }
                case 0xA5: // BIGVARBINARY
                case 0xE7: // NVARCHAR
                {
                    int maxLength = BitConverter.ToUInt16(message, pos);
                    pos += type == 0xE7 ? 7 : 2;
                    byte[] data;
                    if (maxLength == 0xFFFF)
                    {
                        data = ReadPlp(message, ref pos);
                    }
                    else
                    {
                        int length = BitConverter.ToUInt16(message, pos);
                        pos += 2;
                        data = length == 0xFFFF ? null : Slice(message, pos, length);
                        pos += data == null ? 0 : length;
                    }
                    return type == 0xA5 || data == null ? (object)data : Encoding.Unicode.GetString(data);
                }
                case 0x63: // NTEXT as Mono sends it: maxlen(4), collation(5), length(4), data; no textptr
                {
                    int length = BitConverter.ToInt32(message, pos + 9);
                    pos += 13 + Math.Max(length, 0);
                    return length < 0 ? null : Encoding.Unicode.GetString(message, pos - length, length);
                }
                default:
                    // Other parameter types, such as bit or datetime, are refused with error 102
                    // here; SQL Server accepts them.
                    throw new SqlErrorException(102, "Unsupported parameter type 0x" + type.ToString("X2") + ".");
            }
        }

        /// <summary>Reads a PLP value: 8-byte total length, DWORD-length chunks, zero chunk.</summary>
        private static byte[] ReadPlp(byte[] message, ref int pos)
        {
            ulong total = BitConverter.ToUInt64(message, pos);
            pos += 8;
            if (total == ulong.MaxValue)
            {
                return null;
            }
            var data = new MemoryStream();
            while (true)
            {
                int chunk = BitConverter.ToInt32(message, pos);
                pos += 4;
                if (chunk == 0)
                {
                    return data.ToArray();
                }
                data.Write(message, pos, chunk);
                pos += chunk;
            }
        }

        /// <summary>Length of the ALL_HEADERS block at the start of batch and RPC messages.</summary>
        private static int HeadersLength(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        private static byte[] Slice(byte[] source, int offset, int length)
        {
            var result = new byte[length];
            Buffer.BlockCopy(source, offset, result, 0, length);
            return result;
        }

        #endregion

        #region Reply tokens

        /// <summary>Writes COLMETADATA and one ROW per result row.</summary>
        private static void WriteResultSet(BinaryWriter w, StatementResult result)
        {
            w.Write((byte)0x81);
            w.Write((ushort)result.Columns.Count);
            foreach (Column column in result.Columns)
            {
                w.Write(0u);           // user type
                // Every column is flagged nullable and none as identity, while SQL Server reports
                // each column's real nullability and identity flags.
                w.Write((ushort)0x0001); // nullable
                switch (column.Type)
                {
                    case ColumnType.Int: w.Write(new byte[] { 0x26, 0x04 }); break;
                    // varbinary columns always go out as varbinary(max) PLP values because
                    // TableStore keeps no declared length; SQL Server sends varbinary(n) with a
                    // two-byte length prefix.
                    case ColumnType.Binary: w.Write(new byte[] { 0xA5, 0xFF, 0xFF }); break;
                }
                WriteBVarChar(w, column.Name);
            }
            foreach (object[] row in result.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    if (result.Columns[i].Type == ColumnType.Int)
                    {
                        w.Write((byte)(row[i] == null ? 0 : 4));
                        if (row[i] != null)
                        {
                            w.Write((int)row[i]);
                        }
                        continue;
                    }
                    byte[] data = (byte[])row[i];
                    if (data == null)
                    {
                        w.Write(ulong.MaxValue);
                        continue;
                    }
                    w.Write((ulong)data.Length);
                    if (data.Length > 0)
                    {
                        w.Write(data.Length);
                        w.Write(data);
                    }
                    w.Write(0);
                }
            }
        }

        /// <summary>Writes DONE (FD), DONEPROC (FE) or DONEINPROC (FF); a count sets DONE_COUNT.</summary>
        private static void WriteDone(BinaryWriter w, byte token, ushort status, ushort command, long? count)
        {
            w.Write(token);
            w.Write((ushort)(status | (count.HasValue ? 0x10 : 0)));
            w.Write(command);
            w.Write(count ?? 0L);
        }

        /// <summary>Writes an ERROR token (class 16) for the client's SqlException.</summary>
        private static void WriteError(BinaryWriter w, SqlErrorException error)
        {
            WriteToken(w, 0xAA, body =>
            {
                body.Write(error.Number);
                body.Write((byte)1);  // state
                // The class is 16 for every error, while SQL Server reports error 102 with class
                // 15.
                body.Write((byte)16); // class
                body.Write((ushort)error.Message.Length);
                body.Write(Encoding.Unicode.GetBytes(error.Message));
                WriteBVarChar(body, "SqlServerStub");
                WriteBVarChar(body, "");
                // The line is always 1 here, while SQL Server gives the line of the failing
                // statement.
                body.Write(1); // line number
            });
        }

        /// <summary>Writes a token with a 2-byte length prefix around the body.</summary>
        private static void WriteToken(BinaryWriter w, byte token, Action<BinaryWriter> writeBody)
        {
            var body = new BinaryWriter(new MemoryStream());
            writeBody(body);
            byte[] bytes = ((MemoryStream)body.BaseStream).ToArray();
            w.Write(token);
            w.Write((ushort)bytes.Length);
            w.Write(bytes);
        }

        private static void WriteBVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        #endregion

        #region Packets

        /// <summary>Reads one message, joining packets until the one with the last-packet bit.</summary>
        private static bool ReadMessage(Stream stream, out byte type, out byte[] message)
        {
            var data = new MemoryStream();
            var header = new byte[8];
            type = 0;
            message = null;
            while (true)
            {
                if (!ReadExactly(stream, header, 8))
                {
                    return false;
                }
                type = header[0];
                int length = (header[2] << 8) | header[3];
                var payload = new byte[length - 8];
                if (!ReadExactly(stream, payload, payload.Length))
                {
                    return false;
                }
                data.Write(payload, 0, payload.Length);
                if ((header[1] & 0x01) != 0)
                {
                    message = data.ToArray();
                    return true;
                }
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        /// <summary>Sends a reply as type-4 packets of at most PacketSize bytes.</summary>
        private static void WriteMessage(Stream stream, byte[] payload)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + size >= payload.Length;
                var packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = packetId++;
                Buffer.BlockCopy(payload, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            }
            while (offset < payload.Length);
            stream.Flush();
        }

        #endregion
    }
}
