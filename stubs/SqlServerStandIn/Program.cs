// SqlServerStandIn: a stand-in for Microsoft SQL Server, TDS to PostgreSQL.
// It listens on 127.0.0.1 for TDS 7.4 (the SQL Server wire protocol, as the MS-TDS specification describes it),
// as sent by Mono's System.Data.SqlClient and LINQ to SQL, translates the T-SQL forms the site sends and hands
// every statement to PostgreSQL, which holds the data and does the work.
//
// Start: dotnet SqlServerStandIn.dll <listenPort> <pgHost> <pgPort>
//   e.g. dotnet stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll 14330 127.0.0.1 55432
// The login's database, user name and password open that PostgreSQL database as that role.
//
// Translated here: [name] brackets, N'..' strings, with(nolock), TOP n / TOP (n) (as LIMIT), convert(type, x[, 103]),
// count(..) (int, as in T-SQL), datediff(minute, ..) (the part becomes a string), @name parameters of sp_executesql
// (strings go untyped, so PostgreSQL converts them to the type their place needs, as SQL Server does), and procedure calls:
// RPC by name (CommandType.StoredProcedure), "exec name args" and a batch that starts with "name args" run as
// "select * from dbo.name(args)", named parameters in PostgreSQL's named notation ("name" => value).
// sp_configure, which starts the Excel upload's batches, answers with the error SQL Server gives when the login may
// not change server settings. LIKE goes as ILIKE: SQL Server's default collation compares without regard to case.
// What PostgreSQL is taught instead (text +, getdate(), datediff(minute), int/text and bit/int comparisons) is in
// db/00_compat.sql.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;
using NpgsqlTypes;

static class Program
{
    static async Task Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: SqlServerStandIn <listenPort> <pgHost> <pgPort>");
            Environment.Exit(2);
        }
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SqlServerStandIn: TDS on 127.0.0.1:" + args[0] + " -> PostgreSQL " + args[1] + ":" + args[2]);
        int spid = 50;
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            var session = new Session(client, args[1], int.Parse(args[2]), Interlocked.Increment(ref spid));
            _ = Task.Run(session.Run);
        }
    }
}

// One parameter value: what PostgreSQL gets for it.
class P
{
    public object V;
    public NpgsqlDbType T;
}

// One statement for PostgreSQL, or an error to answer with.
class Stmt
{
    public string Sql;
    public List<P> Ps = new List<P>();
    public int ErrNo, ErrClass;
    public string Err;
}

record Tok(char K, string S, bool Sp);

// The response being built: TDS tokens, sent in packets by Session.Send.
class W : MemoryStream
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    public long DonePos = -1;

    public void B(int v) => WriteByte((byte)v);
    public void U16(int v) { B(v); B(v >> 8); }
    public void I32(int v) { U16(v); U16(v >> 16); }
    public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
    public void Str(string s) => Write(Encoding.Unicode.GetBytes(s));
    public void BVar(string s) { B(s.Length); Str(s); }

    public void Env(int type, string nv, string ov) { B(0xE3); U16(3 + 2 * (nv.Length + ov.Length)); B(type); BVar(nv); BVar(ov); }
    public void EnvB(int type, byte[] nv, byte[] ov) { B(0xE3); U16(3 + nv.Length + ov.Length); B(type); B(nv.Length); Write(nv); B(ov.Length); Write(ov); }
    public void Done(int token, int status, int cmd, long count) { B(token); DonePos = Position; U16(status); U16(cmd); I64(count); }

    public void Error(int number, int cls, string msg)
    {
        if (msg.Length > 4000)
            msg = msg.Substring(0, 4000);
        const string server = "SqlServerStandIn";
        B(0xAA);
        U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + server.Length * 2 + 1 + 4);
        I32(number); B(1); B(cls);
        U16(msg.Length); Str(msg);
        BVar(server); BVar(""); I32(1);
    }
}

class Session
{
    readonly TcpClient client;
    readonly NetworkStream net;
    readonly string pgHost;
    readonly int pgPort, spid;
    NpgsqlConnection pg;
    int packetSize = 4096;
    byte packetId;
    long tranId;
    bool inTran;

    public Session(TcpClient client, string pgHost, int pgPort, int spid)
    {
        this.client = client;
        net = client.GetStream();
        this.pgHost = pgHost;
        this.pgPort = pgPort;
        this.spid = spid;
    }

    public async Task Run()
    {
        Task running = Task.CompletedTask;
        CancellationTokenSource cts = null;
        try
        {
            while (true)
            {
                var (type, status, data) = await Read();
                if (type == 6)
                {
                    // Attention: stop what runs, then acknowledge with DONE(ATTN).
                    cts?.Cancel();
                    await running;
                    var w = new W();
                    w.Done(0xFD, 0x20, 0, 0);
                    await Send(w);
                    continue;
                }
                await running;
                cts = new CancellationTokenSource();
                var token = cts.Token;
                if (type == 18 || type == 16)
                    await Handle(type, status, data, token);
                else
                    running = Task.Run(() => Handle(type, status, data, token));
            }
        }
        catch (Exception e)
        {
            if (!(e is EndOfStreamException || e is IOException || e is ObjectDisposedException || e is SocketException))
                Console.Error.WriteLine(e);
        }
        finally
        {
            cts?.Cancel();
            await running.ContinueWith(_ => { });
            pg?.Dispose();
            client.Dispose();
        }
    }

    async Task<(byte, byte, byte[])> Read()
    {
        var ms = new MemoryStream();
        var h = new byte[8];
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            await net.ReadExactlyAsync(h);
            if (first)
            {
                type = h[0];
                status = h[1];
            }
            var b = new byte[((h[2] << 8) | h[3]) - 8];
            await net.ReadExactlyAsync(b);
            ms.Write(b);
            if ((h[1] & 1) != 0)
                return (type, status, ms.ToArray());
        }
    }

    async Task Send(W w)
    {
        var buf = w.ToArray();
        var o = new MemoryStream();
        int max = packetSize - 8, off = 0;
        do
        {
            int n = Math.Min(max, buf.Length - off);
            o.Write(new byte[] { 4, (byte)(off + n >= buf.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), (byte)(spid >> 8), (byte)spid, ++packetId, 0 });
            o.Write(buf, off, n);
            off += n;
        } while (off < buf.Length);
        await net.WriteAsync(o.ToArray());
    }

    async Task Handle(byte type, byte status, byte[] d, CancellationToken ct)
    {
        var w = new W();
        try
        {
            // On a reset request this stub only rolls back an open transaction; SQL Server's reset
            // also clears the session's other state, such as temporary tables and SET options,
            // which here stay on the PostgreSQL connection.
            if ((status & 0x08) != 0 && inTran)
            {
                // Connection reset by the client's pool: an open transaction is rolled back.
                await Exec("rollback");
                inTran = false;
            }
            switch (type)
            {
                case 18:
                    PreLogin(w);
                    break;
                case 16:
                    if (!await Login(w, d))
                    {
                        await Send(w);
                        client.Close();
                        return;
                    }
                    break;
                case 1:
                    int skip = BitConverter.ToInt32(d, 0);
                    bool ok = await RunStatements(w, Tsql.Translate(Encoding.Unicode.GetString(d, skip, d.Length - skip), null), false, ct);
                    if (!ok)
                        w.Done(0xFD, 0x02, 0, 0);
                    else if (w.DonePos < 0)
                        w.Done(0xFD, 0, 0, 0);
                    else
                    {
                        // The last DONE of the batch has no MORE bit.
                        var buf = w.GetBuffer();
                        buf[w.DonePos] &= 0xFE;
                    }
                    break;
                case 3:
                    await Rpc(w, d, ct);
                    break;
                case 14:
                    await TransactionRequest(w, d);
                    break;
                default:
                    throw new NotSupportedException("TDS message type " + type + " is not supported");
            }
        }
        catch (Exception) when (ct.IsCancellationRequested)
        {
            return;
        }
        catch (Exception e)
        {
            // Every failure is reported as error 50000, class 16, with PostgreSQL's text, whereas
            // SQL Server gives each kind of error its own number (2627 for a duplicate primary
            // key, for example), so client code that tests SqlException.Number sees only 50000
            // here.
            w.Error(50000, 16, Message(e));
            w.Done(0xFD, 0x02, 0, 0);
        }
        await Send(w);
    }

    static void PreLogin(W w)
    {
        // VERSION 11.0.2100, ENCRYPTION not supported, INSTOPT ok, MARS off.
        byte[][] opts = { new byte[] { 11, 0, 0x08, 0x34, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] ids = { 0, 1, 2, 4 };
        int off = ids.Length * 5 + 1;
        for (int i = 0; i < ids.Length; i++)
        {
            w.B(ids[i]); w.B(off >> 8); w.B(off); w.B(0); w.B(opts[i].Length);
            off += opts[i].Length;
        }
        w.B(0xFF);
        foreach (var o in opts)
            w.Write(o);
    }

    async Task<bool> Login(W w, byte[] d)
    {
        string S(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
        var pw = new byte[BitConverter.ToUInt16(d, 46) * 2];
        for (int i = 0; i < pw.Length; i++)
        {
            int x = d[BitConverter.ToUInt16(d, 44) + i] ^ 0xA5;
            pw[i] = (byte)(((x & 0x0F) << 4) | (x >> 4));
        }
        string user = S(40), db = S(68);
        var cs = new NpgsqlConnectionStringBuilder
        {
            Host = pgHost, Port = pgPort, Username = user, Password = Encoding.Unicode.GetString(pw),
            Database = db.Length > 0 ? db : null, Pooling = false, IncludeErrorDetail = true, ApplicationName = "SqlServerStandIn " + S(48)
        };
        try
        {
            pg = new NpgsqlConnection(cs.ConnectionString);
            await pg.OpenAsync();
        }
        catch (Exception e)
        {
            // SQL Server's login failure message withholds the cause; this stub appends
            // PostgreSQL's reason to error 18456.
            w.Error(18456, 14, "Login failed for user '" + user + "'. " + Message(e));
            w.Done(0xFD, 0x02, 0, 0);
            return false;
        }
        int size = BitConverter.ToInt32(d, 8);
        size = size >= 512 ? Math.Min(size, 32767) : 4096;
        w.Env(1, pg.Database, "master");
        w.EnvB(7, W.Collation, new byte[0]);
        w.Env(4, size.ToString(), "4096");
        const string prog = "SqlServerStandIn";
        w.B(0xAD); w.U16(1 + 4 + 1 + prog.Length * 2 + 4);
        w.B(1); w.B(0x74); w.B(0); w.B(0); w.B(4); // SQL_TSQL, TDS 7.4
        w.BVar(prog);
        w.B(11); w.B(0); w.B(0x08); w.B(0x34); // 11.0.2100
        w.Done(0xFD, 0, 0, 0);
        packetSize = size;
        return true;
    }

    async Task Exec(string sql)
    {
        await using var cmd = new NpgsqlCommand(sql, pg);
        await cmd.ExecuteNonQueryAsync();
    }

    async Task TransactionRequest(W w, byte[] d)
    {
        int p = BitConverter.ToInt32(d, 0);
        int req = BitConverter.ToUInt16(d, p);
        if (req == 5)
        {
            string[] iso = { "", " isolation level read uncommitted", " isolation level read committed", " isolation level repeatable read", " isolation level serializable", " isolation level repeatable read" };
            // Read uncommitted still behaves as read committed, because PostgreSQL never shows
            // uncommitted rows, and the last level (snapshot) becomes repeatable read; SQL Server
            // gives dirty reads at read uncommitted and has its own row-versioned snapshot level.
            await Exec("begin" + iso[Math.Min((int)d[p + 2], 5)]);
            inTran = true;
            w.EnvB(8, BitConverter.GetBytes(++tranId), new byte[0]);
        }
        else if (req == 7 || req == 8)
        {
            await Exec(req == 7 ? "commit" : "rollback");
            inTran = false;
            w.EnvB(req == 7 ? 9 : 10, new byte[0], BitConverter.GetBytes(tranId));
        }
        else
            throw new NotSupportedException("transaction manager request " + req + " is not supported");
        w.Done(0xFD, 0, 0, 0);
    }

    async Task Rpc(W w, byte[] d, CancellationToken ct)
    {
        var (name, ps) = ParseRpc(d);
        List<Stmt> st;
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            var prm = new Dictionary<string, P>();
            foreach (var x in ps.Skip(2))
                prm[x.Item1.ToLowerInvariant()] = x.Item2;
            st = Tsql.Translate((string)ps[0].Item2.V, prm);
        }
        else
        {
            // A stored procedure: its PostgreSQL function, by named notation. The values go as untyped
            // text, so PostgreSQL converts them to the parameters' types as SQL Server would.
            var s = new Stmt();
            var args = new List<string>();
            foreach (var (pn, pv) in ps)
            {
                s.Ps.Add(new P { V = pv.V == null ? null : Tsql.Text(pv.V), T = NpgsqlDbType.Unknown });
                args.Add("\"" + pn.TrimStart('@').ToLowerInvariant() + "\" => $" + s.Ps.Count);
            }
            s.Sql = "select * from " + Tsql.ProcName(Tsql.Lex(name), 0, out _) + "(" + string.Join(", ", args) + ")";
            st = new List<Stmt> { s };
        }
        bool ok = await RunStatements(w, st, true, ct);
        if (ok)
        {
            // The return status is always 0 here; SQL Server sends the value the procedure
            // returned.
            w.B(0x79);
            w.I32(0);
        }
        w.Done(0xFE, ok ? 0 : 0x02, 0, 0);
    }

    static (string, List<(string, P)>) ParseRpc(byte[] d)
    {
        int p = BitConverter.ToInt32(d, 0);
        int nl = BitConverter.ToUInt16(d, p);
        p += 2;
        string name;
        if (nl == 0xFFFF)
        {
            int id = BitConverter.ToUInt16(d, p);
            p += 2;
            // Only procedure id 10 (sp_executesql) is known; SQL Server also accepts the other
            // special ids, such as sp_prepare and sp_execute, which fail here with
            // NotSupportedException.
            name = id == 10 ? "sp_executesql" : throw new NotSupportedException("RPC procedure id " + id + " is not supported");
        }
        else
        {
            name = Encoding.Unicode.GetString(d, p, nl * 2);
            p += nl * 2;
        }
        p += 2; // option flags
        var ps = new List<(string, P)>();
        // Reading stops at the first batch separator, so when several RPCs arrive in one request
        // only the first runs, whereas SQL Server runs each of them.
        while (p < d.Length && d[p] != 0x80 && d[p] != 0xFF)
        {
            int l = d[p++];
            string pn = Encoding.Unicode.GetString(d, p, l * 2);
            p += l * 2 + 1; // name, status flags
            ps.Add((pn, Value(d, ref p)));
        }
        return (name, ps);
    }

    // One parameter's TYPE_INFO and value.
    static P Value(byte[] d, ref int p)
    {
        byte ty = d[p++];
        int len;
        switch (ty)
        {
            case 0x26: // INTN
                p++;
                len = d[p++];
                p += len;
                return len == 0 ? new P { T = NpgsqlDbType.Integer }
                    : len == 1 ? new P { V = (short)d[p - 1], T = NpgsqlDbType.Smallint }
                    : len == 2 ? new P { V = BitConverter.ToInt16(d, p - 2), T = NpgsqlDbType.Smallint }
                    : len == 4 ? new P { V = BitConverter.ToInt32(d, p - 4), T = NpgsqlDbType.Integer }
                    : new P { V = BitConverter.ToInt64(d, p - 8), T = NpgsqlDbType.Bigint };
            case 0x68: // BITN
                p++;
                len = d[p++];
                p += len;
                return new P { V = len == 0 ? null : d[p - 1] != 0, T = NpgsqlDbType.Boolean };
            case 0x6D: // FLTN
                p++;
                len = d[p++];
                p += len;
                return len == 0 ? new P { T = NpgsqlDbType.Double }
                    : len == 4 ? new P { V = BitConverter.ToSingle(d, p - 4), T = NpgsqlDbType.Real }
                    : new P { V = BitConverter.ToDouble(d, p - 8), T = NpgsqlDbType.Double };
            case 0x6A: // DECIMALN
            case 0x6C: // NUMERICN
            {
                byte scale = d[p + 2];
                p += 3;
                len = d[p++];
                p += len;
                if (len == 0)
                    return new P { T = NpgsqlDbType.Numeric };
                var mb = new byte[16];
                Array.Copy(d, p - len + 1, mb, 0, len - 1);
                var v = new decimal(BitConverter.ToInt32(mb, 0), BitConverter.ToInt32(mb, 4), BitConverter.ToInt32(mb, 8), false, scale);
                return new P { V = d[p - len] == 1 ? v : -v, T = NpgsqlDbType.Numeric };
            }
            case 0x6F: // DATETIMN
                p++;
                len = d[p++];
                p += len;
                if (len == 0)
                    return new P { T = NpgsqlDbType.Timestamp };
                if (len == 4)
                    return new P { V = new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(d, p - 4)).AddMinutes(BitConverter.ToUInt16(d, p - 2)), T = NpgsqlDbType.Timestamp };
                return new P { V = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(d, p - 8)).AddTicks((long)Math.Round(BitConverter.ToUInt32(d, p - 4) * (TimeSpan.TicksPerSecond / 300.0))), T = NpgsqlDbType.Timestamp };
            case 0xE7: // NVARCHAR
            case 0xEF: // NCHAR
            case 0xA7: // VARCHAR
            case 0xAF: // CHAR
            case 0x63: // NTEXT
            case 0x23: // TEXT
            {
                bool text = ty == 0x63 || ty == 0x23;
                int max = text ? BitConverter.ToInt32(d, p) : BitConverter.ToUInt16(d, p);
                p += (text ? 4 : 2) + 5;
                var enc = ty == 0xA7 || ty == 0xAF || ty == 0x23 ? Encoding.Latin1 : Encoding.Unicode;
                byte[] bytes;
                if (text)
                {
                    len = BitConverter.ToInt32(d, p);
                    p += 4;
                    bytes = len < 0 ? null : d.AsSpan(p, len).ToArray();
                    p += Math.Max(len, 0);
                }
                else if (max == 0xFFFF)
                {
                    // PLP: total length, chunks, zero terminator.
                    ulong total = BitConverter.ToUInt64(d, p);
                    p += 8;
                    bytes = null;
                    if (total != ulong.MaxValue)
                    {
                        var ms = new MemoryStream();
                        for (int n; (n = BitConverter.ToInt32(d, p)) != 0; p += n)
                        {
                            p += 4;
                            ms.Write(d, p, n);
                        }
                        p += 4;
                        bytes = ms.ToArray();
                    }
                }
                else
                {
                    len = BitConverter.ToUInt16(d, p);
                    p += 2;
                    bytes = len == 0xFFFF ? null : d.AsSpan(p, len).ToArray();
                    p += len == 0xFFFF ? 0 : len;
                }
                // Strings go untyped: PostgreSQL gives them the type their place needs, as SQL Server converts nvarchar.
                return new P { V = bytes == null ? null : enc.GetString(bytes), T = NpgsqlDbType.Unknown };
            }
            default:
                throw new NotSupportedException("parameter type 0x" + ty.ToString("X2") + " is not supported");
        }
    }

    // Runs the statements in order; each answers with its result sets and a DONE (DONEINPROC in a procedure call).
    // The first error ends the run with an ERROR token; the caller writes the final DONE.
    async Task<bool> RunStatements(W w, List<Stmt> st, bool proc, CancellationToken ct)
    {
        int done = proc ? 0xFF : 0xFD;
        foreach (var s in st)
        {
            if (s.Err != null)
            {
                w.Error(s.ErrNo, s.ErrClass, s.Err);
                return false;
            }
            try
            {
                await using var cmd = new NpgsqlCommand(s.Sql, pg);
                foreach (var p in s.Ps)
                    cmd.Parameters.Add(new NpgsqlParameter { Value = p.V ?? DBNull.Value, NpgsqlDbType = p.T });
                using var cancel = ct.Register(cmd.Cancel);
                await using var r = await cmd.ExecuteReaderAsync(ct);
                bool any = false;
                do
                {
                    // A function returning void (a procedure without a result set) gives no result set.
                    if (r.FieldCount == 0 || r.FieldCount == 1 && r.GetDataTypeName(0) == "void")
                        continue;
                    long n = await Result(w, r, ct);
                    w.Done(done, 0x11, 0xC1, n);
                    any = true;
                } while (await r.NextResultAsync(ct));
                await r.CloseAsync();
                if (!any)
                    w.Done(done, r.RecordsAffected >= 0 ? 0x11 : 0x01, 0, Math.Max(r.RecordsAffected, 0));
            }
            catch (Exception e) when (!ct.IsCancellationRequested)
            {
                // The first failing statement ends the whole batch here; SQL Server goes on with
                // the next statement after most class-16 errors. Inside a transaction, PostgreSQL
                // also refuses every later statement until a rollback, whereas SQL Server keeps
                // the transaction usable.
                w.Error(50000, 16, Message(e));
                return false;
            }
        }
        return true;
    }

    // One result set: COLMETADATA and ROW tokens, columns typed from what PostgreSQL returns.
    static async Task<long> Result(W w, NpgsqlDataReader r, CancellationToken ct)
    {
        int n = r.FieldCount;
        var kind = new char[n];
        var size = new byte[n];
        var prec = new byte[n];
        var scale = new byte[n];
        for (int i = 0; i < n; i++)
        {
            var t = r.GetFieldType(i);
            kind[i] = t == typeof(short) || t == typeof(int) || t == typeof(long) ? 'i' : t == typeof(bool) ? 'b' : t == typeof(decimal) ? 'd'
                : t == typeof(float) || t == typeof(double) ? 'f' : t == typeof(DateTime) || t == typeof(DateOnly) ? 't' : 's';
            size[i] = (byte)(t == typeof(short) ? 2 : t == typeof(int) || t == typeof(float) ? 4 : 8);
        }
        var rows = new List<object[]>();
        while (await r.ReadAsync(ct))
        {
            var a = new object[n];
            for (int i = 0; i < n; i++)
                a[i] = r.IsDBNull(i) ? null : kind[i] == 't' ? r.GetFieldValue<DateTime>(i) : r.GetValue(i);
            rows.Add(a);
        }
        for (int i = 0; i < n; i++)
        {
            if (kind[i] != 'd')
                continue;
            // numeric(p,s) keeps its precision and scale; plain numeric gets the largest scale of its values.
            var m = Regex.Match(r.GetDataTypeName(i), @"\((\d+),(\d+)\)");
            prec[i] = m.Success ? (byte)Math.Min(38, int.Parse(m.Groups[1].Value)) : (byte)38;
            // A numeric column without a declared precision reports precision 38 and the largest
            // scale found among the rows, so two results of one query can carry different scales;
            // SQL Server fixes both from the expression's type.
            scale[i] = m.Success ? (byte)Math.Min(28, int.Parse(m.Groups[2].Value)) : (byte)rows.Where(a => a[i] != null).Select(a => (decimal.GetBits((decimal)a[i])[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max();
        }
        w.B(0x81);
        w.U16(n);
        for (int i = 0; i < n; i++)
        {
            w.I32(0);
            w.U16(0x09); // nullable, updatability unknown
            // Columns never carry their real declared type: every string, and every type not
            // matched here, goes as NVARCHAR(MAX) with the fixed collation, so clients see no
            // lengths, whereas SQL Server describes each column's actual type and size.
            switch (kind[i])
            {
                case 'i': w.B(0x26); w.B(size[i]); break;
                case 'b': w.B(0x68); w.B(1); break;
                case 'f': w.B(0x6D); w.B(size[i]); break;
                // Date-only values also go as 8-byte DATETIME, so a date column arrives with a
                // midnight time and fractions are rounded to 1/300 s, where SQL Server would send
                // a date type.
                case 't': w.B(0x6F); w.B(8); break;
                case 'd': w.B(0x6A); w.B(17); w.B(prec[i]); w.B(scale[i]); break;
                default: w.B(0xE7); w.U16(0xFFFF); w.Write(W.Collation); break; // NVARCHAR(MAX)
            }
            w.BVar(r.GetName(i));
        }
        foreach (var a in rows)
        {
            w.B(0xD1);
            for (int i = 0; i < n; i++)
            {
                object v = a[i];
                if (v == null)
                {
                    if (kind[i] == 's')
                        w.I64(-1);
                    else
                        w.B(0);
                    continue;
                }
                switch (kind[i])
                {
                    case 'i':
                        w.B(size[i]);
                        if (size[i] == 2) w.U16((short)v);
                        else if (size[i] == 4) w.I32((int)v);
                        else w.I64((long)v);
                        break;
                    case 'b':
                        w.B(1);
                        w.B((bool)v ? 1 : 0);
                        break;
                    case 'f':
                        w.B(size[i]);
                        if (size[i] == 4) w.I32(BitConverter.SingleToInt32Bits((float)v));
                        else w.I64(BitConverter.DoubleToInt64Bits((double)v));
                        break;
                    case 't':
                    {
                        var t = (DateTime)v;
                        if (t.Kind == DateTimeKind.Utc)
                            t = t.ToLocalTime();
                        int days = (t.Date - new DateTime(1900, 1, 1)).Days;
                        long ticks = (long)Math.Round(t.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        if (ticks >= 300L * 86400)
                        {
                            days++;
                            ticks -= 300L * 86400;
                        }
                        w.B(8);
                        w.I32(days);
                        w.I32((int)ticks);
                        break;
                    }
                    case 'd':
                    {
                        var x = decimal.Round((decimal)v, scale[i]);
                        int[] bits = decimal.GetBits(x);
                        var mant = ((new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0]) * BigInteger.Pow(10, scale[i] - ((bits[3] >> 16) & 0xFF));
                        var mb = new byte[16];
                        mant.TryWriteBytes(mb, out _, true);
                        w.B(17);
                        w.B(bits[3] < 0 ? 0 : 1);
                        w.Write(mb);
                        break;
                    }
                    default:
                    {
                        var bytes = Encoding.Unicode.GetBytes(v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture));
                        w.I64(bytes.Length);
                        if (bytes.Length > 0)
                        {
                            w.I32(bytes.Length);
                            w.Write(bytes);
                        }
                        w.I32(0);
                        break;
                    }
                }
            }
        }
        return rows.Count;
    }

    static string Message(Exception e) => e is PostgresException pe ? pe.MessageText + (string.IsNullOrEmpty(pe.Detail) ? "" : " " + pe.Detail) : e.Message;
}

// The T-SQL the site sends, made into PostgreSQL statements.
static class Tsql
{
    static readonly HashSet<string> Keywords = new HashSet<string>(("select insert update delete with set declare begin commit rollback create alter drop truncate " +
        "if while print return merge grant revoke use values table explain show do call lock vacuum analyze copy end save raiserror waitfor go").Split(' '));

    public static List<Stmt> Translate(string sql, Dictionary<string, P> prm)
    {
        var st = new List<Stmt>();
        foreach (var t in Split(Lex(sql), 0, -1, ";").Where(x => x.Count > 0))
        {
            var s = new Stmt();
            string w0 = t[0].K == 'w' ? t[0].S.ToLowerInvariant() : "";
            if (w0 == "exec" || w0 == "execute" || st.Count == 0 && (t[0].K == 'q' || t[0].K == 'w' && !Keywords.Contains(w0)))
            {
                // A procedure call: exec name args, or a batch that starts with name args.
                int i = w0 == "exec" || w0 == "execute" ? 1 : 0;
                string name = ProcName(t, i, out i);
                if (name.EndsWith(".sp_configure", StringComparison.OrdinalIgnoreCase))
                {
                    s.ErrNo = 15247; s.ErrClass = 16;
                    s.Err = "User does not have permission to perform this action.";
                }
                else
                {
                    var args = new List<string>();
                    foreach (var a0 in i < t.Count ? Split(t, i, t.Count, ",") : new List<List<Tok>>())
                    {
                        var a = a0;
                        string named = "";
                        if (a.Count > 2 && a[0].K == 'v' && a[1].S == "=")
                        {
                            named = "\"" + a[0].S.TrimStart('@').ToLowerInvariant() + "\" => ";
                            a = a.GetRange(2, a.Count - 2);
                        }
                        // Numbers go as untyped literals, so PostgreSQL converts them to the parameter's type.
                        string v = a.Count == 1 && a[0].K == 'n' ? "'" + a[0].S + "'"
                            : a.Count == 2 && a[0].S == "-" && a[1].K == 'n' ? "'-" + a[1].S + "'"
                            : Tr(a, prm, s.Ps);
                        args.Add(named + v);
                    }
                    s.Sql = "select * from " + name + "(" + string.Join(", ", args) + ")";
                }
            }
            else
                s.Sql = Tr(t, prm, s.Ps);
            st.Add(s);
        }
        return st;
    }

    // A procedure's name from t[i] on: schema dbo unless given; end is the index after it.
    public static string ProcName(List<Tok> t, int i, out int end)
    {
        var parts = new List<string>();
        while (i < t.Count && (t[i].K == 'w' || t[i].K == 'q'))
        {
            parts.Add(t[i].K == 'w' ? t[i].S.ToLowerInvariant() : t[i].S);
            i++;
            if (!Is(t, i, "."))
                break;
            i++;
        }
        end = i;
        if (parts.Count == 1)
            parts.Insert(0, "dbo");
        return string.Join(".", parts.Skip(parts.Count - 2));
    }

    // A parameter value as text, for PostgreSQL to convert to the parameter's type.
    public static string Text(object v) => v switch
    {
        bool b => b ? "1" : "0",
        DateTime t => t.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        double f => f.ToString("R", CultureInfo.InvariantCulture),
        float f => f.ToString("R", CultureInfo.InvariantCulture),
        _ => Convert.ToString(v, CultureInfo.InvariantCulture)
    };

    static string Tr(List<Tok> t, Dictionary<string, P> prm, List<P> used)
    {
        var o = new StringBuilder();
        var limit = new Dictionary<int, string>();
        int depth = 0;
        void Put(string s, bool sp)
        {
            if (sp && o.Length > 0)
                o.Append(' ');
            o.Append(s);
        }
        for (int i = 0; i < t.Count; i++)
        {
            var k = t[i];
            string lw = k.K == 'w' || k.K == 'v' ? k.S.ToLowerInvariant() : null;
            if (lw == "with" && Is(t, i + 1, "(") && Is(t, i + 2, "nolock") && Is(t, i + 3, ")"))
            {
                i += 3;
                continue;
            }
            if (lw == "top" && (Is(t, i - 1, "select") || Is(t, i - 1, "distinct")))
            {
                // TOP n becomes LIMIT n at the end of that select.
                int j = Is(t, i + 1, "(") ? Close(t, i + 1) : i + 1;
                limit[depth] = j > i + 1 ? Tr(t.GetRange(i + 2, j - i - 2), prm, used) : Tr(t.GetRange(i + 1, 1), prm, used);
                i = j;
                continue;
            }
            if (lw == "convert" && Is(t, i + 1, "("))
            {
                int j = Close(t, i + 1);
                var a = Split(t, i + 2, j, ",");
                string e = "(" + Tr(a[1], prm, used) + ")";
                if (a.Count > 2 && a[2].Count == 1 && a[2][0].S == "103")
                    e = "to_char(" + e + ", 'DD/MM/YYYY')";
                Put("cast(" + e + " as " + PgType(a[0]) + ")", k.Sp);
                i = j;
                continue;
            }
            if (lw == "like")
            {
                Put("ilike", k.Sp);
                continue;
            }
            if (lw == "count" && Is(t, i + 1, "("))
            {
                // COUNT is int in T-SQL, bigint in PostgreSQL.
                int j = Close(t, i + 1);
                Put("cast(count(" + Tr(t.GetRange(i + 2, j - i - 2), prm, used) + ") as integer)", k.Sp);
                i = j;
                continue;
            }
            if (lw == "datediff" && Is(t, i + 1, "(") && i + 2 < t.Count && t[i + 2].K == 'w')
            {
                Put("datediff('" + t[i + 2].S.ToLowerInvariant() + "'", k.Sp);
                i += 2;
                depth++;
                continue;
            }
            if (k.K == 'v' && prm != null && prm.TryGetValue(lw, out var pv))
            {
                int n = used.IndexOf(pv);
                if (n < 0)
                {
                    used.Add(pv);
                    n = used.Count - 1;
                }
                Put("$" + (n + 1), k.Sp);
                continue;
            }
            if (k.K == 'p' && k.S == "(")
                depth++;
            if (k.K == 'p' && k.S == ")")
            {
                if (limit.Remove(depth, out var l))
                    Put("limit " + l, true);
                depth--;
            }
            Put(k.S, k.Sp);
        }
        if (limit.Remove(0, out var l0))
            Put("limit " + l0, true);
        return o.ToString();
    }

    static string PgType(List<Tok> a)
    {
        string n = a[0].S.Trim('"').ToLowerInvariant();
        string arg = a.Count > 3 ? string.Concat(a.Skip(2).Take(a.Count - 3).Select(x => x.S)) : null;
        switch (n)
        {
            case "int": return "integer";
            case "tinyint": return "smallint";
            case "bit": return "boolean";
            case "float": return "double precision";
            case "datetime": case "smalldatetime": case "datetime2": return "timestamp";
            case "money": return "numeric(19,4)";
            case "decimal": case "numeric": return arg == null ? "numeric" : "numeric(" + arg + ")";
            case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext":
                return arg == null || arg.Equals("max", StringComparison.OrdinalIgnoreCase) ? "text" : "varchar(" + arg + ")";
            default: return n + (arg == null ? "" : "(" + arg + ")");
        }
    }

    static bool Is(List<Tok> t, int i, string s) => i >= 0 && i < t.Count && t[i].K != 's' && t[i].K != 'q' && t[i].S.Equals(s, StringComparison.OrdinalIgnoreCase);

    static int Close(List<Tok> t, int i)
    {
        for (int d = 0; i < t.Count; i++)
        {
            if (t[i].K == 'p' && t[i].S == "(")
                d++;
            else if (t[i].K == 'p' && t[i].S == ")" && --d == 0)
                return i;
        }
        throw new FormatException("unbalanced parentheses");
    }

    // t[from..to) split at the separator outside parentheses (to < 0: to the end).
    static List<List<Tok>> Split(List<Tok> t, int from, int to, string sep)
    {
        var r = new List<List<Tok>> { new List<Tok>() };
        int d = 0;
        for (int i = from; i < (to < 0 ? t.Count : to); i++)
        {
            var k = t[i];
            if (k.K == 'p' && k.S == "(")
                d++;
            else if (k.K == 'p' && k.S == ")")
                d--;
            if (d == 0 && k.K == 'p' && k.S == sep)
                r.Add(new List<Tok>());
            else
                r[^1].Add(k);
        }
        return r;
    }

    // Tokens: w word, v @variable, n number, s string ('..', N'..' as '..'), q quoted name ([x] as "x"), p punctuation.
    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>();
        bool sp = false;
        int i = 0;
        static bool Word(char c) => char.IsLetterOrDigit(c) || c == '_';
        while (i < s.Length)
        {
            char c = s[i], c1 = i + 1 < s.Length ? s[i + 1] : '\0';
            int st = i;
            char k;
            string v = null;
            if (char.IsWhiteSpace(c))
            {
                sp = true;
                i++;
                continue;
            }
            if (c == '-' && c1 == '-' || c == '/' && c1 == '*')
            {
                int e = c == '-' ? s.IndexOf('\n', i) : s.IndexOf("*/", i + 2) + 1;
                i = e <= 0 ? s.Length : e + 1;
                sp = true;
                continue;
            }
            if ((c == 'N' || c == 'n') && c1 == '\'' && (i == 0 || !Word(s[i - 1])))
            {
                st = ++i;
                c = '\'';
            }
            if (c == '\'')
            {
                for (i++; i < s.Length && !(s[i] == '\'' && (i + 1 >= s.Length || s[i + 1] != '\'')); i += s[i] == '\'' ? 2 : 1)
                {
                }
                i = Math.Min(i + 1, s.Length);
                k = 's';
            }
            else if (c == '[')
            {
                int e = s.IndexOf(']', i);
                i = e < 0 ? s.Length : e + 1;
                k = 'q';
                v = "\"" + s.Substring(st + 1, Math.Max(0, i - st - 2)).ToLowerInvariant() + "\"";
            }
            else if (c == '"')
            {
                int e = s.IndexOf('"', i + 1);
                i = e < 0 ? s.Length : e + 1;
                k = 'q';
            }
            else if (char.IsDigit(c) || c == '.' && char.IsDigit(c1))
            {
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.'))
                    i++;
                k = 'n';
            }
            else if (Word(c) || c == '@' || c == '#')
            {
                for (i++; i < s.Length && (Word(s[i]) || s[i] == '@' || s[i] == '#' || s[i] == '$'); i++)
                {
                }
                k = c == '@' ? 'v' : 'w';
            }
            else
            {
                i++;
                k = 'p';
            }
            r.Add(new Tok(k, v ?? s.Substring(st, i - st), sp));
            sp = false;
        }
        return r;
    }
}
