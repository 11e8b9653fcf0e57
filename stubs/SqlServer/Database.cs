// Part of the SQL Server stand-in: runs T-SQL on SQLite after the few textual rewrites that the
// service's own SQL and EF6's generated SQL need. It is no general T-SQL translator.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    enum SqlType { TinyInt, SmallInt, Int, BigInt, Bit, Decimal, NVarChar, VarBinary }

    class Column
    {
        public string Name;
        public SqlType Type;
    }

    /// <summary>What one statement gave: a result set (Columns set) or a row count.</summary>
    class Result
    {
        public List<Column> Columns;
        public List<object[]> Rows = new List<object[]>();
        public long Count;
        public bool Counted;
    }

    class Database : IDisposable
    {
        const RegexOptions I = RegexOptions.IgnoreCase;
        // A statement keyword at the start of a line begins a new statement.
        static readonly Regex Separator = new Regex(@"\r?\n(?=[ \t]*(?:SELECT|INSERT|UPDATE|DELETE|DECLARE|CREATE)\b)", I);

        readonly SqliteConnection connection;
        SqliteTransaction transaction;

        public Database(string path)
        {
            connection = new SqliteConnection("Data Source=" + path);
            connection.Open();
            // SQL Server's default collation: case-insensitive, trailing spaces ignored.
            connection.CreateCollation("SQL", (a, b) => string.Compare(a.TrimEnd(), b.TrimEnd(), StringComparison.OrdinalIgnoreCase));
            Run("PRAGMA journal_mode=WAL", new Dictionary<string, object>());
        }

        public void Begin() => transaction = connection.BeginTransaction();
        /// <summary>
        /// Commit and Rollback do nothing when no transaction is open, whereas SQL Server raises an
        /// error for COMMIT or ROLLBACK without a transaction.
        /// </summary>
        public void Commit() { transaction?.Commit(); transaction = null; }
        public void Rollback() { transaction?.Rollback(); transaction = null; }

        /// <summary>Runs a T-SQL batch; one Result a statement. The first error stops the batch.</summary>
        public List<Result> Execute(string batch, Dictionary<string, object> parameters)
        {
            string sql = Regex.Replace(batch, @"^\s*--.*$", "", RegexOptions.Multiline);
            sql = Regex.Replace(sql, @"(\[dbo\]|\bdbo)\.", "", I);
            var results = new List<Result>();
            // Statements are split only where one of these keywords starts a line, not by parsing
            // the batch as SQL Server does.
            foreach (string text in Separator.Split(sql))
                foreach (string statement in Rewrite(text.Trim()))
                    if (statement.Length > 0)
                        results.Add(Run(statement, parameters));
            return results;
        }

        static IEnumerable<string> Rewrite(string s)
        {
            // EF's key table: the SELECT that follows reads the new row itself.
            if (Regex.IsMatch(s, @"^DECLARE\s+@generated_keys\b", I))
                yield break;
            s = Regex.Replace(s, @"\(max\)", "", I);
            // The collation compares ordinally with case ignored and lacks the language rules of
            // SQL Server's CI_AS collations. Only character columns declared in CREATE TABLE get
            // it.
            if (Regex.IsMatch(s, @"^CREATE\s+TABLE\b", I))
                s = Regex.Replace(s, @"\bn?(var)?char\b(\(\d+\))?", "$0 COLLATE SQL", I);
            s = Regex.Replace(s, @"^INSERT\s+(?!INTO\b)", "INSERT INTO ", I);
            s = Regex.Replace(s, @"@@ROWCOUNT", "changes()", I);
            s = Regex.Replace(s, @"FROM\s+@generated_keys\s+AS\s+g\s+JOIN\s+(\S+)\s+AS\s+t\s+ON\s+g\.\S+\s*=\s*t\.\S+\s+WHERE",
                "FROM $1 AS t WHERE t.rowid = last_insert_rowid() AND", I);
            Match top = Regex.Match(s, @"\bTOP\s*\(\s*(\d+)\s*\)", I);
            if (top.Success)
                s = s.Remove(top.Index, top.Length) + " LIMIT " + top.Groups[1].Value;

            string next = null;
            Match output = Regex.Match(s, @"\s+OUTPUT\s+inserted\.(\S+?)(\s+INTO\s+@\w+)?(?=\s)", I);
            if (output.Success)
            {
                s = s.Remove(output.Index, output.Length);
                // An OUTPUT clause with INTO @variable is dropped outright, so the variable gets
                // no rows, unlike in SQL Server.
                if (!output.Groups[2].Success)
                    next = "SELECT " + output.Groups[1].Value + " FROM " + Regex.Match(s, @"^INSERT INTO\s+([^\s(]+)", I).Groups[1].Value
                        + " WHERE rowid = last_insert_rowid()";
            }
            // IDENTITY key: keep the declared type (the client reads it back), let a trigger number it.
            Match identity = Regex.Match(s, @"(\S+)\s+(\w+(?:\([^)]*\))?)\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(?:\s+NOT\s+NULL)?", I);
            // Seed and increment are ignored and keys are SQLite rowids, whereas SQL Server counts
            // from the seed in steps of the increment.
            if (identity.Success)
            {
                string table = Regex.Match(s, @"^CREATE\s+TABLE\s+([^\s(]+)", I).Groups[1].Value;
                string key = identity.Groups[1].Value;
                s = s.Remove(identity.Index, identity.Length).Insert(identity.Index, key + " " + identity.Groups[2].Value);
                next = "CREATE TRIGGER [" + table.Trim('[', ']') + "_identity] AFTER INSERT ON " + table
                    + " BEGIN UPDATE " + table + " SET " + key + " = new.rowid WHERE rowid = new.rowid; END";
            }
            yield return s;
            if (next != null)
                yield return next;
        }

        Result Run(string sql, Dictionary<string, object> parameters)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = sql;
                foreach (var parameter in parameters)
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    var result = new Result();
                    if (reader.FieldCount == 0)
                    {
                        result.Count = reader.RecordsAffected;
                        result.Counted = Regex.IsMatch(sql, @"^(INSERT|UPDATE|DELETE)\b", I);
                        return result;
                    }
                    string[] declared = Enumerable.Range(0, reader.FieldCount).Select(reader.GetDataTypeName).ToArray();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        result.Rows.Add(row);
                    }
                    result.Columns = Enumerable.Range(0, reader.FieldCount).Select(i => new Column
                    {
                        Name = reader.GetName(i),
                        Type = TypeOf(declared[i], result.Rows.Select(row => row[i]))
                    }).ToList();
                    result.Count = result.Rows.Count;
                    result.Counted = true;
                    return result;
                }
            }
        }

        /// <summary>The SQL Server type of a result column: the declared one, else from its values.</summary>
        static SqlType TypeOf(string declared, IEnumerable<object> values)
        {
            switch (declared)
            {
                case "INTEGER": case "REAL": case "TEXT": case "BLOB": // no declared type: SQLite names the value's
                    object sample = values.FirstOrDefault(v => !(v is DBNull));
                    if (sample is long)
                        return values.All(v => !(v is long l) || l == (int)l) ? SqlType.Int : SqlType.BigInt;
                    return sample is byte[] ? SqlType.VarBinary : SqlType.NVarChar;
            }
            switch (declared.ToLowerInvariant())
            {
                case "decimal": case "numeric": return SqlType.Decimal;
                case "int": case "integer": return SqlType.Int;
                case "bigint": return SqlType.BigInt;
                case "smallint": return SqlType.SmallInt;
                case "tinyint": return SqlType.TinyInt;
                case "bit": return SqlType.Bit;
                case "varbinary": case "binary": case "image": return SqlType.VarBinary;
                default: return SqlType.NVarChar;
            }
        }

        public void Dispose()
        {
            Rollback();
            connection.Dispose();
        }
    }
}
