// Stand-in for SQL Server: reads T-SQL batches into tokens and statements (blocks, TRY/CATCH, IF, modules).
namespace SqlServerStandIn;

enum TokenKind { Word, Name, Variable, String, Number, Binary, Symbol }

/// <summary> A T-SQL token. Value: a name without its brackets or quotes, a string's content. </summary>
sealed record Token(TokenKind Kind, string Text, string Value, int Start, int End)
{
    public bool Is(string word) => Kind == TokenKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);

    public bool Is(params string[] words) => Kind == TokenKind.Word && words.Any(w => string.Equals(Text, w, StringComparison.OrdinalIgnoreCase));

    public bool IsSymbol(string symbol) => Kind == TokenKind.Symbol && Text == symbol;

    public bool IsName => Kind is TokenKind.Word or TokenKind.Name;

    /// <summary> The name it stands for: a bracketed or quoted name without its brackets or quotes, else the word. </summary>
    public string Name => Kind == TokenKind.Name ? Value : Text;

    public string Upper => Text.ToUpperInvariant();

    public override string ToString() => Text;
}

/// <summary> A T-SQL error as SQL Server reports it. </summary>
class SqlError(int number, string message, byte severity = 16, byte state = 1) : Exception(message)
{
    public int Number { get; } = number;
    public byte Severity { get; } = severity;
    public byte State { get; } = state;
    public int Line { get; set; } = 1;
}

static class Lexer
{
    private static readonly string[] TwoCharacterSymbols = { ">=", "<=", "<>", "!=", "!<", "!>", "+=", "-=", "*=", "/=", "::", "||" };

    public static List<Token> Lex(string sql)
    {
        var tokens = new List<Token>();
        var i = 0;
        while (i < sql.Length)
        {
            var c = sql[i];
            var start = i;
            if (char.IsWhiteSpace(c))
            {
                i++;
                continue;
            }
            if (c == '-' && At(sql, i + 1) == '-')
            {
                i = sql.IndexOf('\n', i) is var end and >= 0 ? end + 1 : sql.Length;
                continue;
            }
            if (c == '/' && At(sql, i + 1) == '*')
            {
                // An unclosed comment runs silently to the end of the batch here, where SQL Server
                // raises error 113.
                for (var depth = 0; i < sql.Length; i++)
                {
                    if (sql[i] == '/' && At(sql, i + 1) == '*') { depth++; i++; }
                    else if (sql[i] == '*' && At(sql, i + 1) == '/' && --depth == 0) { i += 2; break; }
                }
                continue;
            }
            // Double quotes always make a name here, as under QUOTED_IDENTIFIER ON; SQL Server
            // reads them as strings when that setting is OFF.
            if (c == '[' || c == '"')
            {
                var value = Quoted(sql, ref i, c == '[' ? ']' : '"');
                tokens.Add(new Token(TokenKind.Name, sql[start..i], value, start, i));
                continue;
            }
            if (c == '\'' || (c is 'N' or 'n') && At(sql, i + 1) == '\'')
            {
                if (c != '\'')
                    i++;
                var value = Quoted(sql, ref i, '\'');
                tokens.Add(new Token(TokenKind.String, sql[start..i], value, start, i));
                continue;
            }
            if (c == '0' && At(sql, i + 1) is 'x' or 'X')
            {
                for (i += 2; i < sql.Length && Uri.IsHexDigit(sql[i]); i++) { }
                tokens.Add(new Token(TokenKind.Binary, sql[start..i], sql[(start + 2)..i], start, i));
                continue;
            }
            if (char.IsDigit(c) || c == '.' && char.IsDigit(At(sql, i + 1)))
            {
                while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.'))
                    i++;
                if (i < sql.Length && sql[i] is 'e' or 'E' && (char.IsDigit(At(sql, i + 1)) || At(sql, i + 1) is '+' or '-'))
                    for (i += 2; i < sql.Length && char.IsDigit(sql[i]); i++) { }
                tokens.Add(new Token(TokenKind.Number, sql[start..i], sql[start..i], start, i));
                continue;
            }
            if (char.IsLetter(c) || c is '_' or '#' or '@')
            {
                for (i++; i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] is '_' or '#' or '@' or '$'); i++) { }
                var text = sql[start..i];
                tokens.Add(new Token(c == '@' ? TokenKind.Variable : TokenKind.Word, text, text, start, i));
                continue;
            }
            var length = i + 1 < sql.Length && TwoCharacterSymbols.Contains(sql.Substring(i, 2)) ? 2 : 1;
            i += length;
            tokens.Add(new Token(TokenKind.Symbol, sql.Substring(start, length), sql.Substring(start, length), start, i));
        }
        return tokens;
    }

    private static char At(string s, int i) => i < s.Length ? s[i] : '\0';

    /// <summary> The text up to the closing quote, a doubled one standing for itself; the position left after it. </summary>
    private static string Quoted(string sql, ref int i, char close)
    {
        var value = new System.Text.StringBuilder();
        for (i++; i < sql.Length; i++)
        {
            if (sql[i] != close)
                value.Append(sql[i]);
            else if (At(sql, i + 1) == close)
                value.Append(sql[++i]);
            else
            {
                i++;
                return value.ToString();
            }
        }
        throw new SqlError(105, close == '\'' ? "Unclosed quotation mark after the character string." : "Unclosed quotation mark before a name.", 15);
    }
}

abstract record Stmt;

/// <summary> One statement; its tokens, and where it stands in the batch's text. </summary>
sealed record SimpleStmt(List<Token> Tokens, int Start, int End) : Stmt;

sealed record BlockStmt(List<Stmt> Body) : Stmt;

sealed record TryStmt(List<Stmt> Try, List<Stmt> Catch) : Stmt;

sealed record IfStmt(List<Token> Condition, Stmt Then, Stmt Else) : Stmt;

/// <summary> CREATE or ALTER of a view, procedure, function or trigger: the rest of the batch. </summary>
sealed record ModuleStmt(List<Token> Tokens, int Start) : Stmt;

/// <summary> Splits a batch into statements the way SQL Server does: at semicolons, and where a statement's first keyword stands. </summary>
class BatchParser(List<Token> tokens)
{
    /// <summary>
    /// A statement that starts with a word not listed here, such as GOTO or BACKUP, is not split
    /// off without a semicolon and runs on into the statement before it.
    /// </summary>
    private static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "MERGE", "CREATE", "ALTER", "DROP", "TRUNCATE", "EXEC", "EXECUTE", "DECLARE", "SET", "PRINT",
        "RAISERROR", "THROW", "USE", "KILL", "DBCC", "WAITFOR", "GRANT", "REVOKE", "DENY", "RETURN", "IF", "BEGIN", "COMMIT", "ROLLBACK", "SAVE",
        "WHILE", "BREAK", "CONTINUE", "OPEN", "CLOSE", "DEALLOCATE", "FETCH",
    };

    private int _i;

    public List<Stmt> Parse()
    {
        var list = ParseList();
        if (_i < tokens.Count)
            throw new SqlError(156, $"Incorrect syntax near the keyword '{tokens[_i].Text}'.", 15);
        return list;
    }

    private Token At(int offset) => _i + offset < tokens.Count ? tokens[_i + offset] : null;

    private List<Stmt> ParseList()
    {
        var list = new List<Stmt>();
        while (_i < tokens.Count)
        {
            if (tokens[_i].IsSymbol(";"))
                _i++;
            else if (tokens[_i].Is("END", "ELSE"))
                break;
            else
                list.Add(ParseStatement());
        }
        return list;
    }

    private void Expect(params string[] words)
    {
        foreach (var word in words)
        {
            if (At(0)?.Is(word) != true)
                throw new SqlError(102, $"Incorrect syntax near '{At(0)?.Text ?? word}'.", 15);
            _i++;
        }
    }

    private Stmt ParseStatement()
    {
        var token = tokens[_i];
        if (token.Is("BEGIN") && At(1)?.Is("TRY") == true)
        {
            _i += 2;
            var tryBody = ParseList();
            Expect("END", "TRY", "BEGIN", "CATCH");
            var catchBody = ParseList();
            Expect("END", "CATCH");
            return new TryStmt(tryBody, catchBody);
        }
        // BEGIN DIALOG and any other BEGIN that is not a transaction open a block here.
        if (token.Is("BEGIN") && At(1)?.Is("TRAN", "TRANSACTION", "DISTRIBUTED") != true)
        {
            _i++;
            var body = ParseList();
            Expect("END");
            return new BlockStmt(body);
        }
        if (token.Is("IF"))
        {
            _i++;
            var condition = Collect(true);
            var then = ParseStatement();
            while (At(0)?.IsSymbol(";") == true)
                _i++;
            Stmt otherwise = null;
            if (At(0)?.Is("ELSE") == true)
            {
                _i++;
                otherwise = ParseStatement();
            }
            return new IfStmt(condition, then, otherwise);
        }
        var module = token.Is("CREATE", "ALTER") ? (At(1)?.Is("OR") == true ? At(3) : At(1)) : null;
        // A module here may follow other statements in the batch, where SQL Server requires CREATE
        // or ALTER of a view, procedure, function or trigger to be the batch's first statement and
        // otherwise raises error 111.
        if (module?.Is("PROC", "PROCEDURE", "FUNCTION", "TRIGGER", "VIEW") == true)
        {
            var rest = tokens.GetRange(_i, tokens.Count - _i);
            _i = tokens.Count;
            return new ModuleStmt(rest, token.Start);
        }
        var start = _i;
        var statement = Collect(false);
        return new SimpleStmt(statement, tokens[start].Start, tokens[_i - 1].End);
    }

    /// <summary> The tokens of one statement (or, for an IF, of its condition): up to where the next statement starts. </summary>
    private List<Token> Collect(bool condition)
    {
        var start = _i;
        int depth = 0, caseDepth = 0;
        while (_i < tokens.Count)
        {
            var token = tokens[_i];
            if ((_i > start || condition) && depth == 0 && caseDepth == 0
                && (token.IsSymbol(";") || token.Is("END", "ELSE") || IsStatementStart(token, start)))
                break;
            if (token.IsSymbol("("))
                depth++;
            else if (token.IsSymbol(")"))
                depth--;
            else if (token.Is("CASE"))
                caseDepth++;
            else if (token.Is("END") && caseDepth > 0)
                caseDepth--;
            _i++;
        }
        return tokens.GetRange(start, _i - start);
    }

    private bool IsStatementStart(Token token, int start)
    {
        if (token.Kind != TokenKind.Word || !Starters.Contains(token.Text))
            return false;
        if (_i == start)
            return true;
        var first = tokens[start];
        var previous = tokens[_i - 1];
        switch (token.Upper)
        {
            case "SELECT":
                return !first.Is("INSERT", "WITH") && !previous.Is("UNION", "ALL", "EXCEPT", "INTERSECT", "FOR") && !previous.IsSymbol("(");
            case "INSERT":
            case "UPDATE":
            case "DELETE":
                return !previous.Is("ON", "FOR", "AFTER", "OF") && !previous.IsSymbol(",") && !first.Is("WITH", "GRANT", "REVOKE", "DENY");
            case "SET":
                return !previous.Is("DELETE", "UPDATE") && !(Seen(start, "UPDATE") && !Seen(start, "SET"));
            case "ALTER":
            case "DROP":
                return !first.Is("ALTER");
            case "IF":
                return !first.Is("DROP");
            case "EXEC":
            case "EXECUTE":
                return !first.Is("INSERT");
            default:
                return true;
        }
    }

    private bool Seen(int start, string word)
    {
        for (var i = start; i < _i; i++)
            if (tokens[i].Is(word))
                return true;
        return false;
    }
}
