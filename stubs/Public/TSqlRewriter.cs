// Replaces SQL Server's T-SQL dialect: rewrites each text, token by token, into PostgreSQL just before it runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Cloud.Public
{
    /// <summary>
    /// Token-level T-SQL to PostgreSQL rewriting; string literals and comments pass untouched.
    /// Rules: [name] to name; (nolock) dropped; TOP n to LIMIT n at the end of its (sub)query;
    /// CAST(x AS BIT) to int; CONVERT(type, x) to CAST; MERGE gets INTO and loses the alias of its SET targets;
    /// UPDATE alias SET … FROM table alias … to UPDATE table alias SET … FROM … WHERE …;
    /// DELETE t WHERE … and DELETE alias FROM … to DELETE FROM … [USING …]; #temp tables quoted, and made
    /// TEMP by SELECT … INTO and CREATE TABLE; a bare or EXEC procedure call to SELECT proc(cast(arg as text), …).
    /// A batch with IF or DECLARE is split into steps (Split) that DbFactory runs one by one.
    /// </summary>
    public static class TSqlRewriter
    {
        /// <summary>One step of a batch: a statement, an assignment SELECT @var = …, or IF cond with its body.</summary>
        public class Step
        {
            public string Sql;
            public string Variable;
            public string Condition;
            public List<Step> Body;
        }

        private static readonly string[] statementWords = { "select", "insert", "update", "delete", "merge", "if", "declare", "drop", "truncate", "create", "exec", "execute", "with", "begin", "end", "set" };

        private enum Kind { Space, Comment, String, Quoted, Word, Number, Symbol }

        private class Token
        {
            public Kind Kind;
            public string Text;
            public Token(Kind kind, string text) { Kind = kind; Text = text; }
            public bool Is(string word) { return Kind == Kind.Word && Text.Equals(word, StringComparison.OrdinalIgnoreCase); }
            public override string ToString() { return Text; }
        }

        public static string Rewrite(string sql)
        {
            List<Token> t = Tokenize(sql);
            for (int i = 0; i + 1 < t.Count; i++)
            {
                // "1AND": T-SQL ends a number at a letter, PostgreSQL refuses the junk.
                if (t[i].Kind == Kind.Number && t[i + 1].Kind == Kind.Word) t[i].Text += " ";
            }
            Brackets(t);
            NoLock(t);
            ThreePartNames(t);
            Separate(t);
            Procedures(t);
            Top(t);
            Converts(t);
            IsNullNumbers(t);
            CastBit(t);
            Merge(t);
            UpdateFrom(t);
            TempTables(t);
            return string.Concat(t);
        }

        /// <summary>Whether the text is a batch that needs Split: it has IF or DECLARE outside parentheses.</summary>
        public static bool IsScript(string sql)
        {
            int depth = 0;
            string previous = "";
            foreach (Token x in Tokenize(sql))
            {
                if (x.Text == "(") depth++;
                else if (x.Text == ")") depth--;
                else if (depth == 0 && ((x.Is("if") && previous != "table") || x.Is("declare"))) return true;
                if (x.Kind == Kind.Word) previous = x.Text.ToLowerInvariant();
            }
            return false;
        }

        /// <summary>
        /// db.dbo.table becomes db.table: each database is a schema. A "," right before ")" (a column list
        /// T-SQL tolerates) is dropped.
        /// </summary>
        private static void ThreePartNames(List<Token> t)
        {
            for (int i = 0; i + 3 < t.Count; i++)
            {
                if (t[i].Kind == Kind.Word && t[i + 1].Text == "." && t[i + 2].Is("dbo") && t[i + 3].Text == "." && (i == 0 || t[i - 1].Text != "."))
                {
                    t.RemoveRange(i + 1, 2);
                }
                int close = Next(t, i);
                if (t[i].Text == "," && close < t.Count && t[close].Text == ")") t[i].Text = "";
            }
        }

        /// <summary>Puts ";" between statements that T-SQL lets follow each other without one.</summary>
        private static void Separate(List<Token> t)
        {
            int depth = 0, cases = 0;
            bool with = false, first = true, create = false;
            string previous = "";
            for (int i = 0; i < t.Count; i++)
            {
                Token x = t[i];
                if (x.Text == "(") depth++;
                else if (x.Text == ")") depth--;
                else if (x.Text == ";") first = true;
                else if (x.Is("case")) cases++;
                else if (x.Is("end") && cases > 0) cases--;
                else if (depth == 0 && x.Kind == Kind.Word)
                {
                    bool dml = x.Is("insert") || x.Is("update") || x.Is("delete") || x.Is("merge");
                    if (first)
                    {
                        with = x.Is("with");
                        create = x.Is("create");
                        first = false;
                    }
                    else if (x.Is("select") && create && previous != "as")
                    {
                        // CREATE TABLE t (…) SELECT …: the SELECT is the next statement.
                        t.Insert(i++, new Token(Kind.Symbol, ";"));
                        create = false;
                    }
                    else if (dml && with)
                    {
                        with = false;
                    }
                    else if ((dml && previous != "then") || x.Is("drop") || x.Is("create") || x.Is("truncate"))
                    {
                        t.Insert(i++, new Token(Kind.Symbol, ";"));
                        with = false;
                    }
                }
                if (x.Kind == Kind.Word) previous = x.Text.ToLowerInvariant();
            }
        }

        /// <summary>Splits a T-SQL batch into steps; each step's text is still T-SQL.</summary>
        public static List<Step> Split(string sql)
        {
            List<Token> t = Tokenize(sql);
            int i = 0;
            return Steps(t, ref i, false);
        }

        private static List<Step> Steps(List<Token> t, ref int i, bool block)
        {
            List<Step> steps = new List<Step>();
            while (true)
            {
                while (i < t.Count && (t[i].Kind == Kind.Space || t[i].Kind == Kind.Comment || t[i].Text == ";")) i++;
                if (i >= t.Count) return steps;
                if (t[i].Is("end") && block)
                {
                    i++;
                    return steps;
                }
                Step step = new Step();
                if (t[i].Is("if"))
                {
                    int start = ++i;
                    i = StatementEnd(t, i, true);
                    step.Condition = Text(t, start, i);
                    int body = Next(t, i - 1);
                    if (body < t.Count && t[body].Is("begin"))
                    {
                        i = body + 1;
                        step.Body = Steps(t, ref i, true);
                    }
                    else
                    {
                        int end = StatementEnd(t, i + 1, false);
                        step.Body = new List<Step> { new Step { Sql = Text(t, i, end) } };
                        i = end;
                    }
                }
                else if (t[i].Is("declare"))
                {
                    i = StatementEnd(t, i + 1, false);
                    continue;
                }
                else
                {
                    int start = i, end = StatementEnd(t, i + 1, false);
                    int v = Next(t, start), eq = Next(t, v);
                    if (t[start].Is("select") && v < end && t[v].Text.StartsWith("@") && eq < end && t[eq].Text == "=")
                    {
                        step.Variable = t[v].Text.Substring(1);
                        step.Sql = "select " + Text(t, eq + 1, end);
                    }
                    else
                    {
                        step.Sql = Text(t, start, end);
                    }
                    i = end;
                }
                steps.Add(step);
            }
        }

        /// <summary>
        /// Where a statement (or an IF condition) that starts at i ends: at ";" or, outside parentheses, at the next
        /// statement word (T-SQL needs no ";"), except INSERT/UPDATE/DELETE after THEN (MERGE) and the statement a WITH leads to.
        /// </summary>
        private static int StatementEnd(List<Token> t, int i, bool condition)
        {
            int depth = 0, cases = 0, start = i - 1;
            while (start > 0 && t[start].Kind == Kind.Space) start--;
            bool with = start >= 0 && t[start].Is("with");
            string previous = "";
            for (; i < t.Count; i++)
            {
                if (t[i].Text == "(") depth++;
                else if (t[i].Text == ")") depth--;
                else if (depth == 0 && t[i].Text == ";") return i;
                else if (t[i].Is("case")) cases++;
                else if (t[i].Is("end") && cases > 0) cases--;
                else if (depth == 0 && t[i].Kind == Kind.Word && Array.IndexOf(statementWords, t[i].Text.ToLowerInvariant()) >= 0)
                {
                    bool dml = t[i].Is("insert") || t[i].Is("update") || t[i].Is("delete") || t[i].Is("merge");
                    if (t[i].Is("if") && previous == "table") continue;
                    if (condition || t[i].Is("if") || t[i].Is("end") || t[i].Is("declare") || t[i].Is("begin")) return i;
                    if (dml && with) with = false;
                    else if ((dml && previous != "then") || t[i].Is("drop") || t[i].Is("create") || t[i].Is("truncate") || t[i].Is("exec")) return i;
                }
                if (t[i].Kind == Kind.Word) previous = t[i].Text.ToLowerInvariant();
            }
            return i;
        }

        private static string Text(List<Token> t, int from, int to)
        {
            return string.Concat(t.Skip(from).Take(to - from));
        }

        /// <summary>The distinct @names a text binds (not @@names).</summary>
        public static IEnumerable<string> ParameterNames(string sql)
        {
            return Tokenize(sql).Where(x => x.Kind == Kind.Word && x.Text.StartsWith("@") && !x.Text.StartsWith("@@") && x.Text.Length > 1)
                .Select(x => x.Text.Substring(1)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static List<Token> Tokenize(string sql)
        {
            List<Token> list = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int start = i;
                Kind kind;
                if (char.IsWhiteSpace(c))
                {
                    while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
                    kind = Kind.Space;
                }
                else if (c == '-' && At(sql, i + 1) == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    kind = Kind.Comment;
                }
                else if (c == '/' && At(sql, i + 1) == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 2;
                    kind = Kind.Comment;
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && At(sql, i + 1) == '\''))
                {
                    i = c == '\'' ? i + 1 : i + 2;
                    while (i < sql.Length)
                    {
                        if (sql[i] == '\'' && At(sql, i + 1) == '\'') i += 2;
                        else if (sql[i++] == '\'') break;
                    }
                    kind = Kind.String;
                }
                else if (c == '"' || c == '[')
                {
                    char close = c == '"' ? '"' : ']';
                    int end = sql.IndexOf(close, i + 1);
                    i = end < 0 ? sql.Length : end + 1;
                    kind = Kind.Quoted;
                }
                else if (char.IsDigit(c))
                {
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    kind = Kind.Number;
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                    kind = Kind.Word;
                }
                else
                {
                    i++;
                    kind = Kind.Symbol;
                }
                list.Add(new Token(kind, sql.Substring(start, i - start)));
            }
            return list;
        }

        private static char At(string s, int i) { return i < s.Length ? s[i] : '\0'; }

        private static int Next(List<Token> t, int i)
        {
            i++;
            while (i < t.Count && (t[i].Kind == Kind.Space || t[i].Kind == Kind.Comment)) i++;
            return i;
        }

        /// <summary>Whether t[i] calls the function name; open, the first comma at its own level (or -1) and the closing bracket.</summary>
        private static bool Call(List<Token> t, int i, string name, out int open, out int comma, out int close)
        {
            open = Next(t, i);
            comma = -1;
            close = open;
            if (!t[i].Is(name) || open >= t.Count || t[open].Text != "(") return false;
            for (int depth = 0; close < t.Count; close++)
            {
                if (t[close].Text == "(") depth++;
                else if (t[close].Text == ")" && --depth == 0) break;
                else if (depth == 1 && t[close].Text == "," && comma < 0) comma = close;
            }
            return true;
        }

        /// <summary>CONVERT(type, x) becomes CAST(x AS type); NVARCHAR(MAX) and NVARCHAR become varchar.</summary>
        private static void Converts(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!Call(t, i, "convert", out int open, out int comma, out int close) || comma < 0 || close >= t.Count) continue;
                string type = Text(t, open + 1, comma).Trim().ToLowerInvariant().Replace(" ", "");
                type = type == "nvarchar(max)" || type == "varchar(max)" || type == "nvarchar" ? "varchar" : type.Replace("nvarchar", "varchar");
                for (int k = open + 1; k <= comma; k++) t[k].Text = "";
                t[i].Text = "cast";
                t[close].Text = " as " + type + ")";
            }
        }

        /// <summary>
        /// ISNULL(x, 0) becomes ISNULL(x, '0'): T-SQL gives the result the first argument's type, so the number
        /// must fit a text column as well as a numeric one.
        /// </summary>
        private static void IsNullNumbers(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!Call(t, i, "isnull", out _, out int comma, out int k)) continue;
                int number = comma < 0 ? -1 : Next(t, comma);
                if (number >= 0 && number < t.Count && t[number].Kind == Kind.Number && Next(t, number) == k)
                {
                    t[number].Text = "'" + t[number].Text + "'";
                }
            }
        }

        /// <summary>CAST(x AS BIT) casts to int, which compares with 0 and 1; AS NVARCHAR to varchar; a column alias AS 'x' becomes AS "x".</summary>
        private static void CastBit(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                int b = Next(t, i);
                if (!t[i].Is("as") || b >= t.Count) continue;
                if (t[b].Is("bit")) t[b].Text = "int";
                else if (t[b].Is("nvarchar")) t[b].Text = "varchar";
                else if (t[b].Kind == Kind.String && t[b].Text.StartsWith("'")) t[b].Text = "\"" + t[b].Text.Trim('\'') + "\"";
            }
        }

        /// <summary>MERGE target … becomes MERGE INTO target …; "UPDATE SET a.col =" loses the alias.</summary>
        private static void Merge(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("merge")) continue;
                int n = Next(t, i);
                if (n < t.Count && !t[n].Is("into")) t[i].Text += " into";
                for (int k = n; k < t.Count && t[k].Text != ";"; k++)
                {
                    if (t[k].Is("merge")) break;
                    int set = Next(t, k);
                    if (t[k].Is("update") && set < t.Count && t[set].Is("set")) StripSetAliases(t, set, null);
                }
            }
        }

        /// <summary>In the SET list that starts at set, "alias.col =" becomes "col =" (any alias when alias is null).</summary>
        private static void StripSetAliases(List<Token> t, int set, string alias)
        {
            int depth = 0, cases = 0;
            bool target = true;
            for (int k = set + 1; k < t.Count; k++)
            {
                string x = t[k].Text;
                if (x == "(") depth++;
                else if (x == ")" && --depth < 0) return;
                else if (depth > 0) continue;
                else if (t[k].Is("case")) cases++;
                else if (t[k].Is("end") && cases > 0) cases--;
                else if (cases > 0) continue;
                else if (x == ";" || t[k].Is("from") || t[k].Is("where") || t[k].Is("when")) return;
                else if (x == ",") target = true;
                else if (target && t[k].Kind == Kind.Word)
                {
                    int dot = Next(t, k);
                    if (dot < t.Count && t[dot].Text == "." && (alias == null || t[k].Text.Equals(alias, StringComparison.OrdinalIgnoreCase)))
                    {
                        t[k].Text = "";
                        t[dot].Text = "";
                    }
                    target = false;
                }
            }
        }

        /// <summary>
        /// UPDATE a SET … FROM t a [, …| JOIN …] WHERE … becomes UPDATE t a SET … [FROM …] WHERE …: the target
        /// leaves the FROM list, and its join condition, if any, joins the WHERE.
        /// </summary>
        private static void UpdateFrom(List<Token> t)
        {
            for (int u = 0; u < t.Count; u++)
            {
                bool delete = t[u].Is("delete");
                if (!t[u].Is("update") && !delete) continue;
                int a = Next(t, u), set = Next(t, a);
                if (delete && a < t.Count && t[a].Kind == Kind.Word && !t[a].Is("from"))
                {
                    // DELETE t WHERE …: T-SQL's FROM is optional.
                    if (set >= t.Count || !t[set].Is("from"))
                    {
                        t[u].Text += " from";
                        continue;
                    }
                }
                else if (delete)
                {
                    continue;
                }
                if (set >= t.Count || !(t[set].Is("set") || delete) || t[a].Kind != Kind.Word) continue;
                int from = delete ? set : -1, where = -1, end = set + 1, depth = 0, cases = 0;
                for (; end < t.Count; end++)
                {
                    if (t[end].Text == "(") depth++;
                    else if (t[end].Text == ")" && --depth < 0) break;
                    else if (depth > 0) continue;
                    else if (t[end].Is("case")) cases++;
                    else if (t[end].Is("end") && cases > 0) cases--;
                    else if (t[end].Text == ";" || (end > set + 1 && t[end].Kind == Kind.Word && Array.IndexOf(statementWords, t[end].Text.ToLowerInvariant()) >= 0 && !t[end].Is("select") && !t[end].Is("set"))) break;
                    else if (t[end].Is("from") && from < 0) from = end;
                    else if (t[end].Is("where") && from >= 0 && where < 0) where = end;
                }
                if (from < 0) continue;
                string alias = t[a].Text;
                int stop = where < 0 ? end : where;
                // Find "table alias", "table AS alias" or the bare table named as the target, outside parentheses.
                int item = -1, itemEnd = -1;
                depth = 0;
                for (int k = from + 1; k < stop; k++)
                {
                    if (t[k].Text == "(") depth++;
                    else if (t[k].Text == ")") depth--;
                    if (depth != 0 || t[k].Kind != Kind.Word && t[k].Kind != Kind.Quoted) continue;
                    int start = k;
                    while (Next(t, k) < stop && t[Next(t, k)].Text == ".") k = Next(t, Next(t, k));
                    int n = Next(t, k);
                    if (n < stop && t[n].Is("as")) n = Next(t, n);
                    bool named = n < stop && t[n].Text.Equals(alias, StringComparison.OrdinalIgnoreCase);
                    bool bare = !named && t[k].Text.Equals(alias, StringComparison.OrdinalIgnoreCase) && (n >= stop || t[n].Text == "," || t[n].Is("inner") || t[n].Is("join") || t[n].Is("left"));
                    if (named || bare)
                    {
                        item = start;
                        itemEnd = named ? n + 1 : k + 1;
                        break;
                    }
                    k = n - 1;
                }
                if (item < 0) continue;
                string target = Text(t, item, itemEnd);
                string condition = null;
                int before = item - 1;
                while (t[before].Kind == Kind.Space) before--;
                int after = Next(t, itemEnd - 1);
                List<int> blank = Enumerable.Range(item, itemEnd - item).ToList();
                if (t[before].Text == ",")
                {
                    blank.Add(before);
                }
                else if (after < stop && t[after].Text == ",")
                {
                    blank.Add(after);
                }
                else if (t[before].Is("join"))
                {
                    // … JOIN t a ON cond: the join and its condition leave; the condition goes to WHERE.
                    int j = before;
                    while (j > from && !(t[j].Is("inner") || (t[j].Text == "," ) || t[j].Is("from"))) j--;
                    int on = Next(t, itemEnd - 1), condEnd = JoinEnd(t, on + 1, stop);
                    condition = Text(t, on + 1, condEnd);
                    blank.AddRange(Enumerable.Range(t[j].Is("inner") ? j : before, condEnd - (t[j].Is("inner") ? j : before)));
                }
                else if (after < stop && (t[after].Is("inner") || t[after].Is("join")))
                {
                    // FROM t a JOIN o b ON cond: "t a JOIN" leaves, "o b" stays first, the condition goes to WHERE.
                    int join = t[after].Is("join") ? after : Next(t, after);
                    int other = Next(t, join), on = other;
                    while (on < stop && !t[on].Is("on")) on++;
                    int condEnd = JoinEnd(t, on + 1, stop);
                    condition = Text(t, on + 1, condEnd);
                    blank.AddRange(Enumerable.Range(itemEnd, join + 1 - itemEnd));
                    blank.AddRange(Enumerable.Range(on, condEnd - on));
                }
                bool emptyFrom = t.Skip(from + 1).Take(stop - from - 1).Select((x, k) => blank.Contains(from + 1 + k) || x.Kind == Kind.Space || x.Kind == Kind.Comment).All(b => b);
                foreach (int k in blank) t[k].Text = "";
                if (emptyFrom) t[from].Text = "";
                else if (delete) t[from].Text = "using";
                if (condition != null)
                {
                    if (where >= 0) t[where].Text = "where (" + condition + ") and";
                    else t.Insert(end, new Token(Kind.Space, " where " + condition + " "));
                }
                if (delete)
                {
                    t[a].Text = "from " + target;
                    continue;
                }
                StripSetAliases(t, set, alias);
                t[a].Text = target;
            }
        }

        /// <summary>#name becomes "#name"; SELECT … INTO #name and CREATE TABLE #name make a TEMP table.</summary>
        private static void TempTables(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Kind != Kind.Word || !t[i].Text.StartsWith("#")) continue;
                int before = i - 1;
                while (before >= 0 && (t[before].Kind == Kind.Space || t[before].Kind == Kind.Comment)) before--;
                int word = before - 1;
                while (word >= 0 && (t[word].Kind == Kind.Space || t[word].Kind == Kind.Comment)) word--;
                bool into = before >= 0 && t[before].Is("into") && !(word >= 0 && (t[word].Is("insert") || t[word].Is("merge")));
                bool create = before >= 0 && t[before].Is("table") && word >= 0 && t[word].Is("create");
                if (into) t[before].Text += " temp";
                if (create) t[word].Text += " temp";
                t[i].Text = "\"" + t[i].Text.ToLowerInvariant() + "\"";
            }
        }

        /// <summary>
        /// A statement that is a bare procedure name, or EXEC name, with its arguments becomes
        /// SELECT name(cast(arg as text), …): the procedures are PostgreSQL functions taking text.
        /// </summary>
        private static void Procedures(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Kind == Kind.Space || t[i].Kind == Kind.Comment) continue;
                int name = t[i].Is("exec") || t[i].Is("execute") ? Next(t, i) : i;
                bool procedure = name < t.Count && t[name].Kind == Kind.Word && !t[name].Text.StartsWith("@")
                    && (name != i || Array.IndexOf(keywords, t[name].Text.ToLowerInvariant()) < 0);
                int end = i;
                while (end < t.Count && t[end].Text != ";") end++;
                if (procedure)
                {
                    List<string> args = new List<string>();
                    int depth = 0, start = name + 1;
                    for (int k = name + 1; k <= end; k++)
                    {
                        if (k < end && t[k].Text == "(") depth++;
                        else if (k < end && t[k].Text == ")") depth--;
                        else if (k == end || (depth == 0 && t[k].Text == ","))
                        {
                            string arg = Text(t, start, k).Trim();
                            if (arg != "") args.Add("cast(" + arg + " as text)");
                            start = k + 1;
                        }
                    }
                    string call = "select " + t[name].Text + "(" + string.Join(", ", args) + ")";
                    for (int k = i; k < end; k++) t[k].Text = "";
                    t[i].Text = call;
                }
                i = end;
            }
        }

        private static readonly string[] keywords = { "select", "insert", "update", "delete", "merge", "with", "if", "declare", "drop", "truncate", "create", "alter", "set", "begin", "end" };

        /// <summary>Where a join condition that starts at i ends: at the next JOIN keyword, WHERE or stop.</summary>
        private static int JoinEnd(List<Token> t, int i, int stop)
        {
            int depth = 0;
            for (; i < stop; i++)
            {
                if (t[i].Text == "(") depth++;
                else if (t[i].Text == ")") depth--;
                else if (depth == 0 && (t[i].Is("inner") || t[i].Is("left") || t[i].Is("join") || t[i].Is("where") || t[i].Is("cross"))) return i;
            }
            return i;
        }

        /// <summary>[name] becomes name (lower case, as PostgreSQL folds plain names).</summary>
        private static void Brackets(List<Token> t)
        {
            foreach (Token x in t.Where(x => x.Kind == Kind.Quoted && x.Text.StartsWith("[")))
            {
                string name = x.Text.Substring(1, x.Text.Length - 2).ToLowerInvariant();
                x.Text = name.All(ch => char.IsLetterOrDigit(ch) || ch == '_') ? name : "\"" + name + "\"";
                x.Kind = Kind.Word;
            }
        }

        /// <summary>The table hint "(nolock)" is dropped: PostgreSQL would read it as a column alias list.</summary>
        private static void NoLock(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Text != "(") continue;
                int w = Next(t, i), close = Next(t, w);
                if (w < t.Count && t[w].Is("nolock") && close < t.Count && t[close].Text == ")")
                {
                    for (int k = i; k <= close; k++) t[k].Text = "";
                }
            }
        }

        /// <summary>SELECT [DISTINCT] TOP n … becomes SELECT [DISTINCT] … LIMIT n at the end of the same (sub)query.</summary>
        private static void Top(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("top") || t[i].Kind != Kind.Word) continue;
                int n = Next(t, i);
                if (n >= t.Count || t[n].Kind != Kind.Number) continue;
                string limit = " limit " + t[n].Text;
                t[i].Text = "";
                t[n].Text = "";
                int depth = 0, k = n + 1;
                for (; k < t.Count; k++)
                {
                    if (t[k].Text == "(") depth++;
                    else if (t[k].Text == ")" && depth-- == 0) break;
                    else if (t[k].Text == ";" && depth == 0) break;
                }
                t.Insert(k, new Token(Kind.Space, limit));
            }
        }
    }
}
