// Stand-in for SQL Server, for running the library's SQL Server path on machines without one.
// It speaks just enough TDS (no TLS: the client connects with Encrypt=false) for Microsoft.Data.SqlClient
// and runs every statement that arrives on a SQLite database, with the parameters bound by name.
using System.Buffers.Binary;
using System.Data;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace LANDANIX.Module.Dashboard.SqlServerStandIn;

public sealed class TdsServer : IDisposable
{
    private const string ServerName = "SqlServerStandIn";
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

    private readonly TcpListener _listener;
    private readonly string _connectionString;

    /// <summary>
    /// Listens on 127.0.0.1:port (0 takes a free port) over the SQLite file databaseFile.
    /// </summary>
    public TdsServer(int port, string databaseFile)
    {
        _connectionString = new SqliteConnectionStringBuilder { DataSource = databaseFile }.ToString();
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = AcceptAsync();
    }

    public int Port { get; }

    public void Dispose() => _listener.Stop();

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return;
            }
            _ = Task.Run(() => ServeAsync(client));
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        using (var db = new SqliteConnection(_connectionString))
        {
            db.Open();
            var stream = client.GetStream();
            int packetSize = 4096;
            try
            {
                while (true)
                {
                    var (type, message) = await ReadMessageAsync(stream);
                    byte[] reply;
                    switch (type)
                    {
                        case 0x12:
                            reply = PreLoginReply();
                            break;
                        case 0x10:
                            packetSize = BinaryPrimitives.ReadInt32LittleEndian(message.AsSpan(8));
                            reply = LoginReply(packetSize);
                            break;
                        case 0x01:
                            int headers = BinaryPrimitives.ReadInt32LittleEndian(message);
                            reply = Run(db, () => (Encoding.Unicode.GetString(message, headers, message.Length - headers), new()));
                            break;
                        case 0x03:
                            reply = Run(db, () => ReadRpc(message));
                            break;
                        default:
                            // Any other message type is answered with this single DONE token,
                            // unlike SQL Server, which handles attention, transaction manager and
                            // other requests each in its own way.
                            reply = Done(0x20, 0);
                            break;
                    }
                    await WriteMessageAsync(stream, reply, packetSize);
                }
            }
            catch (Exception e) when (e is EndOfStreamException or IOException)
            {
            }
        }
    }

    private static async Task<(byte Type, byte[] Message)> ReadMessageAsync(NetworkStream stream)
    {
        var header = new byte[8];
        var message = new MemoryStream();
        while (true)
        {
            await stream.ReadExactlyAsync(header);
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            await stream.ReadExactlyAsync(body);
            message.Write(body);
            if ((header[1] & 0x01) != 0)
            {
                return (header[0], message.ToArray());
            }
        }
    }

    private static async Task WriteMessageAsync(NetworkStream stream, byte[] reply, int packetSize)
    {
        int chunk = packetSize - 8;
        byte packetId = 1;
        for (int offset = 0; offset == 0 || offset < reply.Length; offset += chunk)
        {
            int length = Math.Min(chunk, reply.Length - offset);
            var packet = new byte[length + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(offset + length >= reply.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[6] = packetId++;
            reply.AsSpan(offset, length).CopyTo(packet.AsSpan(8));
            await stream.WriteAsync(packet);
        }
    }

    private static byte[] PreLoginReply()
    {
        // VERSION (token 0) at offset 11, 6 bytes; ENCRYPTION (token 1) at 17, 1 byte: 0x02, not supported.
        return new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 1, 0, 0, 0x02 };
    }

    /// <summary>
    /// Every login gets this acknowledgment whatever user, password and database it names, and no
    /// database or language change is reported, unlike SQL Server, which checks the login and
    /// reports the current database and language.
    /// </summary>
    private static byte[] LoginReply(int packetSize)
    {
        var w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
        Token(w, 0xAD, b =>
        {
            b.Write((byte)1);
            b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarchar(b, ServerName);
            b.Write(new byte[] { 16, 0, 0, 1 });
        });
        Token(w, 0xE3, b =>
        {
            b.Write((byte)7);
            b.Write((byte)Collation.Length);
            b.Write(Collation);
            b.Write((byte)0);
        });
        Token(w, 0xE3, b =>
        {
            b.Write((byte)4);
            WriteBVarchar(b, packetSize.ToString(CultureInfo.InvariantCulture));
            WriteBVarchar(b, "4096");
        });
        WriteDone(w, 0x00, 0);
        return ((MemoryStream)w.BaseStream).ToArray();
    }

    /// <summary>
    /// Reads an sp_executesql RPC: the statement, the declarations, then the named parameters.
    /// </summary>
    private static (string Sql, List<(string Name, object Value)> Parameters) ReadRpc(byte[] message)
    {
        // Every RPC is read as sp_executesql, whatever procedure name or ID it carries, and its
        // option flags are skipped, unlike SQL Server, which runs the procedure named.
        int pos = BinaryPrimitives.ReadInt32LittleEndian(message);
        ushort nameLength = BinaryPrimitives.ReadUInt16LittleEndian(message.AsSpan(pos));
        pos += 2 + (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2;
        var values = new List<(string Name, object Value)>();
        while (pos < message.Length)
        {
            int length = message[pos++] * 2;
            string name = Encoding.Unicode.GetString(message, pos, length);
            pos += length + 1;
            values.Add((name, ReadValue(message, ref pos)));
        }
        return ((string)values[0].Value, values.Skip(2).ToList());
    }

    private static object ReadValue(byte[] m, ref int pos)
    {
        byte type = m[pos++];
        if (type == 0xE7)
        {
            ushort max = BinaryPrimitives.ReadUInt16LittleEndian(m.AsSpan(pos));
            pos += 2 + Collation.Length;
            if (max == 0xFFFF)
            {
                return ReadPlp(m, ref pos);
            }
            ushort length = BinaryPrimitives.ReadUInt16LittleEndian(m.AsSpan(pos));
            pos += 2;
            if (length == 0xFFFF)
            {
                return DBNull.Value;
            }
            pos += length;
            return Encoding.Unicode.GetString(m, pos - length, length);
        }
        pos++;
        int size = m[pos++];
        var data = m.AsSpan(pos, size);
        pos += size;
        if (size == 0)
        {
            return DBNull.Value;
        }
        // Only the few parameter types matched here are read; any other throws, and Run sends that
        // back as an error, whereas SQL Server accepts every TDS parameter type.
        return (type, size) switch
        {
            (0x26, 1) => (long)data[0],
            (0x26, 2) => BinaryPrimitives.ReadInt16LittleEndian(data),
            (0x26, 4) => BinaryPrimitives.ReadInt32LittleEndian(data),
            (0x26, 8) => BinaryPrimitives.ReadInt64LittleEndian(data),
            (0x6D, 4) => BinaryPrimitives.ReadSingleLittleEndian(data),
            (0x6D, 8) => BinaryPrimitives.ReadDoubleLittleEndian(data),
            (0x68, 1) => data[0] != 0,
            (0x6F, 8) => SqlEpoch.AddDays(BinaryPrimitives.ReadInt32LittleEndian(data))
                .AddTicks(BinaryPrimitives.ReadUInt32LittleEndian(data.Slice(4)) * TimeSpan.TicksPerSecond / 300),
            _ => throw new NotSupportedException($"parameter type 0x{type:X2} of {size} bytes is not supported")
        };
    }

    private static object ReadPlp(byte[] m, ref int pos)
    {
        ulong total = BinaryPrimitives.ReadUInt64LittleEndian(m.AsSpan(pos));
        pos += 8;
        if (total == ulong.MaxValue)
        {
            return DBNull.Value;
        }
        var text = new MemoryStream();
        int chunk;
        while ((chunk = BinaryPrimitives.ReadInt32LittleEndian(m.AsSpan(pos))) > 0)
        {
            text.Write(m, pos + 4, chunk);
            pos += 4 + chunk;
        }
        pos += 4;
        return Encoding.Unicode.GetString(text.ToArray());
    }

    /// <summary>
    /// Runs the statement on SQLite and answers with its result set, or with an ERROR token.
    /// </summary>
    private static byte[] Run(SqliteConnection db, Func<(string Sql, List<(string Name, object Value)> Parameters)> request)
    {
        var w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
        try
        {
            var (sql, parameters) = request();
            using var command = db.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
            {
                command.Parameters.AddWithValue(name, value);
            }
            // Only the first result set is sent, followed by a single final DONE, unlike SQL
            // Server, which returns every result set and a DONE for each statement.
            using var reader = command.ExecuteReader();
            if (reader.FieldCount == 0)
            {
                WriteDone(w, 0x10, Math.Max(reader.RecordsAffected, 0));
                return ((MemoryStream)w.BaseStream).ToArray();
            }
            var schema = reader.GetSchemaTable();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            var types = new char[reader.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                // Each column is reported as one of the five types from ColumnType, with the same
                // flags for every column, unlike SQL Server, which reports each column's own type
                // and flags.
                types[i] = ColumnType((bool)schema.Rows[i]["IsExpression"], Convert.ToString(schema.Rows[i]["DataTypeName"]), rows.Select(r => r[i]));
                w.Write(0);
                w.Write((ushort)0x0001);
                WriteTypeInfo(w, types[i]);
                WriteBVarchar(w, reader.GetName(i));
            }
            foreach (var row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < types.Length; i++)
                {
                    WriteValue(w, types[i], row[i]);
                }
            }
            WriteDone(w, 0x10, rows.Count);
        }
        catch (Exception e)
        {
            w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
            Token(w, 0xAA, b =>
            {
                // The error number is the SQLite error code, or 50000 for other failures, with
                // fixed state, class and line, unlike SQL Server, which gives its own error
                // numbers and positions.
                b.Write(e is SqliteException sqlite ? sqlite.SqliteErrorCode : 50000);
                b.Write((byte)1);
                b.Write((byte)16);
                b.Write((ushort)e.Message.Length);
                b.Write(Encoding.Unicode.GetBytes(e.Message));
                WriteBVarchar(b, ServerName);
                WriteBVarchar(b, "");
                b.Write(1);
            });
            WriteDone(w, 0x02, 0);
        }
        return ((MemoryStream)w.BaseStream).ToArray();
    }

    /// <summary>
    /// b bigint, f float, s nvarchar, d date, t datetime: from the declared type, or for an
    /// expression from its first non-null value.
    /// </summary>
    private static char ColumnType(bool expression, string? declared, IEnumerable<object> values)
    {
        if (expression)
        {
            return values.FirstOrDefault(v => v is not DBNull) switch { long => 'b', double => 'f', _ => 's' };
        }
        return declared?.ToUpperInvariant() switch
        {
            "INTEGER" => 'b',
            "REAL" => 'f',
            "DATE" => 'd',
            "DATETIME" => 't',
            _ => 's'
        };
    }

    private static void WriteTypeInfo(BinaryWriter w, char type)
    {
        switch (type)
        {
            case 'b': w.Write(new byte[] { 0x26, 8 }); break;
            case 'f': w.Write(new byte[] { 0x6D, 8 }); break;
            case 'd': w.Write((byte)0x28); break;
            case 't': w.Write(new byte[] { 0x6F, 8 }); break;
            default:
                w.Write((byte)0xE7);
                w.Write((ushort)8000);
                w.Write(Collation);
                break;
        }
    }

    private static void WriteValue(BinaryWriter w, char type, object value)
    {
        if (value is DBNull)
        {
            if (type == 's')
            {
                w.Write(ushort.MaxValue);
            }
            else
            {
                w.Write((byte)0);
            }
            return;
        }
        switch (type)
        {
            case 'b':
                w.Write((byte)8);
                w.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                break;
            case 'f':
                w.Write((byte)8);
                w.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                break;
            case 'd':
                int days = (ToDateTime(value).Date - DateTime.MinValue).Days;
                w.Write((byte)3);
                w.Write(new[] { (byte)days, (byte)(days >> 8), (byte)(days >> 16) });
                break;
            case 't':
                var time = ToDateTime(value);
                w.Write((byte)8);
                w.Write((time.Date - SqlEpoch).Days);
                w.Write((uint)Math.Round(time.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                break;
            default:
                var text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");
                w.Write((ushort)text.Length);
                w.Write(text);
                break;
        }
    }

    private static DateTime ToDateTime(object value)
    {
        return value as DateTime? ?? DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture)!, CultureInfo.InvariantCulture);
    }

    private static byte[] Done(ushort status, long count)
    {
        var w = new BinaryWriter(new MemoryStream());
        WriteDone(w, status, count);
        return ((MemoryStream)w.BaseStream).ToArray();
    }

    private static void WriteDone(BinaryWriter w, ushort status, long count)
    {
        w.Write((byte)0xFD);
        w.Write(status);
        w.Write((ushort)0xC1);
        w.Write(count);
    }

    private static void Token(BinaryWriter w, byte type, Action<BinaryWriter> body)
    {
        var content = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
        body(content);
        var bytes = ((MemoryStream)content.BaseStream).ToArray();
        w.Write(type);
        w.Write((ushort)bytes.Length);
        w.Write(bytes);
    }

    private static void WriteBVarchar(BinaryWriter w, string value)
    {
        w.Write((byte)value.Length);
        w.Write(Encoding.Unicode.GetBytes(value));
    }
}
