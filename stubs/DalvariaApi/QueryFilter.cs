// Part of the DalvariaApi stand-in: parses and evaluates the filter text of an ApiQuery against a record.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace DalvariaApi
{
    internal abstract class QueryFilter
    {
        public abstract bool Matches(JObject row);

        private static readonly QueryFilter All = new Constant(true);

        public static QueryFilter Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return All;
            }
            var parser = new Parser(Tokenize(text));
            QueryFilter filter = parser.ParseOr();
            if (!parser.AtEnd)
            {
                throw new ApiException(string.Format("Invalid query near \"{0}\"", parser.Peek.Text));
            }
            return filter;
        }

        /// <summary>
        /// Compares two values as numbers, dates, booleans or (case-insensitive) text, whichever both can be read as.
        /// Null sorts first and equals only null or an empty text.
        /// </summary>
        public static int Compare(object a, object b)
        {
            string sa = ToText(a), sb = ToText(b);
            if (string.IsNullOrEmpty(sa) || string.IsNullOrEmpty(sb))
            {
                return (string.IsNullOrEmpty(sa) ? 0 : 1) - (string.IsNullOrEmpty(sb) ? 0 : 1);
            }
            decimal da, db;
            if (decimal.TryParse(sa, NumberStyles.Float, CultureInfo.InvariantCulture, out da) && decimal.TryParse(sb, NumberStyles.Float, CultureInfo.InvariantCulture, out db))
            {
                return da.CompareTo(db);
            }
            DateTime ta, tb;
            if (IsDate(sa, out ta) && IsDate(sb, out tb))
            {
                return ta.CompareTo(tb);
            }
            return string.Compare(sa, sb, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsDate(string s, out DateTime time)
        {
            time = DateTime.MinValue;
            return s.Length >= 10 && char.IsDigit(s[0]) && s[4] == '-' && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
        }

        private static string ToText(object value)
        {
            if (value == null) return null;
            if (value is bool) return (bool)value ? "true" : "false";
            if (value is DateTime) return ((DateTime)value).ToString("s");
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object FieldValue(JObject row, string field)
        {
            JToken token = row[field];
            return token is JValue ? ((JValue)token).Value : token?.ToString();
        }

        private class Constant : QueryFilter
        {
            private readonly bool _value;
            public Constant(bool value) { _value = value; }
            public override bool Matches(JObject row) { return _value; }
        }

        private class Logical : QueryFilter
        {
            public QueryFilter Left, Right;
            public bool IsAnd;
            public override bool Matches(JObject row)
            {
                return IsAnd ? Left.Matches(row) && Right.Matches(row) : Left.Matches(row) || Right.Matches(row);
            }
        }

        private class Comparison : QueryFilter
        {
            public Token Left, Right;
            public string Op;
            public List<Token> List;

            private object Value(Token t, JObject row)
            {
                return t.Kind == TokenKind.Name ? FieldValue(row, t.Text) : t.Value;
            }

            public override bool Matches(JObject row)
            {
                object left = Value(Left, row);
                switch (Op)
                {
                    case "IN":
                        return List.Exists(t => Compare(left, t.Value) == 0 && left != null);
                    case "LIKE":
                        string pattern = "^" + Regex.Escape(Convert.ToString(Value(Right, row))).Replace("%", ".*").Replace("_", ".") + "$";
                        return left != null && Regex.IsMatch(ToText(left), pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                }
                int c = Compare(left, Value(Right, row));
                switch (Op)
                {
                    case "=": return c == 0;
                    case "!=": case "<>": return c != 0;
                    case ">": return c > 0;
                    case ">=": return c >= 0;
                    case "<": return c < 0;
                    case "<=": return c <= 0;
                }
                throw new ApiException(string.Format("Unknown operator \"{0}\"", Op));
            }
        }

        private enum TokenKind { Name, Literal, Symbol, End }

        private class Token
        {
            public TokenKind Kind;
            public string Text;
            public object Value;
        }

        private static List<Token> Tokenize(string text)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '\'')
                {
                    // 'text': a quote inside is doubled, a backslash escapes the next character.
                    var sb = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= text.Length) throw new ApiException("Unterminated text in query");
                        if (text[i] == '\\' && i + 1 < text.Length) { sb.Append(text[i + 1]); i += 2; continue; }
                        if (text[i] == '\'')
                        {
                            if (i + 1 < text.Length && text[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(text[i++]);
                    }
                    tokens.Add(new Token { Kind = TokenKind.Literal, Text = sb.ToString(), Value = sb.ToString() });
                    continue;
                }
                if ("()," .IndexOf(c) >= 0) { tokens.Add(new Token { Kind = TokenKind.Symbol, Text = c.ToString() }); i++; continue; }
                if ("=!<>".IndexOf(c) >= 0)
                {
                    int start = i++;
                    while (i < text.Length && "=<>".IndexOf(text[i]) >= 0) i++;
                    tokens.Add(new Token { Kind = TokenKind.Symbol, Text = text.Substring(start, i - start) });
                    continue;
                }
                if (char.IsLetterOrDigit(c) || c == '$' || c == '_' || c == '.' || c == '-')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || "$_.-".IndexOf(text[i]) >= 0)) i++;
                    string word = text.Substring(start, i - start);
                    decimal number;
                    string upper = word.ToUpperInvariant();
                    if (decimal.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                        tokens.Add(new Token { Kind = TokenKind.Literal, Text = word, Value = number });
                    else if (upper == "TRUE" || upper == "FALSE")
                        tokens.Add(new Token { Kind = TokenKind.Literal, Text = word, Value = upper == "TRUE" });
                    else if (upper == "NULL")
                        tokens.Add(new Token { Kind = TokenKind.Literal, Text = word, Value = null });
                    else if (upper == "AND" || upper == "OR" || upper == "IN" || upper == "LIKE")
                        tokens.Add(new Token { Kind = TokenKind.Symbol, Text = upper });
                    else
                        tokens.Add(new Token { Kind = TokenKind.Name, Text = word });
                    continue;
                }
                throw new ApiException(string.Format("Invalid character '{0}' in query", c));
            }
            tokens.Add(new Token { Kind = TokenKind.End, Text = "" });
            return tokens;
        }

        private class Parser
        {
            private readonly List<Token> _tokens;
            private int _pos;

            public Parser(List<Token> tokens) { _tokens = tokens; }

            public Token Peek { get { return _tokens[_pos]; } }
            public bool AtEnd { get { return Peek.Kind == TokenKind.End; } }

            private bool Accept(string symbol)
            {
                if (Peek.Kind == TokenKind.Symbol && Peek.Text == symbol) { _pos++; return true; }
                return false;
            }

            private void Expect(string symbol)
            {
                if (!Accept(symbol)) throw new ApiException(string.Format("Expected \"{0}\" in query near \"{1}\"", symbol, Peek.Text));
            }

            private Token Operand()
            {
                Token t = Peek;
                if (t.Kind != TokenKind.Name && t.Kind != TokenKind.Literal) throw new ApiException(string.Format("Unexpected \"{0}\" in query", t.Text));
                _pos++;
                return t;
            }

            public QueryFilter ParseOr()
            {
                QueryFilter left = ParseAnd();
                while (Accept("OR")) left = new Logical { Left = left, Right = ParseAnd(), IsAnd = false };
                return left;
            }

            private QueryFilter ParseAnd()
            {
                QueryFilter left = ParseFactor();
                while (Accept("AND")) left = new Logical { Left = left, Right = ParseFactor(), IsAnd = true };
                return left;
            }

            private QueryFilter ParseFactor()
            {
                if (Accept("("))
                {
                    QueryFilter inner = ParseOr();
                    Expect(")");
                    return inner;
                }
                var cmp = new Comparison { Left = Operand() };
                Token op = Peek;
                if (op.Kind != TokenKind.Symbol || op.Text == "(" || op.Text == ")" || op.Text == ",") throw new ApiException(string.Format("Expected an operator in query near \"{0}\"", op.Text));
                _pos++;
                cmp.Op = op.Text;
                if (cmp.Op == "IN")
                {
                    Expect("(");
                    cmp.List = new List<Token>();
                    do { cmp.List.Add(Operand()); } while (Accept(","));
                    Expect(")");
                }
                else
                {
                    cmp.Right = Operand();
                }
                return cmp;
            }
        }
    }
}
