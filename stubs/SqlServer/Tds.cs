// Stand-in for SQL Server: the TDS 7.4 side. One Tds object serves one client connection of
// System.Data.SqlClient: PRELOGIN, LOGIN7, SQL batches and sp_executesql RPCs; Tokens writes the
// reply tokens ([MS-TDS] 2.2.7).
using System.Globalization;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;
using NpgsqlTypes;

class Tokens
{
    public readonly MemoryStream Output = new();
    public void B(int v) => Output.WriteByte((byte)v);
    public void U16(int v) { B(v); B(v >> 8); }
    public void I32(int v) { U16(v); U16(v >> 16); }
    public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
    public void Bytes(byte[] b) => Output.Write(b);
    public void BVar(string s) { B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    public const int DoneTok = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    public void Done(int token, int status, int curCmd, long count) { B(token); U16(status); U16(curCmd); I64(count); }

    // ENVCHANGE; chars: the values are B_VARCHAR (length in characters) rather than B_VARBYTE.
    public void Env(int type, byte[] nv, byte[] ov, bool chars = false)
    {
        B(0xE3); U16(3 + nv.Length + ov.Length); B(type);
        B(chars ? nv.Length / 2 : nv.Length); Bytes(nv);
        B(chars ? ov.Length / 2 : ov.Length); Bytes(ov);
    }

    public void Error(int number, string msg)
    {
        if (msg.Length > 4000) msg = msg[..4000];
        B(0xAA); U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + 2 * 2 + 1 + 4);
        I32(number); B(1); B(16); U16(msg.Length); Bytes(Encoding.Unicode.GetBytes(msg));
        BVar("pg"); BVar(""); I32(1);
    }

    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General, case-insensitive
    public static readonly DateTime Epoch1900 = new(1900, 1, 1);

    // A result set: COLMETADATA, ROWs, DONE with the row count. Rows are read first so that a
    // numeric column gets the largest scale of its values.
    public void Rows(NpgsqlDataReader r, string text, bool rpc)
    {
        int n = r.FieldCount;
        var kinds = new char[n];
        var scales = new int[n];
        for (int i = 0; i < n; i++) kinds[i] = Kind(r.GetFieldType(i));
        var rows = new List<object[]>();
        while (r.Read())
        {
            var row = new object[n];
            for (int i = 0; i < n; i++)
            {
                if (r.IsDBNull(i)) continue;
                var v = r.GetValue(i);
                row[i] = kinds[i] == 'n' && v is not string ? Convert.ToString(v, CultureInfo.InvariantCulture) : v;
                if (v is decimal d) scales[i] = Math.Max(scales[i], d.Scale);
            }
            rows.Add(row);
        }
        // Every column is described as nullable and only by the type of its values. All text goes
        // out as nvarchar(max), every decimal with precision 38, and every timestamp as datetime
        // rounded to 1/300 second. SQL Server describes each column by its declared type and
        // length.
        B(0x81); U16(n);
        for (int i = 0; i < n; i++)
        {
            I32(0); U16(1); // user type, flags: nullable
            switch (kinds[i])
            {
                case 'i': B(0x26); B(4); break;
                case 'l': B(0x26); B(8); break;
                case 's': B(0x26); B(2); break;
                case 'b': B(0x68); B(1); break;
                case 'd': B(0x6A); B(17); B(38); B(scales[i]); break;
                case 'f': B(0x6D); B(8); break;
                case 'r': B(0x6D); B(4); break;
                case 't': B(0x6F); B(8); break;
                case 'g': B(0x24); B(16); break;
                case 'x': B(0xA5); U16(0xFFFF); break;
                default: B(0xE7); U16(0xFFFF); Bytes(Collation); break;
            }
            BVar(TSql.ColumnName(r.GetName(i), text));
        }
        foreach (var row in rows)
        {
            B(0xD1);
            for (int i = 0; i < n; i++) Value(kinds[i], scales[i], row[i]);
        }
        Done(rpc ? DoneInProc : DoneTok, 0x11, 0xC1, rows.Count);
    }

    static char Kind(Type t) =>
        t == typeof(int) ? 'i' : t == typeof(long) ? 'l' : t == typeof(short) ? 's' : t == typeof(bool) ? 'b' :
        t == typeof(decimal) ? 'd' : t == typeof(double) ? 'f' : t == typeof(float) ? 'r' : t == typeof(DateTime) ? 't' :
        t == typeof(Guid) ? 'g' : t == typeof(byte[]) ? 'x' : 'n';

    void Value(char kind, int scale, object v)
    {
        if (v == null) { if (kind == 'x' || kind == 'n') I64(-1); else B(0); return; }
        switch (kind)
        {
            case 'i': B(4); I32((int)v); break;
            case 'l': B(8); I64((long)v); break;
            case 's': B(2); U16((short)v); break;
            case 'b': B(1); B((bool)v ? 1 : 0); break;
            case 'd':
                var d = (decimal)v;
                var bits = decimal.GetBits(d);
                var m = ((new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0])
                        * BigInteger.Pow(10, scale - d.Scale);
                var mb = new byte[16];
                m.ToByteArray(true).AsSpan(0, Math.Min(16, m.GetByteCount(true))).CopyTo(mb);
                B(17); B(d < 0 ? 0 : 1); Bytes(mb);
                break;
            case 'f': B(8); I64(BitConverter.DoubleToInt64Bits((double)v)); break;
            case 'r': B(4); I32(BitConverter.SingleToInt32Bits((float)v)); break;
            case 't':
                var dt = (DateTime)v;
                int days = (dt.Date - Epoch1900).Days;
                long t = (long)Math.Round((dt - dt.Date).Ticks * 300.0 / TimeSpan.TicksPerSecond);
                if (t >= 300L * 86400) { days++; t = 0; }
                B(8); I32(days); I32((int)t);
                break;
            case 'g': B(16); Bytes(((Guid)v).ToByteArray()); break;
            default: // PLP: total length, one chunk, terminator
                var b = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                I64(b.Length);
                if (b.Length > 0) { I32(b.Length); Bytes(b); }
                I32(0);
                break;
        }
    }
}

class Tds
{
    readonly TcpClient client;
    readonly NetworkStream net;
    readonly string pg;
    readonly Tokens w = new();
    int packetSize = 4096;
    byte packetId;
    Session sess;

    public Tds(TcpClient client, string pg) { this.client = client; this.pg = pg; net = client.GetStream(); }

    public void Run()
    {
        try
        {
            while (Read(out var type, out var d))
            {
                // Packet types other than these four, such as an attention (cancel) or a
                // transaction manager request, get no reply at all, whereas SQL Server
                // acknowledges both.
                switch (type)
                {
                    // The client's PRELOGIN options are not read: the answer is always the same
                    // and always refuses encryption, unlike SQL Server, which negotiates it.
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(d); break;
                    case 0x01: int p = SkipHeaders(d); Exec(Encoding.Unicode.GetString(d, p, d.Length - p), new(), false); break;
                    case 0x03: Rpc(d); break;
                }
                // The whole reply of a request, result rows included, is held in memory and sent
                // only after the last statement ends. SQL Server streams results as they are
                // produced.
                Send();
                if (sess != null && sess.Pg.State != System.Data.ConnectionState.Open) break;
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        finally { sess?.Dispose(); client.Close(); }
    }

    bool Read(out byte type, out byte[] data)
    {
        var ms = new MemoryStream();
        var h = new byte[8];
        type = 0;
        data = null;
        for (bool first = true; ; first = false)
        {
            try { net.ReadExactly(h); } catch (EndOfStreamException) { return false; }
            if (first) type = h[0];
            var body = new byte[((h[2] << 8) | h[3]) - 8];
            net.ReadExactly(body);
            ms.Write(body);
            if ((h[1] & 1) != 0) break;
        }
        data = ms.ToArray();
        return true;
    }

    void Send()
    {
        var buf = w.Output.ToArray();
        w.Output.SetLength(0);
        for (int off = 0; off < buf.Length; off += packetSize - 8)
        {
            int n = Math.Min(packetSize - 8, buf.Length - off);
            net.Write(new byte[] { 4, (byte)(off + n >= buf.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x35, ++packetId, 0 });
            net.Write(buf, off, n);
        }
    }

    static int SkipHeaders(byte[] d) => BitConverter.ToInt32(d, 0);

    void PreLogin()
    {
        // VERSION, ENCRYPTION = not supported, INSTOPT, MARS = off
        var opts = new (int tok, byte[] data)[] { (0, new byte[] { 16, 0, 0x10, 0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (4, new byte[] { 0 }) };
        int off = opts.Length * 5 + 1;
        foreach (var (tok, data) in opts) { w.B(tok); w.B(off >> 8); w.B(off); w.B(0); w.B(data.Length); off += data.Length; }
        w.B(0xFF);
        foreach (var (_, data) in opts) w.Bytes(data);
    }

    /// <summary>
    /// Only the packet size and the database name are read from LOGIN7. The user name and password
    /// are never checked, unlike SQL Server, which rejects a wrong login with error 18456.
    /// </summary>
    void Login(byte[] d)
    {
        string Str(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
        packetSize = Math.Clamp(BitConverter.ToInt32(d, 8), 512, 32767);
        var db = Str(68);
        if (db == "") db = "postgres";
        try { sess = new Session(Program.Open(pg, db)); }
        catch (Exception e)
        {
            Console.Error.WriteLine($"login to {db}: {e.Message}");
            w.Error(4060, $"Cannot open database \"{db}\": {e.Message}");
            w.Done(Tokens.DoneTok, 2, 0, 0);
            return;
        }
        w.Env(1, Encoding.Unicode.GetBytes(db), Encoding.Unicode.GetBytes("master"), true);
        w.Env(7, Tokens.Collation, Array.Empty<byte>());
        w.Env(4, Encoding.Unicode.GetBytes(packetSize.ToString()), Encoding.Unicode.GetBytes("4096"), true);
        var name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
        w.B(0xAD); w.U16(1 + 4 + 1 + name.Length + 4);
        w.B(1); w.Bytes(new byte[] { 0x74, 0, 0, 4 }); w.B(name.Length / 2); w.Bytes(name); w.Bytes(new byte[] { 16, 0, 0, 0 });
        w.Done(Tokens.DoneTok, 0, 0, 0);
    }

    // Runs a batch or the text of sp_executesql; an error ends it with ERROR and a DONE marked error.
    void Exec(string text, Dictionary<string, (object, NpgsqlDbType)> ps, bool rpc)
    {
        try
        {
            sess.Run(text, ps, w, rpc);
            if (rpc) { w.B(0x79); w.I32(0); }
            w.Done(rpc ? Tokens.DoneProc : Tokens.DoneTok, 0, 0, 0);
        }
        catch (Exception e) when (e is not IOException) { Fail(e, rpc ? Tokens.DoneProc : Tokens.DoneTok); }
    }

    // The error as SQL Server sends it: ERROR (class 16), then DONE marked error.
    void Fail(Exception e, int doneToken)
    {
        Console.Error.WriteLine($"error: {e.Message}\n  in: {sess?.LastSql}");
        var pe = e as PostgresException;
        w.Error(pe != null ? Number(pe.SqlState) : 50000, pe?.MessageText ?? e.Message);
        w.Done(doneToken, 2, 0, 0);
    }

    // SQL Server's numbers for the errors that callers commonly test.
    static int Number(string state) => state switch
    {
        "23505" => 2627, "23503" => 547, "23502" => 515, "40P01" => 1205, "57014" => 3980, "42P01" => 208, "42703" => 207, _ => 50000
    };

    void Rpc(byte[] d)
    {
        int p = SkipHeaders(d);
        int len = BitConverter.ToUInt16(d, p); p += 2;
        string proc;
        if (len == 0xFFFF) { proc = BitConverter.ToUInt16(d, p) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(d, p); p += 2; }
        else { proc = Encoding.Unicode.GetString(d, p, len * 2); p += len * 2; }
        p += 2; // option flags
        var args = new List<(string, object, NpgsqlDbType)>();
        // The loop stops at the RPC batch separator, so only the first RPC of a request runs and
        // any further ones in the same packet are dropped, where SQL Server runs each of them.
        while (p < d.Length && d[p] < 0x80)
        {
            int nl = d[p++];
            var name = Encoding.Unicode.GetString(d, p, nl * 2);
            p += nl * 2 + 1; // name, status flags
            var (v, t) = Param(d, ref p);
            args.Add((name.TrimStart('@').ToLowerInvariant(), v, t));
        }
        // Only sp_executesql, by ProcID or by name, runs here. Any other procedure, stored or
        // system, gets error 2812 even where SQL Server has it.
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || args.Count == 0)
        {
            w.Error(2812, $"Could not find stored procedure '{proc}'.");
            w.Done(Tokens.DoneProc, 2, 0, 0);
            return;
        }
        var ps = new Dictionary<string, (object, NpgsqlDbType)>();
        // The second argument, the parameter declaration, is ignored: each value keeps the type of
        // its own TYPE_INFO. Output parameters are never sent back, unlike SQL Server.
        foreach (var (n, v, t) in args.Skip(2)) ps[n] = (v, t);
        Exec((string)args[0].Item2, ps, true);
    }

    // One RPC parameter: TYPE_INFO and value, as SqlClient sends them for C# values.
    static (object, NpgsqlDbType) Param(byte[] d, ref int p)
    {
        int type = d[p++];
        switch (type)
        {
            case 0x26: // INTN
            {
                int size = d[p++], vl = d[p++];
                var t = size == 8 ? NpgsqlDbType.Bigint : size == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Smallint;
                object v = vl switch { 0 => DBNull.Value, 1 => (short)d[p], 2 => BitConverter.ToInt16(d, p), 4 => BitConverter.ToInt32(d, p), _ => BitConverter.ToInt64(d, p) };
                p += vl;
                return (v, t);
            }
            case 0x68: // BITN
            {
                p++;
                int vl = d[p++];
                p += vl;
                return (vl == 0 ? DBNull.Value : d[p - 1] != 0, NpgsqlDbType.Boolean);
            }
            case 0x6C: // NUMERICN (decimal)
            {
                p += 2;
                int scale = d[p++], vl = d[p++];
                if (vl == 0) return (DBNull.Value, NpgsqlDbType.Numeric);
                var m = new byte[16];
                Array.Copy(d, p + 1, m, 0, vl - 1);
                var v = new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), d[p] == 0, (byte)scale);
                p += vl;
                return (v, NpgsqlDbType.Numeric);
            }
            case 0x6D: // FLTN
            {
                p++;
                int vl = d[p++];
                object v = vl switch { 0 => DBNull.Value, 4 => BitConverter.ToSingle(d, p), _ => BitConverter.ToDouble(d, p) };
                p += vl;
                return (v, vl == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double);
            }
            case 0x6F: // DATETIMN
            {
                p++;
                int vl = d[p++];
                object v = vl switch
                {
                    0 => DBNull.Value,
                    _ => Tokens.Epoch1900.AddDays(BitConverter.ToInt32(d, p)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, p + 4) * 10 / 3.0))
                };
                p += vl;
                return (v, NpgsqlDbType.Timestamp);
            }
            case 0x2A: // DATETIME2N
            {
                int scale = d[p++], vl = d[p++];
                if (vl == 0) return (DBNull.Value, NpgsqlDbType.Timestamp);
                long time = 0;
                for (int i = vl - 4; i >= 0; i--) time = (time << 8) | d[p + i];
                int at = p + vl - 3;
                var v = new DateTime(1, 1, 1).AddDays(d[at] | (d[at + 1] << 8) | (d[at + 2] << 16)).AddTicks(time * (long)Math.Pow(10, 7 - scale));
                p += vl;
                return (v, NpgsqlDbType.Timestamp);
            }
            case 0x24: // GUIDN
            {
                p++;
                int vl = d[p++];
                p += vl;
                return (vl == 0 ? DBNull.Value : new Guid(d.AsSpan(p - 16, 16)), NpgsqlDbType.Uuid);
            }
            case 0xA5 or 0xE7: // varbinary, nvarchar
            {
                bool plp = BitConverter.ToUInt16(d, p) == 0xFFFF;
                p += 2;
                bool bin = type == 0xA5;
                if (!bin) p += 5; // collation
                var b = Var(d, ref p, plp);
                if (bin) return (b ?? (object)DBNull.Value, NpgsqlDbType.Bytea);
                return (b == null ? DBNull.Value : Encoding.Unicode.GetString(b), NpgsqlDbType.Unknown);
            }
            default: throw new NotSupportedException($"parameter type 0x{type:X2}");
        }
    }

    static byte[] Var(byte[] d, ref int p, bool plp)
    {
        if (!plp)
        {
            int n = BitConverter.ToUInt16(d, p);
            p += 2;
            if (n == 0xFFFF) return null;
            p += n;
            return d[(p - n)..p];
        }
        if (BitConverter.ToUInt64(d, p) == ulong.MaxValue) { p += 8; return null; }
        p += 8;
        var ms = new MemoryStream();
        for (int n; (n = BitConverter.ToInt32(d, p)) != 0; p += n) { p += 4; ms.Write(d, p, n); }
        p += 4;
        return ms.ToArray();
    }
}
