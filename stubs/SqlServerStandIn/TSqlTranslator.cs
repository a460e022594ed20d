// SQL Server stand-in (not SQL Server): turns the T-SQL that the service, MainMod and
// db/schema.sql send into PostgreSQL. GETDATE(), NEWID(), CHARINDEX() and '+' on text
// are functions and an operator that Program.cs creates in PostgreSQL's public schema.
using System.Text;

namespace SqlServerStandIn;

public enum TokKind { Space, Comment, Word, Str, Num, Param, Sym }

public readonly record struct Tok(TokKind Kind, string Text)
{
    public bool IsWord(string w) => Kind == TokKind.Word && Text.Equals(w, StringComparison.OrdinalIgnoreCase);
    public bool IsSym(string s) => Kind == TokKind.Sym && Text == s;
}

public enum StatementKind { Sql, Use, CreateDatabase, DropDatabase, NoOp }

public sealed class Statement
{
    public StatementKind Kind;
    public string Text = "";
    public string Database = "";
    public string Verb = "";
    public HashSet<string> Parameters = new();
}

public static class TSqlTranslator
{
    private static readonly HashSet<string> SelectListEnd = new(StringComparer.OrdinalIgnoreCase)
        { "from", "into", "where", "group", "having", "order", "union", "except", "intersect" };
    private static readonly HashSet<string> TableHints = new(StringComparer.OrdinalIgnoreCase)
        { "nolock", "readuncommitted", "rowlock", "updlock", "holdlock", "readpast" };

    public static List<Tok> Tokenize(string sql)
    {
        var toks = new List<Tok>();
        int i = 0;
        while (i < sql.Length)
        {
            char c = sql[i];
            int start = i;
            if (char.IsWhiteSpace(c))
            {
                while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
                toks.Add(new Tok(TokKind.Space, sql[start..i]));
            }
            else if (c == '-' && At(sql, i + 1) == '-')
            {
                while (i < sql.Length && sql[i] != '\n') i++;
                toks.Add(new Tok(TokKind.Comment, sql[start..i]));
            }
            else if (c == '/' && At(sql, i + 1) == '*')
            {
                int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? sql.Length : end + 2;
                toks.Add(new Tok(TokKind.Comment, sql[start..i]));
            }
            else if (c == '\'' || ((c == 'N' || c == 'n') && At(sql, i + 1) == '\''))
            {
                if (c != '\'') { i++; start = i; }
                i++;
                while (i < sql.Length && !(sql[i] == '\'' && At(sql, i + 1) != '\'')) i += sql[i] == '\'' ? 2 : 1;
                i = Math.Min(i + 1, sql.Length);
                toks.Add(new Tok(TokKind.Str, sql[start..i]));
            }
            else if (c == '[')
            {
                // A bracketed name ends at the first ], unlike SQL Server, where ]] inside
                // brackets stands for one ].
                int end = sql.IndexOf(']', i);
                i = end < 0 ? sql.Length : end + 1;
                string name = sql[(start + 1)..(i - 1)];
                toks.Add(new Tok(TokKind.Word, name.All(IsWordChar) ? name : "\"" + name + "\""));
            }
            else if (c == '"')
            {
                int end = sql.IndexOf('"', i + 1);
                i = end < 0 ? sql.Length : end + 1;
                toks.Add(new Tok(TokKind.Word, sql[start..i]));
            }
            else if (c == '@')
            {
                i++;
                while (i < sql.Length && (IsWordChar(sql[i]) || sql[i] == '@')) i++;
                toks.Add(new Tok(TokKind.Param, sql[start..i]));
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(sql, i + 1))))
            {
                while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                toks.Add(new Tok(TokKind.Num, sql[start..i]));
            }
            else if (IsWordChar(c))
            {
                while (i < sql.Length && IsWordChar(sql[i])) i++;
                toks.Add(new Tok(TokKind.Word, sql[start..i]));
            }
            else
            {
                string two = i + 1 < sql.Length ? sql.Substring(i, 2) : "";
                i += two is "<>" or "<=" or ">=" or "!=" or "||" or "::" ? 2 : 1;
                toks.Add(new Tok(TokKind.Sym, sql[start..i]));
            }
        }
        return toks;
    }

    private static char At(string s, int i) => i < s.Length ? s[i] : '\0';
    private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';

    // Splits a batch at the semicolons outside parentheses.
    public static List<List<Tok>> Split(string sql)
    {
        var result = new List<List<Tok>>();
        var current = new List<Tok>();
        int depth = 0;
        foreach (Tok t in Tokenize(sql))
        {
            if (t.IsSym("(")) depth++;
            if (t.IsSym(")")) depth--;
            // Statements are split only at semicolons, unlike SQL Server, which also separates
            // statements that have no semicolon between them. Such statements stay as one
            // statement here.
            if (t.IsSym(";") && depth <= 0)
            {
                result.Add(current);
                current = new List<Tok>();
                continue;
            }
            current.Add(t);
        }
        result.Add(current);
        return result.Where(s => s.Any(t => t.Kind is not (TokKind.Space or TokKind.Comment))).ToList();
    }

    public static Statement Translate(List<Tok> all)
    {
        var toks = all.Where(t => t.Kind is not (TokKind.Space or TokKind.Comment)).ToList();
        var st = new Statement { Verb = toks[0].Text.ToLowerInvariant() };
        if (toks[0].IsWord("use") && toks.Count == 2)
            return new Statement { Kind = StatementKind.Use, Database = Unquote(toks[1].Text) };
        if ((toks[0].IsWord("create") || toks[0].IsWord("drop")) && toks.Count == 3 && toks[1].IsWord("database"))
            return new Statement { Kind = toks[0].IsWord("create") ? StatementKind.CreateDatabase : StatementKind.DropDatabase, Database = Unquote(toks[2].Text) };
        // Every SET statement is answered as done without effect, unlike SQL Server, which applies
        // options such as NOCOUNT or XACT_ABORT.
        if (toks[0].IsWord("set"))
            return new Statement { Kind = StatementKind.NoOp };

        int n = toks.Count;
        var text = toks.Select(t => t.Text).ToArray();
        var before = new string[n];
        var after = new string[n];
        var depth = new int[n];
        for (int i = 0, d = 0; i < n; i++)
        {
            if (toks[i].IsSym(")")) d--;
            depth[i] = d;
            if (toks[i].IsSym("(")) d++;
        }
        int Close(int open) { int i = open + 1; while (i < n && !(toks[i].IsSym(")") && depth[i] == depth[open])) i++; return i; }
        int Comma(int from, int to, int d) { for (int i = from; i < to; i++) if (toks[i].IsSym(",") && depth[i] == d) return i; return to; }
        bool Next(int i, string sym) => i + 1 < n && toks[i + 1].IsSym(sym);

        for (int i = 0; i < n; i++)
        {
            Tok t = toks[i];
            if (t.Kind == TokKind.Param)
            {
                text[i] = t.Text.ToLowerInvariant();
                st.Parameters.Add(text[i][1..]);
            }
            else if (t.Kind != TokKind.Word) continue;
            else if (t.Text.StartsWith("##")) text[i] = "tempdb." + t.Text[2..];
            else if (t.IsWord("datetime") || t.IsWord("smalldatetime")) text[i] = "timestamp(3)";
            else if ((t.IsWord("varchar") || t.IsWord("nvarchar")) && Next(i, "(") && i + 3 < n && toks[i + 2].IsWord("max"))
            {
                text[i] = "text";
                text[i + 1] = text[i + 2] = text[i + 3] = "";
            }
            else if (t.IsWord("nvarchar")) text[i] = "varchar";
            else if (t.IsWord("nchar")) text[i] = "char";
            else if (t.IsWord("identity") && Next(i, "("))
            {
                // The seed and increment inside IDENTITY(...) are dropped, so numbering starts at
                // 1 and steps by 1, unlike SQL Server, which uses the given values.
                text[i] = "generated by default as identity";
                int close = Close(i + 1);
                for (int j = i + 1; j <= close; j++) text[j] = "";
                i = close;
            }
            else if (t.IsWord("with") && Next(i, "(") && i + 2 < n && TableHints.Contains(toks[i + 2].Text))
            {
                // Locking hints are removed from the statement, unlike SQL Server, which applies
                // them.
                int close = Close(i + 1);
                for (int j = i; j <= close; j++) text[j] = "";
                i = close;
            }
            else if (t.IsWord("isnull") && Next(i, "("))
            {
                // ISNULL gives the type of its first argument: a number as the second one is
                // written as a literal that PostgreSQL turns into that type.
                text[i] = "COALESCE";
                int close = Close(i + 1), comma = Comma(i + 2, close, depth[i] + 1);
                if (comma + 2 == close && toks[comma + 1].Kind == TokKind.Num) text[comma + 1] = "'" + toks[comma + 1].Text + "'";
            }
            else if (t.IsWord("count") && Next(i, "("))
            {
                // COUNT is an int on SQL Server, a bigint on PostgreSQL
                before[i] = "CAST(";
                after[Close(i + 1)] = " AS integer)";
            }
            else if (t.IsWord("convert") && Next(i, "("))
            {
                int close = Close(i + 1), comma = Comma(i + 2, close, depth[i] + 1), style = Comma(comma + 1, close, depth[i] + 1);
                string type = string.Concat(Enumerable.Range(i + 2, comma - i - 2).Select(j => text[j]));
                if (type.Equals("datetime", StringComparison.OrdinalIgnoreCase)) type = "timestamp(3)";
                text[i] = "CAST";
                for (int j = i + 2; j <= comma; j++) text[j] = "";
                // The style argument of CONVERT is discarded, unlike SQL Server, which uses it to
                // choose the date or number format.
                for (int j = style; j < close; j++) text[j] = "";
                before[close] = " AS " + type;
                i = comma;
            }
            else if (t.IsWord("insert"))
            {
                int j = i + 1;
                if (j < n && toks[j].IsWord("into")) j++;
                while (j + 1 < n && toks[j].Kind == TokKind.Word && toks[j + 1].IsSym(".")) j += 2;
                if (j + 2 < n && toks[j + 1].IsSym("(") && !toks[j + 2].IsWord("select"))
                {
                    // SQL Server ignores a qualifier in the column list: TB.Tipo is Tipo
                    int close = Close(j + 1);
                    for (int k = j + 2; k + 2 < close; k++)
                        if (toks[k].Kind == TokKind.Word && toks[k + 1].IsSym(".")) text[k] = text[k + 1] = "";
                }
            }
            else if (t.IsWord("select"))
            {
                TranslateSelect(i);
            }
        }

        void TranslateSelect(int sel)
        {
            int d = depth[sel];
            int end = sel + 1;
            while (end < n && depth[end] >= d && !(depth[end] == d && (toks[end].IsWord("union") || toks[end].IsWord("except") || toks[end].IsWord("intersect")))) end++;
            int i = sel + 1;
            if (i < n && (toks[i].IsWord("distinct") || toks[i].IsWord("all"))) i++;
            if (i < n && toks[i].IsWord("top"))
            {
                int last = toks[i + 1].IsSym("(") ? Close(i + 1) : i + 1;
                string limit = string.Concat(Enumerable.Range(i + 1, last - i).Select(j => toks[j].Text));
                for (int j = i; j <= last; j++) text[j] = "";
                if (end < n) before[end] = " LIMIT " + limit + " ";
                else after[n - 1] = (after[n - 1] ?? "") + " LIMIT " + limit;
                i = last + 1;
            }
            // alias = expression  ->  expression AS alias
            while (i < end)
            {
                int itemEnd = i;
                while (itemEnd < end && !(depth[itemEnd] == d && (toks[itemEnd].IsSym(",") || (toks[itemEnd].Kind == TokKind.Word && SelectListEnd.Contains(toks[itemEnd].Text))))) itemEnd++;
                if (itemEnd - i > 2 && toks[i].Kind == TokKind.Word && toks[i + 1].IsSym("="))
                {
                    text[i] = text[i + 1] = "";
                    after[itemEnd - 1] = (after[itemEnd - 1] ?? "") + " AS " + toks[i].Text;
                }
                if (itemEnd >= end || !toks[itemEnd].IsSym(",")) break;
                i = itemEnd + 1;
            }
        }

        // Rebuilds the text with the spaces and comments of the original statement.
        var sb = new StringBuilder();
        int s = 0;
        foreach (Tok t in all)
        {
            if (t.Kind is TokKind.Space or TokKind.Comment) { sb.Append(t.Kind == TokKind.Space ? t.Text : " "); continue; }
            sb.Append(before[s]).Append(text[s]).Append(after[s]);
            s++;
        }
        st.Text = sb.ToString();
        return st;
    }

    public static string Unquote(string name) => name.Trim('"', '[', ']');
}
