/*
 * Runs SQLite statements on a new connection for each call, opened from the static
 * ConnectionString, so that string must be set first (CreateDatabase sets it). CreateCommand binds
 * every @Name in the SQL to the same-named property of the args object, expands list values into
 * parameter lists and converts values through ToDb. Reads go the other way, through Map for class
 * types and Convert for single values. Because of this, int.MinValue and DateTime.MinValue are
 * written as NULL and read back from NULL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace VELVITO.Library.Data
{
    /// <summary>
    /// SQLite access of the library. Parameters are taken by name (@Name) from the properties of
    /// an object; int.MinValue, DateTime.MinValue and null are NULL in the database, and NULL
    /// leaves a property at its initial value.
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// Gets or sets the connection string of the database (a setting of the host).
        /// </summary>
        public static string ConnectionString { get; set; }

        /// <summary>
        /// Creates the tables of Data/schema.sql, and with seed the rows of Data/seed.sql.
        /// </summary>
        public static void CreateDatabase(string connectionString, bool seed)
        {
            // Storing the string here lets Open and every later call use the same database.
            ConnectionString = connectionString;
            using SqliteConnection connection = Open();
            using SqliteCommand command = connection.CreateCommand();
            // Both scripts run as one command text, schema first, so the seed rows find their
            // tables.
            command.CommandText = ReadScript("schema.sql") + (seed ? ReadScript("seed.sql") : string.Empty);
            command.ExecuteNonQuery();
        }

        public static async Task<List<T>> QueryAsync<T>(string sql, object args = null)
        {
            // Each element is already a T, built by Map or Convert, so the cast only retypes it.
            return (await QueryAsync(typeof(T), sql, args)).Cast<T>().ToList();
        }

        /// <summary>
        /// Reads rows as objects of the type (by column name), or the first column as a value.
        /// </summary>
        public static async Task<List<object>> QueryAsync(Type type, string sql, object args = null)
        {
            using SqliteConnection connection = Open();
            using SqliteCommand command = CreateCommand(connection, sql, args);
            using SqliteDataReader reader = await command.ExecuteReaderAsync();
            List<object> result = new List<object>();
            while (await reader.ReadAsync())
            {
                // Classes other than string are filled column by column. Strings, value types and
                // enums take the first column, so QueryAsync<int> on "SELECT COUNT(*) ..." gives a
                // one-element list.
                result.Add(type.IsClass && type != typeof(string) ? Map(type, reader) : Convert(reader.GetValue(0), type));
            }
            return result;
        }

        public static async Task<T> FirstAsync<T>(string sql, object args = null)
        {
            // With no rows this gives default(T): 0 for int and null for string, not the
            // int.MinValue sentinel.
            return (await QueryAsync<T>(sql, args)).FirstOrDefault();
        }

        public static async Task<int> ExecuteAsync(string sql, object args = null)
        {
            using SqliteConnection connection = Open();
            using SqliteCommand command = CreateCommand(connection, sql, args);
            // The result is the number of rows changed, which callers test against 0.
            return await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Runs an INSERT and gives back the new row's ID.
        /// </summary>
        public static async Task<int> InsertAsync(string sql, object args = null)
        {
            using SqliteConnection connection = Open();
            using SqliteCommand command = CreateCommand(connection, sql + "; SELECT last_insert_rowid();", args);
            // The scalar comes from the appended SELECT on the same connection. SQLite gives it as
            // a long, and ToInt32 throws OverflowException above int.MaxValue.
            return System.Convert.ToInt32(await command.ExecuteScalarAsync());
        }

        private static SqliteConnection Open()
        {
            // Callers dispose the connection through using, so no transaction spans two calls.
            SqliteConnection connection = new SqliteConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        private static string ReadScript(string name)
        {
            using StreamReader reader = new StreamReader(typeof(Db).Assembly.GetManifestResourceStream(name));
            return reader.ReadToEnd();
        }

        private static SqliteCommand CreateCommand(SqliteConnection connection, string sql, object args)
        {
            SqliteCommand command = connection.CreateCommand();
            // Distinct binds a name used twice only once. Each name must match a property of args
            // in exact case, for example @idDoc needs a property idDoc.
            foreach (string name in Regex.Matches(sql, @"@(\w+)").Select(i => i.Groups[1].Value).Distinct())
            {
                object value = args.GetType().GetProperty(name).GetValue(args);
                // A string is an IEnumerable of char, so it is kept out of the list branch.
                if (value is IEnumerable list && value is not string)
                {
                    // A list parameter becomes (@name0, @name1, ...); an empty list is an empty set.
                    object[] items = list.Cast<object>().ToArray();
                    // For IDs = [3, 7], "IN @IDs" becomes "IN (@IDs0, @IDs1)". The \b stops
                    // @IDState from matching inside @IDStateTable. An empty list becomes a
                    // subquery with no rows, so IN matches nothing.
                    sql = Regex.Replace(sql, "@" + name + @"\b", items.Length == 0 ? "(SELECT NULL WHERE 0)" : "(" + string.Join(", ", items.Select((v, i) => "@" + name + i)) + ")");
                    for (int i = 0; i < items.Length; i++)
                    {
                        command.Parameters.AddWithValue("@" + name + i, ToDb(items[i]));
                    }
                }
                else
                {
                    command.Parameters.AddWithValue("@" + name, ToDb(value));
                }
            }
            command.CommandText = sql;
            return command;
        }

        private static object ToDb(object value)
        {
            // DateTime is written as invariant "yyyy-MM-dd HH:mm:ss" text, which SQLite's date()
            // reads and Convert parses back. Decimal becomes double and an enum its int.
            return value switch
            {
                null => DBNull.Value,
                int i when i == int.MinValue => DBNull.Value,
                DateTime d when d == DateTime.MinValue => DBNull.Value,
                DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                decimal m => (double)m,
                Enum e => System.Convert.ToInt32(e),
                _ => value
            };
        }

        private static object Map(Type type, SqliteDataReader reader)
        {
            // Passing true allows a non-public parameterless constructor.
            object item = Activator.CreateInstance(type, true);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // Read through the declaring type, which sees a private setter of a base class.
                PropertyInfo property = type.GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance);
                // Columns with no public property of that name give null here and are skipped.
                property = property?.DeclaringType.GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                // NULL columns and properties without a setter are skipped, so the property keeps
                // its initializer, for example int.MinValue.
                if (property != null && !reader.IsDBNull(i) && property.GetSetMethod(true) != null)
                {
                    property.SetValue(item, Convert(reader.GetValue(i), property.PropertyType));
                }
            }
            return item;
        }

        private static object Convert(object value, Type type)
        {
            // Unwrapping Nullable makes int? read like int, including the int.MinValue sentinel on
            // NULL.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value is DBNull)
            {
                return type == typeof(int) ? int.MinValue : type == typeof(DateTime) ? DateTime.MinValue : null;
            }
            if (type == typeof(DateTime))
            {
                // Dates are stored as text, so the value is cast to string before parsing.
                return DateTime.Parse((string)value, CultureInfo.InvariantCulture);
            }
            if (type == typeof(int[]))
            {
                // A comma list such as "1,2,,5" gives [1, 2, 5], because empty entries are
                // dropped.
                return ((string)value).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
            }
            // Enums come from the stored integer. ChangeType handles the rest, for example
            // SQLite's long to int or double to decimal.
            return type.IsEnum ? Enum.ToObject(type, value) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
