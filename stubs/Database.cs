// Stand-in for the maker's database wrapper (RALDARA.Types.Database) over the Microsoft Access
// (Jet) engine, which runs on Windows only: the same calls, handed on to SQLite through
// Microsoft.Data.Sqlite. The library's Access SQL stays as written; its #date# literals are bound
// as DateTime parameters, which SQLite keeps as text "yyyy-MM-dd HH:mm:ss.FFFFFFF".
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using RALDARA.Console;
using RALDARA.Utilities;
using RALDARA.Utilities.Diagnostic;

namespace RALDARA.Types.Database
{
    public class DB_Field
    {
        public string name;
        public object value;
        public string type_str;
    }

    /// <summary>The rows of a query, with the table they came from.</summary>
    public class DataResults : IDisposable
    {
        public readonly DataTable Table;
        public readonly string TableName;

        public DataResults(DataTable table, string table_name)
        {
            Table = table;
            TableName = table_name;
        }

        public DataRowCollection Rows { get { return Table.Rows; } }
        public int Count { get { return Table.Rows.Count; } }
        public object this[int row, string column] { get { return Table.Rows[row][column]; } }

        public void Dispose()
        {
            Table.Dispose();
        }
    }

    public static class DatabaseUtils
    {
        public const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss.FFFFFFF";

        /// <summary>An Access date literal that Query binds back to the same DateTime.</summary>
        public static string DateTimeToString(DateTime t, DatabaseWrapper.CONNECTION_TYPE type)
        {
            return "#" + t.ToString(DATE_FORMAT, CultureInfo.InvariantCulture) + "#";
        }

        public static int GetInt(object value) { return value is DBNull ? 0 : Convert.ToInt32(value); }
        public static double GetDouble(object value) { return value is DBNull ? 0.0 : Convert.ToDouble(value); }
        public static string GetString(object value) { return value is DBNull ? "" : Convert.ToString(value); }
        public static bool GetBool(object value) { return value is DBNull ? false : Convert.ToBoolean(value); }
    }

    public class DatabaseWrapper
    {
        public enum CONNECTION_TYPE
        {
            CONN_ACCESS_97
        }

        public class Timers
        {
            public TimerList QueryBuild = new TimerList();
            public TimerList Query = new TimerList();
            public TimerList QueryFill = new TimerList();
        }

        public class Statistics
        {
            public Timers timers = new Timers();
        }

        public Statistics stats = new Statistics();
        public bool PersistantConnection;

        private SqliteConnection _connection;
        private CONNECTION_TYPE _type;

        public CONNECTION_TYPE DatabaseType { get { return _type; } }

        /// <summary>Opens the file, creating it when missing: 1, or a negative code.</summary>
        public int Connect(string filename, CONNECTION_TYPE type)
        {
            _type = type;
            if (string.IsNullOrEmpty(filename))
            {
                ConsoleUtils.WriteError("No database file name given.");
                return (int)ERROR_CODES.E_DB_CONNECTION_FAILED;
            }
            try
            {
                _connection = new SqliteConnection(new SqliteConnectionStringBuilder() { DataSource = filename }.ToString());
                _connection.Open();
                _release();
                return 1;
            }
            catch (SqliteException ex)
            {
                ConsoleUtils.WriteError("Cannot open " + filename + ": " + ex.Message);
                _connection = null;
                return (int)ERROR_CODES.E_DB_CONNECTION_FAILED;
            }
        }

        public int EnsureConnected()
        {
            if (_connection == null)
                return (int)ERROR_CODES.E_DB_CONNECTION_FAILED;
            if (_connection.State != ConnectionState.Open)
                _connection.Open();
            return 1;
        }

        public DataResults Query(string table, string columns, string where)
        {
            return _select(table, "SELECT " + columns + " FROM [" + table + "]" + (string.IsNullOrEmpty(where) ? "" : " WHERE " + where));
        }

        /// <summary>The first row by order_by descending.</summary>
        public DataResults QueryTopOf(string table, string columns, string where, string order_by)
        {
            return _select(table, "SELECT " + columns + " FROM [" + table + "]" + (string.IsNullOrEmpty(where) ? "" : " WHERE " + where)
                + " ORDER BY " + order_by + " DESC LIMIT 1");
        }

        public int Insert(string table, string key_filter, DB_Field[] fields)
        {
            return Insert(table, key_filter, new List<DB_Field[]>() { fields });
        }

        /// <summary>Inserts the rows in one transaction and returns how many went in.</summary>
        public int Insert(string table, string key_filter, List<DB_Field[]> rows)
        {
            int count = 0;
            if (EnsureConnected() <= 0)
                return (int)ERROR_CODES.E_DB_CONNECTION_FAILED;
            try
            {
                using (SqliteTransaction transaction = _connection.BeginTransaction())
                {
                    foreach (DB_Field[] fields in rows)
                    {
                        using (SqliteCommand command = _connection.CreateCommand())
                        {
                            command.CommandText = "INSERT INTO [" + table + "] (" + string.Join(", ", fields.Select(f => _column(f.name)))
                                + ") VALUES (" + string.Join(", ", fields.Select((f, i) => "@p" + i)) + ")";
                            _add_values(command, fields.Select(f => f.value).ToArray());
                            count += command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (SqliteException ex)
            {
                throw new OleDbException(ex.Message, ex);
            }
            finally
            {
                _release();
            }
            return count;
        }

        /// <summary>
        /// Sets the fields on the rows that where selects, or without where on the rows whose
        /// column fields[key_index] holds that field's value. Returns the rows changed.
        /// </summary>
        public int Update(string table, string where, int key_index, DB_Field[] fields)
        {
            if (string.IsNullOrEmpty(where))
                where = _column(fields[key_index].name) + " = @p" + fields.Length;
            return _execute("UPDATE [" + table + "] SET " + _assignments(fields.Select(f => f.name)) + " WHERE " + where,
                fields.Select(f => f.value).Append(fields[key_index].value).ToArray());
        }

        /// <summary>Writes the edited rows of a query result back to its table.</summary>
        public int Update(DataResults results)
        {
            int count = 0;
            DataColumn[] columns = results.Table.Columns.Cast<DataColumn>().ToArray();
            foreach (DataRow row in results.Rows)
            {
                if (row.RowState != DataRowState.Modified)
                    continue;
                // each row is found by its original values
                int changed = _execute("UPDATE [" + results.TableName + "] SET " + _assignments(columns.Select(c => c.ColumnName))
                    + " WHERE " + string.Join(" AND ", columns.Select((c, i) => _column(c.ColumnName) + " IS @p" + (columns.Length + i))),
                    columns.Select(c => row[c]).Concat(columns.Select(c => row[c, DataRowVersion.Original])).ToArray());
                if (changed < 0)
                    return changed;
                count += changed;
            }
            results.Table.AcceptChanges();
            return count;
        }

        public int CreateTable(string table, List<DB_Field> fields)
        {
            return _execute("CREATE TABLE [" + table + "] (" + string.Join(", ", fields.Select(f => _column(f.name) + " "
                + f.type_str.Replace("AUTOINCREMENT PRIMARY KEY", "INTEGER PRIMARY KEY AUTOINCREMENT"))) + ")") < 0 ? (int)ERROR_CODES.DATABASE_ERROR : 1;
        }

        public int DeleteTable(string table)
        {
            return _execute("DROP TABLE [" + table + "]") < 0 ? (int)ERROR_CODES.DATABASE_ERROR : 1;
        }

        // ---

        private static string _column(string name)
        {
            return "[" + name.Trim('[', ']') + "]";
        }

        private static string _assignments(IEnumerable<string> names)
        {
            return string.Join(", ", names.Select((name, i) => _column(name) + " = @p" + i));
        }

        private static void _add_values(SqliteCommand command, object[] values)
        {
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
        }

        private int _execute(string sql, params object[] values)
        {
            if (EnsureConnected() <= 0)
                return (int)ERROR_CODES.E_DB_CONNECTION_FAILED;
            try
            {
                using (SqliteCommand command = _connection.CreateCommand())
                {
                    command.CommandText = sql;
                    _add_values(command, values);
                    return command.ExecuteNonQuery();
                }
            }
            catch (SqliteException)
            {
                return (int)ERROR_CODES.DATABASE_ERROR;
            }
            finally
            {
                _release();
            }
        }

        private DataResults _select(string table, string sql)
        {
            if (EnsureConnected() <= 0)
                return null;
            try
            {
                stats.timers.QueryBuild.Start();
                SqliteCommand command = _connection.CreateCommand();
                // each Access #date# literal becomes a DateTime parameter
                int n = 0;
                command.CommandText = Regex.Replace(sql, "#([^#]*)#", m =>
                {
                    string name = "@d" + n++;
                    command.Parameters.AddWithValue(name, DateTime.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
                    return name;
                });
                stats.timers.QueryBuild.Store();

                stats.timers.Query.Start();
                using (command)
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    stats.timers.Query.Store();
                    stats.timers.QueryFill.Start();
                    DataTable result = new DataTable(table);
                    for (int i = 0; i < reader.FieldCount; i++)
                        result.Columns.Add(reader.GetName(i), _type_of(reader.GetDataTypeName(i)));
                    while (reader.Read())
                    {
                        DataRow row = result.NewRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                            row[i] = reader.IsDBNull(i) ? DBNull.Value : _read(reader, i, result.Columns[i].DataType);
                        result.Rows.Add(row);
                    }
                    result.AcceptChanges();
                    stats.timers.QueryFill.Store();
                    return new DataResults(result, table);
                }
            }
            catch (SqliteException)
            {
                return null;
            }
            finally
            {
                _release();
            }
        }

        // the .NET type of a declared column type, so the library's direct casts hold
        private static Type _type_of(string declared)
        {
            switch (declared.ToUpperInvariant())
            {
                case "SHORT": case "SMALLINT": return typeof(Int16);
                case "BYTE": return typeof(Byte);
                case "INT": case "INTEGER": case "LONG": case "COUNTER": return typeof(Int32);
                case "BIT": return typeof(Boolean);
                case "DOUBLE": case "FLOAT": case "REAL": return typeof(Double);
                case "DATETIME": case "TIMESTAMP": case "DATE": return typeof(DateTime);
                default: return typeof(String);
            }
        }

        private static object _read(SqliteDataReader reader, int i, Type type)
        {
            if (type == typeof(Int16)) return reader.GetInt16(i);
            if (type == typeof(Byte)) return reader.GetByte(i);
            if (type == typeof(Int32)) return reader.GetInt32(i);
            if (type == typeof(Boolean)) return reader.GetBoolean(i);
            if (type == typeof(Double)) return reader.GetDouble(i);
            if (type == typeof(DateTime)) return reader.GetDateTime(i);
            return reader.GetString(i);
        }

        private void _release()
        {
            if (!PersistantConnection && _connection != null)
                _connection.Close();
        }
    }
}

namespace System.Data.OleDb
{
    /// <summary>Stands in for the OLE DB provider's exception: a failed insert throws it.</summary>
    public class OleDbException : System.Data.Common.DbException
    {
        /// <summary>
        /// The provider's own OleDbException is sealed, has no public constructor and adds an
        /// Errors collection; this one can be built from any message and inner exception and adds
        /// nothing to DbException.
        /// </summary>
        public OleDbException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
