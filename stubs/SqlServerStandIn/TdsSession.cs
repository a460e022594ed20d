// SQL Server stand-in (not SQL Server): one client connection speaking TDS 7.x (MS-TDS):
// PRELOGIN without encryption, LOGIN7, SQL batches, sp_executesql RPCs, transaction
// manager requests and attentions. Statements run on this connection's own PostgreSQL
// connection, in the schema of the current database.
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

public sealed class TdsSession
{
    private const byte Batch = 1, Rpc = 3, Reply = 4, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
    private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS
    private static readonly Encoding Ucs2 = Encoding.Unicode;
    private static long nextTransaction;

    private readonly TcpClient client;
    private readonly NetworkStream net;
    private readonly Settings settings;
    private NpgsqlConnection pg;
    private int packetSize = 4096;
    private string loginDatabase = "master", database = "master";
    private long transaction;

    public TdsSession(TcpClient client, Settings settings)
    {
        this.client = client;
        this.settings = settings;
        net = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (ReadMessage(out byte type, out byte status, out byte[] payload))
            {
                var reader = new BinaryReader(new MemoryStream(payload), Ucs2);
                var w = new TokenWriter();
                if ((status & 0x18) != 0) ResetConnection(w, (status & 0x10) != 0);
                switch (type)
                {
                    case PreLogin: SendPreLogin(); continue;
                    case Login7: if (!Login(reader, w)) { Send(w); return; } break;
                    case Batch: SkipAllHeaders(reader); RunBatch(Ucs2.GetString(payload, (int)reader.BaseStream.Position, payload.Length - (int)reader.BaseStream.Position), null, w, false); break;
                    case Rpc: SkipAllHeaders(reader); RunRpc(reader, w); break;
                    case TransactionManager: SkipAllHeaders(reader); RunTransactionRequest(reader, w); break;
                    case Attention: w.Done(0xFD, DoneAttention, 0, 0); break;
                    default: w.Error(50000, 16, $"TDS message type {type} is not served by this stand-in."); w.Done(0xFD, DoneError, 0, 0); break;
                }
                Send(w);
            }
        }
        catch (Exception e)
        {
            // a session that fails ends its connection, not the stand-in
            if (e is not (IOException or SocketException or EndOfStreamException)) Console.WriteLine("session ended: " + e.Message);
        }
        finally
        {
            pg?.Dispose();
            client.Dispose();
        }
    }

    #region packets

    private bool ReadMessage(out byte type, out byte status, out byte[] payload)
    {
        var body = new MemoryStream();
        type = status = 0;
        byte[] header = new byte[8];
        bool first = true;
        while (true)
        {
            if (!ReadExactly(header)) { payload = null; return false; }
            if (first) { type = header[0]; status = header[1]; first = false; }
            byte[] data = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadExactly(data)) { payload = null; return false; }
            body.Write(data);
            if ((header[1] & 0x01) != 0) break;
        }
        payload = body.ToArray();
        return true;
    }

    private bool ReadExactly(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = net.Read(buffer, read, buffer.Length - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    private void Send(TokenWriter w) => SendPackets(w.ToArray());

    private void SendPackets(byte[] data)
    {
        int max = packetSize - 8, offset = 0;
        byte id = 1;
        do
        {
            int len = Math.Min(max, data.Length - offset);
            bool last = offset + len >= data.Length;
            byte[] packet = new byte[len + 8];
            packet[0] = Reply;
            packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)((len + 8) >> 8);
            packet[3] = (byte)(len + 8);
            packet[6] = id++;
            Array.Copy(data, offset, packet, 8, len);
            net.Write(packet);
            offset += len;
        } while (offset < data.Length);
    }

    private static void SkipAllHeaders(BinaryReader r)
    {
        int total = r.ReadInt32();
        r.BaseStream.Position += total - 4;
    }

    #endregion

    #region login

    private void SendPreLogin()
    {
        // VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID, MARS
        byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        var data = new MemoryStream();
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            data.Write(new[] { (byte)i, (byte)(offset >> 8), (byte)offset, (byte)0, (byte)options[i].Length });
            offset += options[i].Length;
        }
        data.WriteByte(0xFF);
        foreach (byte[] o in options) data.Write(o);
        SendPackets(data.ToArray());
    }

    private bool Login(BinaryReader r, TokenWriter w)
    {
        byte[] login = ((MemoryStream)r.BaseStream).ToArray();
        uint tdsVersion = BitConverter.ToUInt32(login, 4);
        packetSize = Math.Clamp(BitConverter.ToInt32(login, 8), 512, 32767);
        string Field(int at) => Ucs2.GetString(login, BitConverter.ToUInt16(login, at), BitConverter.ToUInt16(login, at + 2) * 2);
        string user = Field(40), database = Field(68);
        byte[] pwd = new byte[BitConverter.ToUInt16(login, 46) * 2];
        Array.Copy(login, BitConverter.ToUInt16(login, 44), pwd, 0, pwd.Length);
        for (int i = 0; i < pwd.Length; i++)
        {
            int b = pwd[i] ^ 0xA5;
            pwd[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
        }
        // Only the one login and password given in the settings are accepted, unlike SQL Server,
        // which checks its own list of logins.
        if (user != settings.Login || Ucs2.GetString(pwd) != settings.Password)
        {
            w.Error(18456, 14, $"Login failed for user '{user}'.");
            w.Done(0xFD, DoneError, 0, 0);
            return false;
        }

        pg = new NpgsqlConnection(settings.Postgres);
        pg.Open();
        // An empty database name falls back to master, unlike SQL Server, which uses the login's
        // default database.
        if (database.Length == 0) database = "master";
        if (!DatabaseExists(database))
        {
            w.Error(4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
            w.Error(18456, 14, $"Login failed for user '{user}'.");
            w.Done(0xFD, DoneError, 0, 0);
            return false;
        }
        loginDatabase = database;
        UseDatabase(database, w);
        w.EnvChange(7, Collation, Array.Empty<byte>());
        w.EnvChange(2, "us_english", "");
        w.EnvChange(4, packetSize.ToString(), "4096");
        w.LoginAck(tdsVersion);
        w.Done(0xFD, 0, 0, 0);
        return true;
    }

    /// <summary>
    /// The reset here only rolls back an open transaction (unless told to keep it) and returns to
    /// the login database. SQL Server's reset also clears SET options and other session state,
    /// which this stub leaves as they are.
    /// </summary>
    private void ResetConnection(TokenWriter w, bool keepTransaction)
    {
        if (!keepTransaction && transaction != 0)
        {
            Execute("ROLLBACK");
            transaction = 0;
        }
        w.EnvChange(18, Array.Empty<byte>(), Array.Empty<byte>());
        if (database != loginDatabase) UseDatabase(loginDatabase, w);
    }

    #endregion

    #region databases

    private static string Schema(string database) => "\"" + database.ToLowerInvariant().Replace("\"", "") + "\"";

    private bool DatabaseExists(string database)
    {
        using var cmd = new NpgsqlCommand("SELECT count(*) FROM information_schema.schemata WHERE schema_name = @name", pg);
        cmd.Parameters.AddWithValue("name", database.ToLowerInvariant());
        return (long)cmd.ExecuteScalar() > 0;
    }

    private void UseDatabase(string name, TokenWriter w)
    {
        Execute($"SET search_path TO {Schema(name)}, public");
        w.EnvChange(1, name, database);
        database = name;
    }

    private void Execute(string sql)
    {
        using var cmd = new NpgsqlCommand(sql, pg);
        cmd.ExecuteNonQuery();
    }

    #endregion

    #region statements

    private void RunBatch(string sql, Dictionary<string, object> parameters, TokenWriter w, bool inProc)
    {
        byte doneToken = inProc ? (byte)0xFF : (byte)0xFD;
        List<List<Tok>> statements = TSqlTranslator.Split(sql);
        if (statements.Count == 0 && !inProc) w.Done(0xFD, 0, 0, 0);
        for (int s = 0; s < statements.Count; s++)
        {
            ushort more = s < statements.Count - 1 || inProc ? DoneMore : (ushort)0;
            try
            {
                Statement st = TSqlTranslator.Translate(statements[s]);
                switch (st.Kind)
                {
                    case StatementKind.Use:
                        if (!DatabaseExists(st.Database)) throw new TdsError(911, $"Database '{st.Database}' does not exist. Make sure that the name is entered correctly.");
                        UseDatabase(st.Database, w);
                        w.Done(doneToken, more, 0, 0);
                        break;
                    case StatementKind.CreateDatabase:
                        if (DatabaseExists(st.Database)) throw new TdsError(1801, $"Database '{st.Database}' already exists. Choose a different database name.");
                        Execute("CREATE SCHEMA " + Schema(st.Database));
                        w.Done(doneToken, more, 0, 0);
                        break;
                    case StatementKind.DropDatabase:
                        if (!DatabaseExists(st.Database)) throw new TdsError(3701, $"Cannot drop the database '{st.Database}', because it does not exist or you do not have permission.");
                        Execute($"DROP SCHEMA {Schema(st.Database)} CASCADE");
                        w.Done(doneToken, more, 0, 0);
                        break;
                    case StatementKind.NoOp:
                        w.Done(doneToken, more, 0, 0);
                        break;
                    default:
                        RunStatement(st, parameters, w, doneToken, more);
                        break;
                }
            }
            catch (Exception e) when (e is PostgresException or TdsError or NpgsqlException)
            {
                (int number, string message) = e switch
                {
                    TdsError t => (t.Number, t.Message),
                    PostgresException { SqlState: "42P01" } p => (208, "Invalid object name: " + p.MessageText),
                    PostgresException { SqlState: "42703" } p => (207, "Invalid column name: " + p.MessageText),
                    PostgresException { SqlState: "23505" } p => (2627, "Violation of UNIQUE KEY constraint: " + p.MessageText),
                    PostgresException p => (50000, p.MessageText),
                    _ => (50000, e.Message),
                };
                Console.WriteLine($"error {number}: {message}");
                w.Error(number, 16, message);
                w.Done(doneToken, (ushort)(DoneError | (inProc ? DoneMore : 0)), 0, 0);
                // The rest of the batch is skipped after any error, unlike SQL Server, which by
                // default carries on after statement-level errors such as a constraint violation.
                return;
            }
        }
    }

    private void RunStatement(Statement st, Dictionary<string, object> parameters, TokenWriter w, byte doneToken, ushort more)
    {
        using var cmd = new NpgsqlCommand(st.Text, pg);
        foreach (string name in st.Parameters)
        {
            if (parameters == null || !parameters.TryGetValue(name, out object value))
                throw new TdsError(137, $"Must declare the scalar variable \"@{name}\".");
            var p = new NpgsqlParameter(name, value ?? DBNull.Value);
            if (value is string or null) p.NpgsqlDbType = NpgsqlDbType.Unknown;
            cmd.Parameters.Add(p);
        }
        using NpgsqlDataReader rd = cmd.ExecuteReader();
        ushort curCmd = st.Verb switch { "select" => 0xC1, "insert" => 0xC3, "delete" => 0xC4, "update" => 0xC5, _ => 0 };
        if (rd.FieldCount > 0)
        {
            long rows = w.ResultSet(rd);
            w.Done(doneToken, (ushort)(more | DoneCount), curCmd, rows);
        }
        else
        {
            w.Done(doneToken, (ushort)(more | (curCmd != 0 ? DoneCount : 0)), curCmd, Math.Max(rd.RecordsAffected, 0));
        }
    }

    private void RunRpc(BinaryReader r, TokenWriter w)
    {
        ushort nameLength = r.ReadUInt16();
        string proc = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Ucs2.GetString(r.ReadBytes(nameLength * 2));
        r.ReadUInt16(); // option flags
        var values = new List<(string Name, object Value)>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = Ucs2.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte(); // status flags
            values.Add((name.TrimStart('@').ToLowerInvariant(), TdsValues.Read(r)));
        }
        // Only sp_executesql is run, whether it is named or given by procedure id 10. SQL Server
        // also runs sp_prepexec and the other procedures, which get error 2812 here.
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
        {
            w.Error(2812, 16, $"Could not find stored procedure '{proc}'.");
            w.Done(0xFE, DoneError, 0, 0);
            return;
        }
        // The second argument, the list of parameter declarations, is skipped, so declared types
        // are not applied. SQL Server converts each value to its declared type.
        var parameters = values.Skip(2).ToDictionary(v => v.Name, v => v.Value);
        RunBatch((string)values[0].Value, parameters, w, true);
        w.ReturnStatus(0);
        w.Done(0xFE, 0, 0, 0);
    }

    private void RunTransactionRequest(BinaryReader r, TokenWriter w)
    {
        ushort request = r.ReadUInt16();
        byte[] current = BitConverter.GetBytes(transaction);
        bool beginAgain = false;
        switch (request)
        {
            case 5: // begin
                // The isolation level and name that follow a begin request are not read, so the
                // transaction runs at PostgreSQL's default level, unlike SQL Server, which applies
                // the requested level.
                Begin(w);
                break;
            case 7: // commit
            case 8: // rollback
                r.ReadBytes(r.ReadByte() * 2);
                beginAgain = r.BaseStream.Position < r.BaseStream.Length && (r.ReadByte() & 0x01) != 0;
                Execute(request == 7 ? "COMMIT" : "ROLLBACK");
                transaction = 0;
                w.EnvChange((byte)(request == 7 ? 9 : 10), Array.Empty<byte>(), current);
                if (beginAgain) Begin(w);
                break;
            default:
                w.Error(50000, 16, $"Transaction manager request {request} is not served by this stand-in.");
                w.Done(0xFD, DoneError, 0, 0);
                return;
        }
        w.Done(0xFD, 0, 0, 0);
    }

    private void Begin(TokenWriter w)
    {
        Execute("BEGIN");
        transaction = Interlocked.Increment(ref nextTransaction);
        w.EnvChange(8, BitConverter.GetBytes(transaction), Array.Empty<byte>());
    }

    #endregion
}

public sealed class TdsError(int number, string message) : Exception(message)
{
    public int Number { get; } = number;
}
