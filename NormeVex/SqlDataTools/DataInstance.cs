/*
 * Opens a MySQL connection when constructed and runs every command on it until Dispose. Command
 * builds parameterised statements, unwrapping JSON values and turning nulls into SQL NULL. The
 * QuerySet overloads funnel into the generic QuerySet, which reads the whole result into
 * CustomDynamic rows before the optional per-row step runs, and QuerySingle takes the first of
 * those rows. QueryValue and Execute go straight to the driver's scalar and non-query calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;

namespace NormeVex.SqlDataTools
{
    /// <summary>
    /// One MySQL/MariaDB session, open for the instance's life. Rows come back as CustomDynamic
    /// records keyed by column alias, with database nulls as null. Parameters are (name, value)
    /// pairs; a null name means no parameter.
    /// </summary>
    public class DataInstance : IDisposable
    {
        private readonly MySqlConnection connection;

        public DataInstance(string database, string connectionString)
        {
            connection = new MySqlConnection(connectionString);
            // Opening here makes connection failures surface from the constructor. An empty
            // database name keeps whatever the connection string selects.
            connection.Open();
            if (!string.IsNullOrEmpty(database))
                connection.ChangeDatabase(database);
        }

        /// <summary>
        /// The database is not put in the connection string; the other constructor switches to it
        /// after opening.
        /// </summary>
        public DataInstance(string server, int port, string user, string password, string database, int timeout = 15)
            : this(database, new MySqlConnectionStringBuilder
            {
                Server = server,
                Port = (uint)port,
                UserID = user,
                Password = password,
                ConnectionTimeout = (uint)timeout,
                AllowUserVariables = true,
                AutoEnlist = false,
                SslMode = MySqlSslMode.None,
                CharacterSet = "utf8mb4",
            }.ConnectionString)
        {
        }

        private MySqlCommand Command(string sql, IEnumerable<Tuple<string, object>> parameters)
        {
            var command = new MySqlCommand(sql, connection);
            foreach (var parameter in parameters ?? Enumerable.Empty<Tuple<string, object>>())
            {
                // Skipping these lets callers pass a null tuple, or one with a null name, as a
                // placeholder.
                if (parameter?.Item1 == null)
                    continue;
                // A JValue is unwrapped to its raw value so the driver gets a plain type, and null
                // becomes DBNull so it is sent as SQL NULL.
                var value = parameter.Item2 is JValue json ? json.Value : parameter.Item2;
                command.Parameters.AddWithValue(parameter.Item1, value ?? DBNull.Value);
            }
            return command;
        }

        private static Tuple<string, object>[] One(string name, object value) => new[] { Tuple.Create(name, value) };

        private static CustomDynamic ReadRow(MySqlDataReader reader)
        {
            var row = new CustomDynamic();
            for (int i = 0; i < reader.FieldCount; i++)
                row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            return row;
        }

        /// <summary>
        /// Hands the open reader to read, with the offset and context, and closes it afterwards.
        /// </summary>
        public T Query<T>(string sql, Tuple<string, object>[] parameters, int offset, Func<DataInstance, MySqlDataReader, int, dynamic, T> read, object context = null)
        {
            // The reader is disposed as soon as read returns, so read must finish with it and not
            // return anything that reads it lazily.
            using (var command = Command(sql, parameters))
            using (var reader = command.ExecuteReader())
                return read(this, reader, offset, context);
        }

        /// <summary>
        /// The rows from the offset on, each passed through rowPostStep (with its row index and
        /// the extra parameter) when one is given.
        /// </summary>
        public IEnumerable<T> QuerySet<T>(string sql, Tuple<string, object>[] parameters, int offset = 0, Func<DataInstance, int, dynamic, dynamic, T> rowPostStep = null, object extraParam = null)
        {
            // Every row is read and the reader closed before any post step runs. This lets a post
            // step run its own queries on this connection, which allows one open reader at a time.
            List<CustomDynamic> rows;
            using (var command = Command(sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                rows = new List<CustomDynamic>();
                while (reader.Read())
                    rows.Add(ReadRow(reader));
            }
            // The offset is applied in memory after fetching: with offset 2, the third row is the
            // first returned and reaches the post step with index 2. Without a step the row is
            // cast to T, so T must accept a CustomDynamic.
            return rows.Skip(offset).Select((row, i) => rowPostStep != null ? rowPostStep(this, offset + i, row, extraParam) : (T)(object)row).ToList();
        }

        public List<dynamic> QuerySet(string sql, params Tuple<string, object>[] parameters)
        {
            return QuerySet<dynamic>(sql, parameters).ToList();
        }

        public List<dynamic> QuerySet(string sql, string name, object value)
        {
            return QuerySet(sql, One(name, value));
        }

        /// <summary>
        /// A null parameter is skipped by Command, so this also runs with no parameters.
        /// </summary>
        public List<dynamic> QuerySet(string sql, Tuple<string, object> parameter, int offset, Func<DataInstance, int, dynamic, dynamic, object> postProcessStep, object extraParam)
        {
            return QuerySet<dynamic>(sql, new[] { parameter }, offset, postProcessStep, extraParam).ToList();
        }

        public List<dynamic> QuerySet(string sql, Func<DataInstance, int, dynamic, dynamic, object> postProcessStep = null, int offset = 0, object extraParam = null)
        {
            return QuerySet<dynamic>(sql, null, offset, postProcessStep, extraParam).ToList();
        }

        /// <summary>
        /// The row at the offset (through the post step when one is given), or null when there is none.
        /// </summary>
        public dynamic QuerySingle(string sql, Tuple<string, object>[] parameters, int offset = 0, Func<DataInstance, int, dynamic, dynamic, object> postProcessStep = null, object extraParam = null)
        {
            // The whole result is fetched even though only one row is kept; an offset past the
            // last row gives null.
            return QuerySet<dynamic>(sql, parameters, offset, postProcessStep, extraParam).FirstOrDefault();
        }

        public dynamic QuerySingle(string sql, string name, object value, int offset = 0, Func<DataInstance, int, dynamic, dynamic, object> postProcessStep = null, object extraParam = null)
        {
            return QuerySingle(sql, One(name, value), offset, postProcessStep, extraParam);
        }

        public T QuerySingle<T>(string sql, Tuple<string, object>[] parameters, int offset)
        {
            return (T)QuerySingle(sql, parameters, offset);
        }

        public T QuerySingle<T>(string sql, params Tuple<string, object>[] parameters)
        {
            return QuerySingle<T>(sql, parameters, 0);
        }

        public T QuerySingle<T>(string sql, string name, object value, int offset = 0)
        {
            return QuerySingle<T>(sql, One(name, value), offset);
        }

        /// <summary>
        /// The first column of the first row, or null.
        /// </summary>
        public dynamic QueryValue(string sql, params Tuple<string, object>[] parameters)
        {
            using (var command = Command(sql, parameters))
            {
                var value = command.ExecuteScalar();
                // ExecuteScalar gives null for no rows and DBNull for a NULL value; both come back
                // as null.
                return value == DBNull.Value ? null : value;
            }
        }

        public dynamic QueryValue(string sql, string name, object value, int offset = 0)
        {
            return QueryValue(sql, One(name, value));
        }

        /// <summary>
        /// Runs a statement; gives the number of rows it changed.
        /// </summary>
        public int Execute(string sql, params Tuple<string, object>[] parameters)
        {
            using (var command = Command(sql, parameters))
                return command.ExecuteNonQuery();
        }

        public bool FieldExists(string table, string column)
        {
            // Looks only in the connection's current database; Convert.ToInt64 accepts whatever
            // integer type the driver returns for COUNT(*).
            return Convert.ToInt64(QueryValue("SELECT COUNT(*) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA=DATABASE() AND TABLE_NAME=@table AND COLUMN_NAME=@column",
                Tuple.Create("@table", (object)table), Tuple.Create("@column", (object)column))) > 0;
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }

    public static class DataReaderExtensions
    {
        public static T? GetNullable<T>(this MySqlDataReader reader, int index) where T : struct
        {
            // Convert.ChangeType lets a column of another numeric type be read as T, such as a
            // BIGINT as int, and throws when the value does not fit.
            return reader.IsDBNull(index) ? (T?)null : (T)Convert.ChangeType(reader.GetValue(index), typeof(T));
        }

        public static T Get<T>(this MySqlDataReader reader, int index)
        {
            // A NULL gives default(T): 0 for int, null for string.
            return reader.IsDBNull(index) ? default(T) : (T)Convert.ChangeType(reader.GetValue(index), typeof(T));
        }
    }
}
