// Stand-in for SQL Server's engine: loads the project's T-SQL script into SQLite, keeps its stored
// procedures, and runs batches and procedure calls, translating the little T-SQL that SQLite reads otherwise.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

record Table(string[] Columns, List<object[]> Rows);
record Result(List<Table> Sets, int Affected);
record Proc(List<(string Name, object Default)> Params, string Body);

class Engine
{
    public static readonly object Default = new object();
    const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    readonly SqliteConnection db;
    readonly Dictionary<string, Proc> procs = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Unlike SQL Server, procedures live only in memory and are parsed from the script again on
    /// every start, while the script's other batches run only when the data file did not exist yet.
    /// </summary>
    public Engine(string script, string file)
    {
        bool fresh = !File.Exists(file);
        db = new SqliteConnection("Data Source=" + file);
        db.Open();
        foreach (var batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            var m = Regex.Match(batch, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(?:dbo\.)?(\w+)(.*?)\bAS\b(.*)$", I);
            if (m.Success)
                procs[m.Groups[1].Value] = new Proc(Regex.Matches(m.Groups[2].Value, @"@(\w+)\s+\w+(?:\s*\(\w+\))?(?:\s*=\s*('[^']*'|[-\w.]+))?")
                    .Select(p => (p.Groups[1].Value, p.Groups[2].Success ? Literal(p.Groups[2].Value) : null)).ToList(), m.Groups[3].Value);
            else if (fresh && batch.Trim() != "")
                Run(batch, new());
        }
    }

    static object Literal(string text) =>
        text.StartsWith("'") ? text.Trim('\'') : text.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? DBNull.Value : long.Parse(text);

    public Result Call(string name, Dictionary<string, object> args)
    {
        if (!procs.TryGetValue(name, out var proc))
            throw new Exception($"Could not find stored procedure '{name}'.");
        var given = new Dictionary<string, object>(args, StringComparer.OrdinalIgnoreCase);
        var bound = new Dictionary<string, object>();
        // Declared parameter types are ignored and each value is bound as given, unlike SQL
        // Server, which converts every argument to its declared type.
        foreach (var (param, def) in proc.Params)
            bound[param] = given.TryGetValue(param, out var v) && v != Default ? v
                : def ?? throw new Exception($"Procedure or function '{name}' expects parameter '@{param}', which was not supplied.");
        return Run(proc.Body, bound);
    }

    public Result Run(string sql, Dictionary<string, object> args)
    {
        // Only these rewrites are made, and any other T-SQL reaches SQLite unchanged.
        sql = Regex.Replace(sql, @"\basset\.\w*\.", "", I);
        sql = Regex.Replace(sql, @"\bgetdate\(\)", "datetime('now','localtime')", I);
        sql = Regex.Replace(sql, @"'\s*\+|\+\s*'", m => m.Value.Replace("+", "||"));
        sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", I);
        lock (db)
        {
            using var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            foreach (var (name, value) in args)
                cmd.Parameters.AddWithValue("@" + name, value != Default ? value ?? DBNull.Value
                    : throw new Exception($"The parameterized query expects the parameter '@{name}', which was not supplied."));
            using var reader = cmd.ExecuteReader();
            var sets = new List<Table>();
            do
            {
                if (reader.FieldCount == 0) continue;
                var table = new Table(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray(), new());
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    table.Rows.Add(row);
                }
                sets.Add(table);
            } while (reader.NextResult());
            return new Result(sets, reader.RecordsAffected);
        }
    }
}
