// Stand-in for SQL Server: turns the T-SQL that the site sends into PostgreSQL statements.
// String literals are set aside first, so that the rewrites never touch quoted text; what PostgreSQL
// can do through the functions and operators created by Program.Setup is left as written.
using System.Text;
using System.Text.RegularExpressions;

// One PostgreSQL statement, with the T-SQL parameter names ($1, $2... in order); or an IF with its body.
class Stmt
{
    public string Sql = "";
    public List<string> Names = new();
    public bool Silent;          // run without sending a result (DBCC, IDENTITY_INSERT bookkeeping)
    public Stmt Cond;            // IF: the condition as "select <cond>", then Body
    public List<Stmt> Body;
}

static class TSql
{
    const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    static readonly HashSet<string> Starters = new() { "select", "insert", "update", "delete", "exec", "execute", "create", "alter", "drop", "begin", "set", "print", "dbcc", "declare", "truncate" };

    public static List<Stmt> Translate(string batch)
    {
        var lits = new List<string>();
        var text = Protect(batch, lits);
        List<Stmt> list = new(), post = new();
        foreach (var s in Split(text)) Add(s, lits, list, post);
        list.AddRange(post);
        return list;
    }

    static bool IsWord(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#';

    // Literals become \u0001n\u0002 (N'..' loses its N), [names] and "names" become "lower-case" names,
    // comments go.
    static string Protect(string s, List<string> lits)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            char next = i + 1 < s.Length ? s[i + 1] : '\0';
            if (c == '\'')
            {
                int j = i + 1;
                while (j < s.Length && (s[j] != '\'' || (j + 1 < s.Length && s[j + 1] == '\'' && ++j > 0))) j++;
                if (sb.Length > 0 && (sb[^1] == 'N' || sb[^1] == 'n') && (sb.Length == 1 || !IsWord(sb[^2]))) sb.Length--;
                lits.Add(s.Substring(i, Math.Min(j + 1, s.Length) - i));
                sb.Append('\u0001').Append(lits.Count - 1).Append('\u0002');
                i = j;
            }
            else if (c == '[' || c == '"')
            {
                int j = s.IndexOf(c == '[' ? ']' : '"', i + 1);
                if (j < 0) j = s.Length;
                sb.Append('"').Append(s.Substring(i + 1, j - i - 1).ToLowerInvariant()).Append('"');
                i = j;
            }
            else if (c == '-' && next == '-')
            {
                while (i < s.Length && s[i] != '\n') i++;
                sb.Append('\n');
            }
            else if (c == '/' && next == '*')
            {
                int j = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = j < 0 ? s.Length : j + 1;
                sb.Append(' ');
            }
            else sb.Append(c);
        }
        return sb.ToString();
    }

    // Splits on ';' outside parentheses and BEGIN/CASE ... END blocks.
    static List<string> Split(string s)
    {
        var parts = new List<string>();
        int depth = 0, block = 0, start = 0;
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c == '"') { int j = s.IndexOf('"', i + 1); i = j < 0 ? s.Length : j; }
            else if (c == '(') depth++;
            else if (c == ')') depth--;
            else if (c == ';' && depth == 0 && block == 0) { parts.Add(s[start..i]); start = i + 1; }
            else if (char.IsLetter(c) && (i == 0 || !IsWord(s[i - 1])))
            {
                int j = i;
                while (j < s.Length && IsWord(s[j])) j++;
                var w = s[i..j].ToLowerInvariant();
                if (w == "case" || w == "begin") block++;
                else if (w == "end") block--;
                i = j - 1;
            }
        }
        parts.Add(s[start..]);
        return parts;
    }

    // Where the condition of an IF ends: the first statement keyword outside parentheses.
    static int CondEnd(string s, int from)
    {
        int depth = 0;
        for (int i = from; i < s.Length; i++)
        {
            char c = s[i];
            if (c == '"') { int j = s.IndexOf('"', i + 1); i = j < 0 ? s.Length : j; }
            else if (c == '(') depth++;
            else if (c == ')') depth--;
            else if (char.IsLetter(c) && !IsWord(s[i - 1]))
            {
                int j = i;
                while (j < s.Length && IsWord(s[j])) j++;
                if (depth == 0 && Starters.Contains(s[i..j].ToLowerInvariant())) return i;
                i = j - 1;
            }
        }
        return s.Length;
    }

    static string Restore(string s, List<string> lits) =>
        Regex.Replace(s, "\u0001(\\d+)\u0002", m => lits[int.Parse(m.Groups[1].Value)]);

    // A table name as a string literal, for the functions that take one.
    static string NameLit(string t, List<string> lits) =>
        t.StartsWith('\u0001') ? Restore(t, lits) : "'" + t.Replace("'", "''") + "'";

    static void Add(string s, List<string> lits, List<Stmt> list, List<Stmt> post)
    {
        s = s.Trim();
        if (s.Length == 0) return;
        Match m;
        if (Regex.IsMatch(s, @"^if\b", I))
        {
            int k = CondEnd(s, 2);
            var st = new Stmt { Cond = Map("select " + s[2..k], lits), Body = new() };
            var body = s[k..].Trim();
            var b = Regex.Match(body, @"^begin\b(.*)\bend$", I);
            foreach (var p in b.Success ? Split(b.Groups[1].Value) : new List<string> { body }) Add(p, lits, st.Body, post);
            list.Add(st);
        }
        else if ((m = Regex.Match(s, @"^set\s+identity_insert\s+(\S+)\s+(on|off)$", I)).Success)
            // PostgreSQL takes explicit values in identity columns; afterwards the counter moves past them.
            post.Add(new Stmt { Sql = $"select tsql_reseed({NameLit(m.Groups[1].Value, lits)}, null)", Silent = true });
        else if (Regex.IsMatch(s, @"^(set|use|print)\b", I))
            return; // session options (NOCOUNT, ANSI_NULLS...), USE and PRINT have nothing to do here
        else if ((m = Regex.Match(s, @"^dbcc\s+checkident\s*\(\s*([^,]+?)\s*,\s*reseed\s*,\s*(\d+)\s*\)$", I)).Success)
            list.Add(new Stmt { Sql = $"select tsql_reseed({NameLit(m.Groups[1].Value, lits)}, {m.Groups[2].Value})", Silent = true });
        else
            list.Add(Map(Regex.Replace(s, @"^exec(?:ute)?\s+(\w+)\s*(.*)$", "call $1($2)", I), lits));
    }

    static Stmt Map(string s, List<string> lits)
    {
        s = Regex.Replace(s, @"(\bwith\s*)?\(\s*nolock\s*\)", "", I);
        s = Regex.Replace(s, @"(\bdbo\b|""dbo"")\s*\.\s*", "", I);
        s = Regex.Replace(s, @"\bdateadd\s*\(\s*(\w+)\s*,", "dateadd('$1',", I);
        if (Regex.IsMatch(s, @"^(create|alter)\s+table\b", I)) s = Ddl(s);
        s = Top(s);
        var st = new Stmt();
        s = Regex.Replace(s, @"@(\w+)", m =>
        {
            var n = m.Groups[1].Value.ToLowerInvariant();
            if (!st.Names.Contains(n)) st.Names.Add(n);
            return "$" + (st.Names.IndexOf(n) + 1);
        });
        st.Sql = Restore(s, lits);
        return st;
    }

    // SELECT TOP n / TOP (n) becomes LIMIT n at the end of the same query level.
    static string Top(string s)
    {
        Match m;
        while ((m = Regex.Match(s, @"\bselect\s+(distinct\s+)?top\s*(?:\(\s*([^)]+?)\s*\)|(\d+))", I)).Success)
        {
            int depth = 0, end = m.Index + m.Length;
            for (; end < s.Length; end++)
                if (s[end] == '(') depth++;
                else if (s[end] == ')' && depth-- == 0) break;
            var n = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
            s = s[..m.Index] + "select " + m.Groups[1].Value + s[(m.Index + m.Length)..end] + " limit " + n + " " + s[end..];
        }
        return s;
    }

    // Storage options that PostgreSQL has no use for.
    static string Clean(string s)
    {
        s = Regex.Replace(s, @"\bwith\s*\([^)]*\)", "", I);
        s = Regex.Replace(s, @"\b(textimage_on|on)\s+""primary""", "", I);
        return Regex.Replace(s, @"\b(non)?clustered\b", "", I);
    }

    static string Ddl(string s)
    {
        s = Clean(s);
        s = Regex.Replace(s, @"(\w|"")\s+(asc|desc)\b", "$1", I);
        s = Regex.Replace(s, @"\bidentity\s*\(\s*(-?\d+)\s*,\s*(-?\d+)\s*\)", "generated by default as identity (start with $1 increment by $2)", I);
        s = Regex.Replace(s, @"\bidentity\b(?!\s*\()", "generated by default as identity", I);
        // A type follows a column name, which follows "(", "," , ADD or ALTER COLUMN.
        s = Regex.Replace(s, @"(?<=(?:\(|,|\badd|\bcolumn)\s*(?:""[^""]*""|\w+)\s+)""?([a-z]\w*)""?(\s*\([^)]*\))?",
            m => MapType(m.Groups[1].Value.ToLowerInvariant(), m.Groups[2].Value) ?? m.Value, I);
        var add = Regex.Match(s, @"^alter\s+table\s+\S+\s+add\s", I);
        if (!add.Success) return s;
        // ALTER TABLE t ADD a int, b int: PostgreSQL wants ADD before each column.
        var sb = new StringBuilder(s[..add.Length]);
        int depth = 0;
        foreach (var c in s[add.Length..])
        {
            depth += c == '(' ? 1 : c == ')' ? -1 : 0;
            sb.Append(c == ',' && depth == 0 ? ", add " : c.ToString());
        }
        return sb.ToString();
    }

    static string MapType(string t, string args) => t switch
    {
        "int" or "integer" => "int",
        "bigint" => "bigint",
        "smallint" or "tinyint" => "smallint",
        "bit" => "boolean",
        "decimal" or "numeric" => "numeric" + args,
        "money" => "numeric(19,4)",
        "smallmoney" => "numeric(10,4)",
        "float" => "double precision",
        "real" => "real",
        "datetime" or "datetime2" or "smalldatetime" or "date" => "timestamp",
        "nvarchar" or "varchar" or "char" or "nchar" or "ntext" or "text" or "sysname" => "citext",
        "varbinary" or "binary" or "image" => "bytea",
        "uniqueidentifier" => "uuid",
        _ => null
    };

    // The name a result column gets: SQL Server names only columns and aliases, not expressions.
    public static string ColumnName(string pgName, string text)
    {
        var m = Regex.Match(text, @"(?<![\w@])" + Regex.Escape(pgName) + @"\b(?!\s*\()", RegexOptions.IgnoreCase);
        if (m.Success) return m.Value;
        return Regex.IsMatch(text, @"(?<!\(\s*)\*") ? pgName : "";
    }
}
