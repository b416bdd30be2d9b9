// Replaces SQL Server's T-SQL dialect: rewrites each text, token by token, into PostgreSQL just before it runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Cloud.Public
{
    /// <summary>
    /// Token-level T-SQL to PostgreSQL rewriting; string literals and comments pass untouched.
    /// Rules: [name] to name; (nolock) dropped; TOP n to LIMIT n at the end of its (sub)query.
    /// </summary>
    public static class TSqlRewriter
    {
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
            Brackets(t);
            NoLock(t);
            Top(t);
            return string.Concat(t);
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
