// Stand-in for SQL Server. A small TDS 7.4 listener on loopback that the real
// Microsoft.Data.SqlClient connects to (Encrypt=False: prelogin answers "encryption not supported").
// Each login opens the SQLite file named after its database; SQL batches, sp_executesql calls and
// transaction requests are carried out there, with only the T-SQL this project's own SQL and
// database scripts use rewritten for SQLite. Result columns are typed by their declared SQL type.
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Stubs;

public sealed class SqlServerStandIn(string dataDirectory)
{
    public string DatabasePath(string databaseName) => Path.Combine(dataDirectory, databaseName + ".db");

    /// <summary>Creates the database anew from a T-SQL script whose batches are separated by GO.</summary>
    public void CreateDatabase(string databaseName, string scriptPath)
    {
        Directory.CreateDirectory(dataDirectory);
        var path = DatabasePath(databaseName);
        foreach (var file in new[] { path, path + "-wal", path + "-shm" })
        {
            File.Delete(file);
        }
        using var connection = OpenDatabase(path);
        var script = Regex.Replace(File.ReadAllText(scriptPath), @"^\s*--.*$", "", RegexOptions.Multiline);
        foreach (var batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            TSql.Execute(connection, batch, [], _ => { });
        }
    }

    public async Task ListenAsync(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() =>
            {
                using var session = new TdsSession(this, client);
                try
                {
                    session.Run();
                }
                catch (Exception ex) when (ex is IOException or EndOfStreamException or SocketException or ObjectDisposedException)
                {
                }
            });
        }
    }

    internal static SqliteConnection OpenDatabase(string path)
    {
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false, DefaultTimeout = 30 }.ToString());
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "PRAGMA journal_mode=WAL; PRAGMA busy_timeout=30000;";
        command.ExecuteNonQuery();
        return connection;
    }
}

/// <summary>One client connection: reads TDS messages and answers them.</summary>
internal sealed class TdsSession(SqlServerStandIn server, TcpClient client) : IDisposable
{
    private const byte PRELOGIN = 0x12, LOGIN7 = 0x10, SQL_BATCH = 0x01, RPC = 0x03, TRANSACTION_MANAGER = 0x0E, ATTENTION = 0x06;
    private const ushort DONE_FINAL = 0x00, DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10, DONE_ATTN = 0x20;
    private static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    private readonly Stream _stream = client.GetStream();
    private SqliteConnection? _database;
    private int _packetSize = 4096;
    private long _transactionId;

    public void Run()
    {
        while (ReadMessage() is { } message)
        {
            var (type, payload) = message;
            var response = new TdsWriter();
            switch (type)
            {
                case PRELOGIN:
                    SendPrelogin();
                    continue;
                case LOGIN7:
                    Login(payload, response);
                    break;
                case SQL_BATCH:
                    Execute(Encoding.Unicode.GetString(payload.AsSpan(SkipAllHeaders(payload))), [], response, false);
                    break;
                case RPC:
                    Rpc(payload, response);
                    break;
                case TRANSACTION_MANAGER:
                    Transaction(payload, response);
                    break;
                // Each request is finished before the next message is read, so an attention only
                // gets its acknowledgment, while SQL Server would cancel the running request.
                case ATTENTION:
                    response.Done(0xFD, DONE_ATTN, 0);
                    break;
                default:
                    response.Error(50000, 16, $"Unsupported TDS message type {type}");
                    response.Done(0xFD, DONE_ERROR, 0);
                    break;
            }
            Send(response.ToArray());
        }
    }

    private (byte Type, byte[] Payload)? ReadMessage()
    {
        using var payload = new MemoryStream();
        var header = new byte[8];
        byte type;
        do
        {
            if (_stream.ReadAtLeast(header, 8, throwOnEndOfStream: false) < 8)
            {
                return null;
            }
            type = header[0];
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            _stream.ReadExactly(body);
            payload.Write(body);
        }
        while ((header[1] & 0x01) == 0);
        return (type, payload.ToArray());
    }

    private void Send(byte[] payload)
    {
        var max = _packetSize - 8;
        byte packetId = 1;
        for (var offset = 0; offset < payload.Length || offset == 0; offset += max)
        {
            var length = Math.Min(max, payload.Length - offset);
            var header = new byte[8];
            header[0] = 0x04;
            header[1] = (byte)(offset + length >= payload.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(2), (ushort)(length + 8));
            header[6] = packetId++;
            _stream.Write(header);
            _stream.Write(payload, offset, length);
            if (payload.Length == 0)
            {
                break;
            }
        }
        _stream.Flush();
    }

    private void SendPrelogin()
    {
        // VERSION, ENCRYPTION (0x02: not supported), INSTOPT, MARS (off), terminator.
        byte[][] options = [[16, 0, 0, 0, 0, 0], [0x02], [0x00], [0x00]];
        byte[] tokens = [0x00, 0x01, 0x02, 0x04];
        var data = new List<byte>();
        var offset = tokens.Length * 5 + 1;
        for (var i = 0; i < tokens.Length; i++)
        {
            data.AddRange([tokens[i], (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length]);
            offset += options[i].Length;
        }
        data.Add(0xFF);
        foreach (var option in options)
        {
            data.AddRange(option);
        }
        Send([.. data]);
    }

    private void Login(byte[] payload, TdsWriter response)
    {
        _packetSize = (int)BinaryPrimitives.ReadUInt32LittleEndian(payload.AsSpan(8));
        int databaseOffset = BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(68));
        int databaseLength = BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(70));
        var databaseName = Encoding.Unicode.GetString(payload, databaseOffset, databaseLength * 2);
        var path = server.DatabasePath(databaseName);
        // The login name and password are never read, so any credentials open an existing
        // database; SQL Server authenticates the login and, when no database is named, uses the
        // login's default database instead of failing.
        if (databaseName.Length == 0 || !File.Exists(path))
        {
            response.Error(4060, 11, $"Cannot open database \"{databaseName}\" requested by the login. The login failed.");
            response.Done(0xFD, DONE_ERROR, 0);
            return;
        }
        _database = SqlServerStandIn.OpenDatabase(path);

        response.EnvChange(1, TdsWriter.BVarChar(databaseName), TdsWriter.BVarChar("master"));
        response.EnvChange(7, [(byte)Collation.Length, .. Collation], [0]);
        response.EnvChange(4, TdsWriter.BVarChar(_packetSize.ToString(CultureInfo.InvariantCulture)), TdsWriter.BVarChar("4096"));
        var loginAck = new TdsWriter();
        loginAck.Byte(1);
        loginAck.Bytes([0x74, 0x00, 0x00, 0x04]);
        loginAck.Bytes(TdsWriter.BVarChar("Stand-in SQL Server"));
        loginAck.Bytes([16, 0, 0, 0]);
        response.Byte(0xAD);
        response.UShort((ushort)loginAck.Length);
        response.Bytes(loginAck.ToArray());
        response.Done(0xFD, DONE_FINAL, 0);
    }

    private static int SkipAllHeaders(byte[] payload) => (int)BinaryPrimitives.ReadUInt32LittleEndian(payload);

    private void Rpc(byte[] payload, TdsWriter response)
    {
        var reader = new TdsReader(payload, SkipAllHeaders(payload));
        var nameLength = reader.UShort();
        var procedure = nameLength == 0xFFFF ? (reader.UShort() == 10 ? "sp_executesql" : "?") : reader.Chars(nameLength);
        reader.UShort();
        // Only sp_executesql is run, whether it is named or sent as procedure id 10; SQL Server
        // accepts any stored procedure and the other special procedure ids.
        if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            response.Error(2812, 16, $"Could not find stored procedure '{procedure}'.");
            response.Done(0xFE, DONE_ERROR, 0);
            return;
        }

        var values = new List<(string Name, object? Value)>();
        while (!reader.AtEnd)
        {
            var name = reader.Chars(reader.Byte());
            reader.Byte();
            values.Add((name, reader.TypedValue()));
        }
        var parameters = values.Skip(2).ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);
        Execute((string)values[0].Value!, parameters, response, true);
    }

    private void Execute(string sql, Dictionary<string, object?> parameters, TdsWriter response, bool inProcedure)
    {
        var doneToken = inProcedure ? (byte)0xFF : (byte)0xFD;
        try
        {
            TSql.Execute(_database!, sql, parameters, result =>
            {
                if (result.Columns != null)
                {
                    response.Rows(result.Columns, result.Rows!);
                }
                response.Done(doneToken, DONE_MORE | DONE_COUNT, result.Count);
            });
        }
        catch (Exception ex) when (ex is SqliteException or FormatException or InvalidOperationException or ArgumentException)
        {
            // Every failure is reported as error 50000 with the SQLite message, so a caller that
            // checks SqlException.Number sees none of SQL Server's own numbers, such as 2627 for a
            // duplicate key.
            response.Error(50000, 16, ex.Message);
            if (inProcedure)
            {
                response.Done(0xFF, DONE_ERROR, 0);
            }
            else
            {
                response.Done(0xFD, DONE_ERROR, 0);
                return;
            }
        }
        if (inProcedure)
        {
            response.Byte(0x79);
            response.Int(0);
            response.Done(0xFE, DONE_FINAL, 0);
        }
        else
        {
            response.Done(0xFD, DONE_FINAL, 0);
        }
    }

    private void Transaction(byte[] payload, TdsWriter response)
    {
        var requestType = BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(SkipAllHeaders(payload)));
        var descriptor = new byte[9];
        descriptor[0] = 8;
        // Only begin, commit and rollback are handled, and the isolation level and name sent with
        // a begin are ignored, so every transaction has SQLite's serializable behavior rather than
        // the level SQL Server would apply.
        switch (requestType)
        {
            case 5:
                TSql.Execute(_database!, "BEGIN", [], _ => { });
                BinaryPrimitives.WriteInt64LittleEndian(descriptor.AsSpan(1), ++_transactionId);
                response.EnvChange(8, descriptor, [0]);
                break;
            case 7:
            case 8:
                BinaryPrimitives.WriteInt64LittleEndian(descriptor.AsSpan(1), _transactionId);
                try
                {
                    // A failed statement may already have ended the SQLite transaction; a rollback
                    // then has nothing left to undo.
                    if (requestType == 7 || SQLitePCL.raw.sqlite3_get_autocommit(_database!.Handle) == 0)
                    {
                        TSql.Execute(_database!, requestType == 7 ? "COMMIT" : "ROLLBACK", [], _ => { });
                    }
                }
                catch (SqliteException ex)
                {
                    response.Error(3902, 16, ex.Message);
                    response.Done(0xFD, DONE_ERROR, 0);
                    return;
                }
                response.EnvChange((byte)(requestType == 7 ? 9 : 10), [0], descriptor);
                break;
            default:
                response.Error(50000, 16, $"Unsupported transaction request {requestType}");
                response.Done(0xFD, DONE_ERROR, 0);
                return;
        }
        response.Done(0xFD, DONE_FINAL, 0);
    }

    public void Dispose()
    {
        _database?.Dispose();
        client.Dispose();
    }
}

/// <summary>Reads RPC parameters: names, TYPE_INFO and values.</summary>
internal sealed class TdsReader(byte[] data, int position)
{
    private int _position = position;

    public bool AtEnd => _position >= data.Length;

    public byte Byte() => data[_position++];

    public ushort UShort() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));

    public string Chars(int count) => Encoding.Unicode.GetString(Take(count * 2));

    private ReadOnlySpan<byte> Take(int count)
    {
        var span = data.AsSpan(_position, count);
        _position += count;
        return span;
    }

    /// <summary>Reads one value of the types SqlClient sends for this project's parameters: int, bit, datetime and nvarchar.</summary>
    public object? TypedValue()
    {
        var type = Byte();
        switch (type)
        {
            case 0x26: // INTN
                Byte();
                return Byte() switch
                {
                    0 => null,
                    1 => (long)Byte(),
                    2 => (long)BinaryPrimitives.ReadInt16LittleEndian(Take(2)),
                    4 => (long)BinaryPrimitives.ReadInt32LittleEndian(Take(4)),
                    _ => BinaryPrimitives.ReadInt64LittleEndian(Take(8)),
                };
            case 0x68: // BITN
                Byte();
                return Byte() == 0 ? null : Byte() != 0;
            case 0x6F: // DATETIMN
                Byte();
                if (Byte() == 0)
                {
                    return null;
                }
                var date = new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(Take(4)));
                return date.AddTicks(BinaryPrimitives.ReadUInt32LittleEndian(Take(4)) * 100000L / 3);
            case 0xE7: // NVARCHAR
            {
                var maxLength = UShort();
                Take(5);
                var bytes = maxLength == 0xFFFF ? ReadPlp() : ReadUShortLengthBytes();
                return bytes == null ? null : Encoding.Unicode.GetString(bytes);
            }
            default:
                throw new InvalidOperationException($"Unsupported parameter type 0x{type:X2}");
        }
    }

    private byte[]? ReadUShortLengthBytes()
    {
        var length = UShort();
        return length == 0xFFFF ? null : Take(length).ToArray();
    }

    private byte[]? ReadPlp()
    {
        var total = BinaryPrimitives.ReadUInt64LittleEndian(Take(8));
        if (total == ulong.MaxValue)
        {
            return null;
        }
        using var bytes = new MemoryStream();
        for (var chunk = BinaryPrimitives.ReadInt32LittleEndian(Take(4)); chunk > 0; chunk = BinaryPrimitives.ReadInt32LittleEndian(Take(4)))
        {
            bytes.Write(Take(chunk));
        }
        return bytes.ToArray();
    }
}

internal enum ColumnType { Int, Bit, DateTime2, NVarChar }

internal sealed record StatementResult((string Name, ColumnType Type)[]? Columns, List<object?[]>? Rows, long Count);

/// <summary>Writes response tokens.</summary>
internal sealed class TdsWriter
{
    private readonly MemoryStream _buffer = new();

    public long Length => _buffer.Length;

    public byte[] ToArray() => _buffer.ToArray();

    public void Byte(byte value) => _buffer.WriteByte(value);

    public void Bytes(byte[] value) => _buffer.Write(value);

    public void UShort(ushort value) => Bytes(BitConverter.GetBytes(value));

    public void Int(int value) => Bytes(BitConverter.GetBytes(value));

    public static byte[] BVarChar(string value) => [(byte)value.Length, .. Encoding.Unicode.GetBytes(value)];

    private static byte[] UsVarChar(string value) => [.. BitConverter.GetBytes((ushort)value.Length), .. Encoding.Unicode.GetBytes(value)];

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        Byte(0xE3);
        UShort((ushort)(1 + newValue.Length + oldValue.Length));
        Byte(type);
        Bytes(newValue);
        Bytes(oldValue);
    }

    public void Done(byte token, ushort status, long count)
    {
        Byte(token);
        UShort(status);
        UShort(0xC1);
        Bytes(BitConverter.GetBytes(count));
    }

    public void Error(int number, byte severity, string message)
    {
        var body = new List<byte>();
        body.AddRange(BitConverter.GetBytes(number));
        body.Add(1);
        body.Add(severity);
        body.AddRange(UsVarChar(message.Length > 4000 ? message[..4000] : message));
        body.AddRange(BVarChar("stand-in"));
        body.AddRange(BVarChar(""));
        body.AddRange(BitConverter.GetBytes(1));
        Byte(0xAA);
        UShort((ushort)body.Count);
        Bytes([.. body]);
    }

    public void Rows((string Name, ColumnType Type)[] columns, List<object?[]> rows)
    {
        Byte(0x81);
        UShort((ushort)columns.Length);
        foreach (var (name, type) in columns)
        {
            Int(0);
            UShort(0x0001);
            switch (type)
            {
                case ColumnType.Int: Bytes([0x26, 4]); break;
                case ColumnType.Bit: Bytes([0x68, 1]); break;
                case ColumnType.DateTime2: Bytes([0x2A, 7]); break;
                default: Bytes([0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34]); break;
            }
            Bytes(BVarChar(name));
        }
        foreach (var row in rows)
        {
            Byte(0xD1);
            for (var i = 0; i < columns.Length; i++)
            {
                Value(columns[i].Type, row[i]);
            }
        }
    }

    private void Value(ColumnType type, object? value)
    {
        if (value is null or DBNull)
        {
            if (type == ColumnType.NVarChar)
            {
                Bytes(BitConverter.GetBytes(ulong.MaxValue));
            }
            else
            {
                Byte(0);
            }
            return;
        }
        switch (type)
        {
            case ColumnType.Int:
                Byte(4);
                Int(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                break;
            case ColumnType.Bit:
                Bytes([1, (byte)(Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0 ? 1 : 0)]);
                break;
            case ColumnType.DateTime2:
                var dateTime = DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture)!, CultureInfo.InvariantCulture);
                Byte(8);
                Bytes(BitConverter.GetBytes(dateTime.TimeOfDay.Ticks)[..5]);
                Bytes(BitConverter.GetBytes((dateTime.Date - DateTime.MinValue).Days)[..3]);
                break;
            default:
                var text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)!);
                Bytes(BitConverter.GetBytes((ulong)text.Length));
                if (text.Length > 0)
                {
                    Int(text.Length);
                    Bytes(text);
                }
                Int(0);
                break;
        }
    }
}

/// <summary>Rewrites the T-SQL this project uses for SQLite and runs it statement by statement.</summary>
internal static class TSql
{
    private const string UTC_NOW = "strftime('%Y-%m-%d %H:%M:%f','now')";

    private static readonly Regex IfExists = new(
        @"^\s*IF\s+(?<not>NOT\s+)?EXISTS\s*\((?<condition>.*?)\)\s*BEGIN\b(?<then>.*?)\bEND\b\s*(ELSE\s+BEGIN\b(?<else>.*?)\bEND\b)?(?<rest>.*)$",
        RegexOptions.Singleline | RegexOptions.IgnoreCase);

    /// <summary>
    /// Lock hints are dropped without replacement: SQLite lets only one writer at a time work on
    /// the database, so UPDLOCK, ROWLOCK or READPAST give none of the row locking or skipping they
    /// give on SQL Server; declared NVARCHAR lengths are kept but not enforced, so an over-long
    /// value is stored where SQL Server would raise a truncation error.
    /// </summary>
    private static readonly (Regex Pattern, string Replacement)[] Rewrites =
    [
        (new(@"\bWITH\s*\(\s*(ROWLOCK|UPDLOCK|HOLDLOCK|NOLOCK|READPAST|TABLOCK)(\s*,\s*(ROWLOCK|UPDLOCK|HOLDLOCK|NOLOCK|READPAST|TABLOCK))*\s*\)", RegexOptions.IgnoreCase), ""),
        (new(@"\bOFFSET\s+(@\w+|\d+)\s+ROWS\s+FETCH\s+NEXT\s+(@\w+|\d+)\s+ROWS\s+ONLY\b", RegexOptions.IgnoreCase), "LIMIT $2 OFFSET $1"),
        (new(@"\bDATEADD\s*\(\s*minute\s*,\s*(@\w+|-?\d+)\s*,\s*GETUTCDATE\(\)\s*\)", RegexOptions.IgnoreCase), $"strftime('%Y-%m-%d %H:%M:%f','now',($1) || ' minutes')"),
        (new(@"\bGETUTCDATE\(\)", RegexOptions.IgnoreCase), $"({UTC_NOW})"),
        (new(@"\bSCOPE_IDENTITY\(\)", RegexOptions.IgnoreCase), "last_insert_rowid()"),
        (new(@"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)(\s+NOT\s+NULL)?\s+PRIMARY\s+KEY\b", RegexOptions.IgnoreCase), "INTEGER PRIMARY KEY AUTOINCREMENT"),
        (new(@"\bNVARCHAR\s*\(\s*MAX\s*\)", RegexOptions.IgnoreCase), "NVARCHAR"),
        (new(@"\bN'"), "'"),
    ];

    private static readonly Regex Top = new(@"\bSELECT\s+TOP\s*(\(\s*(?<n>@\w+|\d+)\s*\)|(?<n>\d+))", RegexOptions.IgnoreCase);

    public static void Execute(SqliteConnection connection, string batch, Dictionary<string, object?> parameters, Action<StatementResult> onResult)
    {
        // Only the IF [NOT] EXISTS (...) BEGIN ... END [ELSE BEGIN ... END] form of T-SQL control
        // flow is understood; any other IF, WHILE or DECLARE reaches SQLite unchanged.
        var match = IfExists.Match(batch);
        if (match.Success)
        {
            var exists = Convert.ToInt64(Run(connection, $"SELECT EXISTS ({match.Groups["condition"].Value})", parameters).Rows![0][0]) == 1;
            var branch = exists != match.Groups["not"].Success ? match.Groups["then"].Value : match.Groups["else"].Value;
            Execute(connection, branch, parameters, onResult);
            Execute(connection, match.Groups["rest"].Value, parameters, onResult);
            return;
        }
        // Statements are split only at semicolons outside quotes, so, unlike SQL Server, a batch
        // must separate its statements with semicolons.
        foreach (var statement in Split(batch))
        {
            onResult(Run(connection, statement, parameters));
        }
    }

    private static IEnumerable<string> Split(string batch)
    {
        var start = 0;
        var quoted = false;
        for (var i = 0; i <= batch.Length; i++)
        {
            if (i < batch.Length && batch[i] == '\'')
            {
                quoted = !quoted;
            }
            if (i == batch.Length || (batch[i] == ';' && !quoted))
            {
                var statement = batch[start..i].Trim();
                if (statement.Length > 0)
                {
                    yield return statement;
                }
                start = i + 1;
            }
        }
    }

    public static string Translate(string sql)
    {
        foreach (var (pattern, replacement) in Rewrites)
        {
            sql = pattern.Replace(sql, replacement);
        }
        for (var match = Top.Match(sql); match.Success; match = Top.Match(sql))
        {
            var limit = match.Groups["n"].Value;
            var end = EndOfSelect(sql, match.Index + match.Length);
            sql = sql[..match.Index] + "SELECT" + sql[(match.Index + match.Length)..end] + $" LIMIT {limit}" + sql[end..];
        }
        return sql;
    }

    private static int EndOfSelect(string sql, int from)
    {
        var depth = 0;
        var quoted = false;
        for (var i = from; i < sql.Length; i++)
        {
            switch (sql[i])
            {
                case '\'': quoted = !quoted; break;
                case '(' when !quoted: depth++; break;
                case ')' when !quoted:
                    if (depth-- == 0)
                    {
                        return i;
                    }
                    break;
            }
        }
        return sql.TrimEnd().Length;
    }

    private static StatementResult Run(SqliteConnection connection, string sql, Dictionary<string, object?> parameters)
    {
        using var command = connection.CreateCommand();
        command.CommandText = Translate(sql);
        foreach (var (name, value) in parameters)
        {
            if (Regex.IsMatch(command.CommandText, Regex.Escape(name) + @"\b", RegexOptions.IgnoreCase))
            {
                command.Parameters.AddWithValue(name, ToSqlite(value));
            }
        }
        using var reader = command.ExecuteReader();
        if (reader.FieldCount == 0)
        {
            return new StatementResult(null, null, Math.Max(reader.RecordsAffected, 0));
        }
        var columns = new (string Name, ColumnType Type)[reader.FieldCount];
        for (var i = 0; i < columns.Length; i++)
        {
            columns[i] = (reader.GetName(i), Map(reader.GetDataTypeName(i)));
        }
        var rows = new List<object?[]>();
        while (reader.Read())
        {
            var row = new object?[reader.FieldCount];
            reader.GetValues(row!);
            rows.Add(row);
        }
        return new StatementResult(columns, rows, rows.Count);
    }

    /// <summary>
    /// Only four column types exist here: a BIGINT column is sent as int and a REAL, FLOAT or
    /// DECIMAL result as nvarchar text, where SQL Server would send each in its own type.
    /// </summary>
    private static ColumnType Map(string declaredType)
    {
        var type = declaredType.ToUpperInvariant();
        if (type.StartsWith("BIT")) return ColumnType.Bit;
        if (type.Contains("INT")) return ColumnType.Int;
        if (type.Contains("DATE") || type.Contains("TIME")) return ColumnType.DateTime2;
        return ColumnType.NVarChar;
    }

    private static object ToSqlite(object? value) => value switch
    {
        null => DBNull.Value,
        bool b => b ? 1L : 0L,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture),
        _ => value,
    };
}
