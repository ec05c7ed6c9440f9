/*
 * Opens one connection per instance through the ADO.NET provider named by the SpindleProvider app
 * setting, with SqlClient as the default. It reads INFORMATION_SCHEMA to list base tables and to
 * build CREATE TABLE text, while Run executes raw script text. Every query binds @db to the
 * connection's current database and matches it against TABLE_CATALOG or TABLE_SCHEMA, so a table
 * counts as in the database if either column names it. Dispose closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;

namespace SpindleSSMSAddInCore
{
  /// <summary>A connection through the provider that appSettings "SpindleProvider" names.</summary>
  public class SpindleDatabase : IDisposable
  {
    private const string InDatabase = " AND @db IN (TABLE_CATALOG, TABLE_SCHEMA)";
    private readonly DbConnection _connection;

    public SpindleDatabase(string connectionString, string dbName = null)
    {
      _connection = DbProviderFactories.GetFactory(ConfigurationManager.AppSettings["SpindleProvider"] ?? "System.Data.SqlClient").CreateConnection();
      _connection.ConnectionString = connectionString;
      _connection.Open();
      // Without a name, the connection stays on the database given in the connection string; with
      // a name, Query's @db follows the switched database.
      if (dbName != null)
        _connection.ChangeDatabase(dbName);
    }

    public List<string> Tables()
    {
      var tables = new List<string>();
      using (var reader = Query("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'" + InDatabase + " ORDER BY TABLE_NAME", null))
        while (reader.Read())
          tables.Add(reader.GetString(0));
      return tables;
    }

    /// <summary>The table's CREATE TABLE script, or null when there is no such table.</summary>
    public string ScriptTable(string table)
    {
      var columns = new List<string>();
      using (var reader = Query("SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, IS_NULLABLE"
        + " FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table" + InDatabase + " ORDER BY ORDINAL_POSITION", table))
      {
        while (reader.Read())
        {
          string type = reader.GetString(1);
          // Types ending in char or binary get a length: varchar with length 50 becomes
          // varchar(50), and a length of -1 becomes (max). Decimal with precision 10 and scale 2
          // becomes decimal(10,2). Other types, such as int or datetime, get no size.
          if (type.EndsWith("char") || type.EndsWith("binary"))
            type += "(" + (Convert.ToInt64(reader[2]) == -1 ? "max" : reader[2]) + ")";
          else if (type == "decimal" || type == "numeric")
            type += "(" + reader[3] + "," + reader[4] + ")";
          columns.Add("  " + reader.GetString(0) + " " + type + (reader.GetString(5) == "YES" ? " NULL" : " NOT NULL"));
        }
      }
      // No column rows means there is no such table in the current database, which callers read as
      // null.
      if (columns.Count == 0)
        return null;
      string newLine = Environment.NewLine;
      return "CREATE TABLE " + table + " (" + newLine + string.Join("," + newLine, columns) + newLine + ")" + newLine;
    }

    public void Run(string script)
    {
      using (var command = _connection.CreateCommand())
      {
        command.CommandText = script;
        command.ExecuteNonQuery();
      }
    }

    public void Dispose()
    {
      _connection.Dispose();
    }

    private DbDataReader Query(string sql, string table)
    {
      var command = _connection.CreateCommand();
      command.CommandText = sql;
      AddParameter(command, "@db", _connection.Database);
      // The table name is passed as a parameter rather than spliced into the SQL text.
      if (table != null)
        AddParameter(command, "@table", table);
      return command.ExecuteReader();
    }

    private static void AddParameter(DbCommand command, string name, string value)
    {
      var parameter = command.CreateParameter();
      parameter.ParameterName = name;
      parameter.Value = value;
      command.Parameters.Add(parameter);
    }
  }
}
