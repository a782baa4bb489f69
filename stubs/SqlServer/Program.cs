// Stand-in for SQL Server: a TDS server on 127.0.0.1 that hands every statement on to PostgreSQL
// through Npgsql (serve), and the loader of a T-SQL script through the same mapping (apply).
// Program.Setup creates, once in each database, the functions and operators that the mapped
// T-SQL relies on.
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

static class Program
{
    static int Main(string[] a)
    {
        string Arg(string n) { int i = Array.IndexOf(a, n); return i >= 0 && i + 1 < a.Length ? a[i + 1] : null; }
        var pg = Arg("--pg") ?? "Host=127.0.0.1;Username=postgres";
        if (a.Length > 0 && a[0] == "serve" && Arg("--port") != null)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(Arg("--port")));
            listener.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{Arg("--port")}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new Tds(client, pg).Run()) { IsBackground = true }.Start();
            }
        }
        if (a.Length > 2 && a[0] == "apply" && Arg("--database") != null)
        {
            var file = a[^1];
            using var s = new Session(Open(pg, Arg("--database")));
            var w = new Tokens();
            foreach (var batch in Regex.Split(File.ReadAllText(file), @"^\s*go\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(batch)) continue;
                try { s.Run(batch, new(), w, false); }
                catch (Exception e) { Console.Error.WriteLine($"{file}: {e.Message}\n{batch.Trim()}"); return 1; }
                w.Output.SetLength(0);
            }
            return 0;
        }
        Console.Error.WriteLine("usage: serve --port P --pg \"<npgsql connection string>\"\n" +
                                "       apply --pg \"<npgsql connection string>\" --database NAME file.sql");
        return 2;
    }

    static readonly object SetupLock = new();
    static readonly Dictionary<string, int> CitextOid = new();

    // Opens the PostgreSQL database of that name, creating it and its T-SQL helpers when missing.
    public static NpgsqlConnection Open(string pg, string db)
    {
        db = db.ToLowerInvariant();
        var cs = new NpgsqlConnectionStringBuilder(pg) { Database = db, Pooling = false, SearchPath = "public,pg_catalog" }.ToString();
        lock (SetupLock)
        {
            var c = new NpgsqlConnection(cs);
            // A missing database is created here and the login goes on, unlike SQL Server, which
            // refuses a login to a database that does not exist.
            try { c.Open(); }
            catch (PostgresException e) when (e.SqlState == "3D000")
            {
                using (var m = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(cs) { Database = "postgres" }.ToString()))
                {
                    m.Open();
                    new NpgsqlCommand($"create database \"{db.Replace("\"", "")}\"", m).ExecuteNonQuery();
                }
                c.Open();
            }
            const string check = "select to_regproc('tsql_reseed') is null, coalesce(to_regtype('citext')::oid::int, 0)";
            bool missing;
            using (var r = new NpgsqlCommand(check, c).ExecuteReader()) { r.Read(); missing = r.GetBoolean(0); }
            if (missing) new NpgsqlCommand(Setup, c).ExecuteNonQuery();
            int oid = Convert.ToInt32(new NpgsqlCommand("select to_regtype('citext')::oid::int", c).ExecuteScalar());
            // A database made anew under an old name has new type ids: Npgsql must learn them again.
            if (!CitextOid.TryGetValue(cs, out var known) || known != oid) { c.ReloadTypes(); CitextOid[cs] = oid; }
            return c;
        }
    }

    /// <summary>
    /// In this mapping scope_identity returns PostgreSQL's lastval, the last value any sequence
    /// gave in the session. So unlike SQL Server's SCOPE_IDENTITY, it is not limited to the current
    /// scope. isnull returns the common type of its two arguments, unlike SQL Server's ISNULL,
    /// which returns the type of the first.
    /// </summary>
    const string Setup = """
        create extension if not exists citext;
        -- bit columns are boolean: 1/0 may be assigned to them and compared with them
        update pg_cast set castcontext = 'a' where castsource = 'integer'::regtype and casttarget = 'boolean'::regtype;
        create or replace function tsql_booleq(boolean, int) returns boolean language sql immutable as 'select $1 = ($2 <> 0)';
        create or replace function tsql_boolne(boolean, int) returns boolean language sql immutable as 'select $1 <> ($2 <> 0)';
        do $$ begin
          create operator + (leftarg = text, rightarg = text, function = textcat);
          create operator = (leftarg = boolean, rightarg = int, function = tsql_booleq);
          create operator <> (leftarg = boolean, rightarg = int, function = tsql_boolne);
        exception when duplicate_function then null; end $$;
        -- count(*) is an int in SQL Server; the session's search_path puts public before pg_catalog
        create or replace function tsql_inc(int) returns int language sql immutable strict as 'select $1 + 1';
        create or replace aggregate count(*) (sfunc = tsql_inc, stype = int, initcond = '0');
        create or replace function isnull(anycompatible, anycompatible) returns anycompatible language sql immutable as 'select coalesce($1, $2)';
        create or replace function isnull(boolean, int) returns boolean language sql immutable as 'select coalesce($1, $2 <> 0)';
        create or replace function getdate() returns timestamp language sql as 'select clock_timestamp()::timestamp';
        create or replace function newid() returns uuid language sql as 'select gen_random_uuid()';
        create or replace function scope_identity() returns numeric language plpgsql as 'begin return lastval(); exception when others then return null; end';
        create or replace function tsql_name(text) returns text language sql immutable as $$select regexp_replace(lower(translate($1, '[]"', '')), '^dbo\.', '')$$;
        create or replace function col_length(text, text) returns int language sql stable as
          'select attlen::int from pg_attribute where attrelid = to_regclass(quote_ident(tsql_name($1))) and attname = lower($2) and not attisdropped';
        create or replace function tsql_part(text) returns text language sql immutable as $$select case
          when p in ('yy', 'yyyy') then 'year' when p in ('qq', 'q') then 'quarter' when p in ('mm', 'm') then 'month'
          when p in ('dy', 'y', 'dayofyear') then 'doy' when p in ('dd', 'd') then 'day' when p in ('wk', 'ww') then 'week'
          when p in ('dw', 'weekday') then 'dow' when p = 'hh' then 'hour' when p in ('mi', 'n') then 'minute'
          when p in ('ss', 's') then 'second' when p in ('ms', 'millisecond') then 'milliseconds' else p end from lower($1) p$$;
        create or replace function dateadd(text, float8, timestamp) returns timestamp language sql immutable as $$select $3 + $2 *
          case tsql_part($1) when 'quarter' then interval '3 months' when 'doy' then interval '1 day' when 'dow' then interval '1 day'
          when 'milliseconds' then interval '1 millisecond' else ('1 ' || tsql_part($1))::interval end$$;
        -- DBCC CHECKIDENT (t, RESEED, n), and the end of IDENTITY_INSERT (n null: past the largest value)
        create or replace function tsql_reseed(text, bigint) returns void language plpgsql as $$
        declare r regclass := to_regclass(quote_ident(tsql_name($1))); c text; n bigint := $2;
        begin
          select attname into c from pg_attribute where attrelid = r and attidentity in ('a', 'd') and not attisdropped;
          if c is null then return; end if;
          if n is null then execute format('select max(%I) from %s', c, r) into n; end if;
          if n is not null then execute format('alter table %s alter column %I restart with %s', r, c, n + 1); end if;
        end $$;
        create or replace procedure sp_rename(text, text, text default null) language plpgsql as $$
        declare x text := tsql_name($1);
        begin
          if lower($3) = 'column' then
            execute format('alter table %I rename column %I to %I', substring(x from '^(.*)\.'), substring(x from '[^.]*$'), lower($2));
          else
            execute format('alter table %I rename to %I', x, tsql_name($2));
          end if;
        end $$;
        """;
}

// One client's PostgreSQL session: runs the mapped statements one by one, each in autocommit.
class Session : IDisposable
{
    public readonly NpgsqlConnection Pg;
    public string LastSql;

    public Session(NpgsqlConnection pg) => Pg = pg;
    public void Dispose() => Pg.Dispose();

    public void Run(string text, Dictionary<string, (object, NpgsqlDbType)> ps, Tokens w, bool rpc)
    {
        foreach (var st in TSql.Translate(text)) Exec(st, ps, w, rpc, text);
    }

    void Exec(Stmt st, Dictionary<string, (object, NpgsqlDbType)> ps, Tokens w, bool rpc, string text)
    {
        if (st.Cond != null)
        {
            using var c = Command(st.Cond, ps);
            if (c.ExecuteScalar() is true) foreach (var b in st.Body) Exec(b, ps, w, rpc, text);
        }
        else if (st.Silent) { using var c = Command(st, ps); c.ExecuteNonQuery(); }
        else
        {
            using var c = Command(st, ps);
            using var r = c.ExecuteReader();
            if (r.FieldCount > 0) w.Rows(r, text, rpc);
            else
            {
                r.Close();
                bool dml = Regex.IsMatch(st.Sql, @"^\s*(insert|update|delete|merge)\b", RegexOptions.IgnoreCase);
                w.Done(rpc ? Tokens.DoneInProc : Tokens.DoneTok, dml ? 0x11 : 0x01, dml ? 0xC5 : 0, Math.Max(0, r.RecordsAffected));
            }
        }
    }

    NpgsqlCommand Command(Stmt st, Dictionary<string, (object, NpgsqlDbType)> ps)
    {
        LastSql = st.Sql;
        var cmd = new NpgsqlCommand(st.Sql, Pg) { CommandTimeout = 0 };
        foreach (var n in st.Names)
        {
            if (!ps.TryGetValue(n, out var v)) throw new InvalidOperationException($"Must declare the scalar variable \"@{n}\".");
            cmd.Parameters.Add(new NpgsqlParameter { Value = v.Item1, NpgsqlDbType = v.Item2 });
        }
        return cmd;
    }
}
