// TableStore.cs - a stand-in for SQL Server, which cannot run here; not a database engine.
// Keeps tables in memory and runs the few statements that the CRD code and its schema send.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SelsaRen.Stubs.SqlServer
{
    /// <summary>The column types the stand-in knows.</summary>
    public enum ColumnType
    {
        Int,
        Binary
    }

    /// <summary>A column of a table or of a result set.</summary>
    public sealed class Column
    {
        public string Name { get; set; }
        public ColumnType Type { get; set; }
        public bool Identity { get; set; }
    }

    /// <summary>An error that is answered to the client as a TDS ERROR token.</summary>
    public sealed class SqlErrorException : Exception
    {
        public SqlErrorException(int number, string message) : base(message)
        {
            Number = number;
        }

        public int Number { get; }
    }

    /// <summary>What one statement produced: an optional result set and a row count.</summary>
    public sealed class StatementResult
    {
        /// <summary>Columns of the result set, or null when the statement returns none.</summary>
        public List<Column> Columns { get; set; }
        public List<object[]> Rows { get; set; }
        /// <summary>Rows selected, inserted or updated; null when the statement has no count.</summary>
        public long? RowCount { get; set; }
        /// <summary>The TDS curcmd value (0xC1 SELECT, 0xC3 INSERT, 0xC5 UPDATE, 0 otherwise).</summary>
        public ushort Command { get; set; }
    }

    /// <summary>
    /// In-memory tables and a tiny parser for CREATE TABLE, INSERT, SELECT and UPDATE.
    /// </summary>
    public sealed class TableStore
    {
        private readonly Dictionary<string, Table> m_tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Runs every statement of a batch. Results of the statements run before an error are returned;
        /// the error itself comes back in <paramref name="error"/> and ends the batch.
        /// </summary>
        public List<StatementResult> Execute(string sql, IDictionary<string, object> parameters, out SqlErrorException error)
        {
            var results = new List<StatementResult>();
            error = null;
            try
            {
                var cursor = new Cursor(Tokenize(sql), parameters ?? new Dictionary<string, object>());
                // SQL Server compiles the whole batch first, so a syntax error there runs none of
                // its statements; here the statements before the faulty one have already changed
                // the tables, and their results are returned.
                while (cursor.Peek.Kind != TokenKind.End)
                {
                    if (cursor.TakeSymbol(";"))
                    {
                        continue;
                    }
                    lock (m_tables)
                    {
                        results.Add(RunStatement(cursor));
                    }
                }
            }
            catch (SqlErrorException e)
            {
                error = e;
            }
            return results;
        }

        #region Statements

        private StatementResult RunStatement(Cursor c)
        {
            Token first = c.Next();
            string keyword = first.Kind == TokenKind.Word ? first.Text.ToUpperInvariant() : "";
            switch (keyword)
            {
                case "CREATE": return CreateTable(c);
                case "INSERT": return Insert(c);
                case "SELECT": return Select(c);
                case "UPDATE": return Update(c);
                default: throw Cursor.Syntax(first);
            }
        }

        private StatementResult CreateTable(Cursor c)
        {
            c.ExpectWord("TABLE");
            var table = new Table { Name = c.Name() };
            c.ExpectSymbol("(");
            do
            {
                var column = new Column { Name = c.Name() };
                Token type = c.Next();
                switch (type.Text.ToUpperInvariant())
                {
                    case "INT": column.Type = ColumnType.Int; break;
                    case "VARBINARY": column.Type = ColumnType.Binary; break;
                    default: throw Cursor.Syntax(type);
                }
                if (c.TakeSymbol("("))
                {
                    c.Next(); // n or MAX: every length is treated like MAX
                    c.ExpectSymbol(")");
                }
                while (true)
                {
                    if (c.TakeWord("IDENTITY"))
                    {
                        // The seed and increment are read and thrown away, and every identity
                        // column counts 1, 2, 3 from NextIdentity; SQL Server starts at the given
                        // seed and steps by the given increment.
                        c.ExpectSymbol("(");
                        c.Next();
                        c.ExpectSymbol(",");
                        c.Next();
                        c.ExpectSymbol(")");
                        column.Identity = true;
                    }
                    else if (c.TakeWord("PRIMARY"))
                    {
                        // PRIMARY KEY and NOT NULL are only parsed, so duplicate keys and missing
                        // values are stored; SQL Server rejects them with errors 2627 and 515.
                        c.ExpectWord("KEY");
                    }
                    else if (c.TakeWord("NOT"))
                    {
                        c.ExpectWord("NULL");
                    }
                    else
                    {
                        break;
                    }
                }
                table.Columns.Add(column);
            }
            while (c.TakeSymbol(","));
            c.ExpectSymbol(")");
            // A table with the same name is silently replaced by an empty one; SQL Server fails
            // with error 2714.
            m_tables[table.Name] = table;
            return new StatementResult();
        }

        private StatementResult Insert(Cursor c)
        {
            c.ExpectWord("INTO");
            Table table = FindTable(c.Name());
            var indexes = new List<int>();
            c.ExpectSymbol("(");
            do
            {
                indexes.Add(table.IndexOf(c.Name()));
            }
            while (c.TakeSymbol(","));
            c.ExpectSymbol(")");
            c.ExpectWord("VALUES");
            var values = new List<object>();
            c.ExpectSymbol("(");
            do
            {
                values.Add(c.Value());
            }
            while (c.TakeSymbol(","));
            c.ExpectSymbol(")");

            var row = new object[table.Columns.Count];
            for (int i = 0; i < row.Length; i++)
            {
                if (table.Columns[i].Identity)
                {
                    row[i] = table.NextIdentity++;
                }
            }
            // A value listed for an identity column overwrites the generated one, and the counter
            // still advances; SQL Server refuses this with error 544 unless IDENTITY_INSERT is on.
            for (int i = 0; i < indexes.Count; i++)
            {
                row[indexes[i]] = values[i];
            }
            table.Rows.Add(row);
            return new StatementResult { RowCount = 1, Command = 0xC3 };
        }

        private StatementResult Select(Cursor c)
        {
            var names = new List<string>();
            // Only plain column names are read, so SELECT * and expressions give error 102 here,
            // while SQL Server accepts them.
            do
            {
                names.Add(c.Name());
            }
            while (c.TakeSymbol(","));
            c.ExpectWord("FROM");
            Table table = FindTable(c.Name());
            List<int> indexes = names.Select(table.IndexOf).ToList();
            Func<object[], bool> where = Where(c, table);

            var rows = table.Rows.Where(where).Select(row => indexes.Select(i => row[i]).ToArray()).ToList();
            return new StatementResult
            {
                Columns = indexes.Select(i => table.Columns[i]).ToList(),
                Rows = rows,
                RowCount = rows.Count,
                Command = 0xC1
            };
        }

        private StatementResult Update(Cursor c)
        {
            Table table = FindTable(c.Name());
            c.ExpectWord("SET");
            var assignments = new List<KeyValuePair<int, object>>();
            do
            {
                int index = table.IndexOf(c.Name());
                c.ExpectSymbol("=");
                assignments.Add(new KeyValuePair<int, object>(index, c.Value()));
            }
            while (c.TakeSymbol(","));
            Func<object[], bool> where = Where(c, table);

            long count = 0;
            foreach (object[] row in table.Rows.Where(where))
            {
                foreach (KeyValuePair<int, object> assignment in assignments)
                {
                    row[assignment.Key] = assignment.Value;
                }
                count++;
            }
            return new StatementResult { RowCount = count, Command = 0xC5 };
        }

        /// <summary>Parses an optional <c>WHERE col = value</c> into a row filter.</summary>
        private static Func<object[], bool> Where(Cursor c, Table table)
        {
            if (!c.TakeWord("WHERE"))
            {
                return row => true;
            }
            int index = table.IndexOf(c.Name());
            c.ExpectSymbol("=");
            object value = c.Value();
            return row => value.Equals(row[index]);
        }

        private Table FindTable(string name)
        {
            Table table;
            if (!m_tables.TryGetValue(name, out table))
            {
                throw new SqlErrorException(208, "Invalid object name '" + name + "'.");
            }
            return table;
        }

        #endregion

        #region Tokens

        private enum TokenKind
        {
            Word,
            Number,
            Parameter,
            Symbol,
            End
        }

        private struct Token
        {
            public TokenKind Kind;
            public string Text;
        }

        /// <summary>Splits statement text into words, numbers, @parameters and symbols.</summary>
        private static List<Token> Tokenize(string sql)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char ch = sql[i];
                int start = i;
                if (char.IsWhiteSpace(ch))
                {
                    i++;
                    continue;
                }
                TokenKind kind;
                if (char.IsDigit(ch) || (ch == '-' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
                {
                    kind = TokenKind.Number;
                    i++;
                    while (i < sql.Length && char.IsDigit(sql[i]))
                    {
                        i++;
                    }
                }
                else if (ch == '@' || char.IsLetter(ch) || ch == '_')
                {
                    kind = ch == '@' ? TokenKind.Parameter : TokenKind.Word;
                    i++;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_'))
                    {
                        i++;
                    }
                }
                else
                {
                    kind = TokenKind.Symbol;
                    i++;
                }
                tokens.Add(new Token { Kind = kind, Text = sql.Substring(start, i - start) });
            }
            tokens.Add(new Token { Kind = TokenKind.End, Text = "" });
            return tokens;
        }

        /// <summary>Walks a token list; every mismatch becomes a syntax error (102).</summary>
        private sealed class Cursor
        {
            private readonly List<Token> m_tokens;
            private readonly IDictionary<string, object> m_parameters;
            private int m_position;

            public Cursor(List<Token> tokens, IDictionary<string, object> parameters)
            {
                m_tokens = tokens;
                m_parameters = parameters;
            }

            public Token Peek => m_tokens[m_position];

            public Token Next()
            {
                Token token = m_tokens[m_position];
                if (token.Kind != TokenKind.End)
                {
                    m_position++;
                }
                return token;
            }

            public bool TakeSymbol(string symbol)
            {
                return Take(TokenKind.Symbol, symbol);
            }

            public bool TakeWord(string word)
            {
                return Take(TokenKind.Word, word);
            }

            public void ExpectSymbol(string symbol)
            {
                if (!TakeSymbol(symbol))
                {
                    throw Syntax(Peek);
                }
            }

            public void ExpectWord(string word)
            {
                if (!TakeWord(word))
                {
                    throw Syntax(Peek);
                }
            }

            /// <summary>Reads a table or column name.</summary>
            public string Name()
            {
                Token token = Next();
                if (token.Kind != TokenKind.Word)
                {
                    throw Syntax(token);
                }
                return token.Text;
            }

            /// <summary>Reads an integer or a parameter.</summary>
            public object Value()
            {
                // Quoted strings, NULL and other literals are not accepted as values and give
                // error 102, unlike SQL Server.
                Token token = Next();
                switch (token.Kind)
                {
                    case TokenKind.Number:
                        int number;
                        if (!int.TryParse(token.Text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number))
                        {
                            throw Syntax(token);
                        }
                        return number;
                    case TokenKind.Parameter:
                        object value;
                        if (!m_parameters.TryGetValue(token.Text.Substring(1), out value))
                        {
                            throw new SqlErrorException(137, "Must declare the scalar variable \"" + token.Text + "\".");
                        }
                        return value;
                    default:
                        throw Syntax(token);
                }
            }

            public static SqlErrorException Syntax(Token token)
            {
                return new SqlErrorException(102, token.Kind == TokenKind.End
                    ? "Incorrect syntax near the end of the statement."
                    : "Incorrect syntax near '" + token.Text + "'.");
            }

            private bool Take(TokenKind kind, string text)
            {
                Token token = m_tokens[m_position];
                if (token.Kind != kind || !string.Equals(token.Text, text, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                m_position++;
                return true;
            }
        }

        #endregion

        /// <summary>One in-memory table.</summary>
        private sealed class Table
        {
            public string Name;
            public readonly List<Column> Columns = new List<Column>();
            public readonly List<object[]> Rows = new List<object[]>();
            public int NextIdentity = 1;

            public int IndexOf(string column)
            {
                int index = Columns.FindIndex(c => string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                {
                    throw new SqlErrorException(207, "Invalid column name '" + column + "'.");
                }
                return index;
            }
        }
    }
}
