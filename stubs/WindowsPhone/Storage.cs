// Stands in for the Windows Phone 7.1 runtime's local data: isolated-storage settings kept in a file
// of the app's isolated-storage folder, and LINQ to SQL over SQLite (Microsoft.Data.Sqlite) in place
// of the phone's SQL Server CE database.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Linq.Mapping;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private static string folder;
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>The app's isolated-storage folder, set by the phone before the app starts.</summary>
        internal static string Folder
        {
            get => folder;
            set { folder = value; applicationSettings = null; }
        }

        private static string FilePath => Path.Combine(Folder, "__ApplicationSettings");

        public static IsolatedStorageSettings ApplicationSettings => applicationSettings ??= Load();

        public object this[string key]
        {
            get => values[key];
            set => values[key] = value;
        }

        public bool Contains(string key) => values.ContainsKey(key);

        public void Add(string key, object value) => values.Add(key, value);

        /// <summary>Writes a line a value: key, type and invariant text, so that values keep their type.</summary>
        public void Save() => File.WriteAllLines(FilePath, values.Select(v =>
            $"{v.Key}\t{v.Value.GetType().FullName}\t{Convert.ToString(v.Value, CultureInfo.InvariantCulture)}"));

        /// <summary>
        /// Values come back through Convert.ChangeType, so only types that convert from text, such
        /// as numbers, strings and booleans, survive. The phone serializes any DataContract type
        /// and also saves the settings when the app closes, where this stub writes only on Save.
        /// </summary>
        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            if (File.Exists(FilePath))
                foreach (var line in File.ReadAllLines(FilePath).Select(l => l.Split('\t', 3)))
                    settings.values[line[0]] = Convert.ChangeType(line[2], Type.GetType(line[1]), CultureInfo.InvariantCulture);
            return settings;
        }
    }
}

namespace System.Data.Linq
{
    internal interface ITable
    {
        string Schema { get; }

        void Submit(SqliteConnection connection);
    }

    public class DataContext : IDisposable
    {
        private readonly string file;
        private readonly List<ITable> tables = new List<ITable>();

        /// <summary>"Data Source=isostore:/name.sdf" is the file of that name in the isolated-storage folder.</summary>
        public DataContext(string connectionString)
        {
            var source = (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
            file = Path.Combine(IsolatedStorageSettings.Folder, source.Replace("isostore:/", ""));
            foreach (var field in GetType().GetFields().Where(f => f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Table<>)))
            {
                var table = (ITable)Activator.CreateInstance(field.FieldType, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null);
                tables.Add(table);
                field.SetValue(this, table);
            }
        }

        public bool DatabaseExists() => File.Exists(file);

        public void CreateDatabase()
        {
            using var connection = Open();
            foreach (var table in tables)
                Execute(connection, table.Schema);
        }

        public void SubmitChanges()
        {
            using var connection = Open();
            foreach (var table in tables)
                table.Submit(connection);
        }

        /// <summary>Each call opens and closes its own connection, so nothing is held between calls.</summary>
        public void Dispose() { }

        internal SqliteConnection Open()
        {
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
            connection.Open();
            return connection;
        }

        internal static object Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command.ExecuteScalar();
        }
    }

    /// <summary>A [Table] class's rows; a column is a [Column] member.</summary>
    public sealed class Table<T> : IEnumerable<T>, ITable where T : new()
    {
        private static readonly string Name = typeof(T).Name;
        private static readonly PropertyInfo[] Columns = typeof(T).GetProperties().Where(p => p.IsDefined(typeof(ColumnAttribute))).ToArray();
        private readonly DataContext context;
        private readonly List<T> inserts = new List<T>();
        private readonly List<T> deletes = new List<T>();

        internal Table(DataContext context)
        {
            this.context = context;
        }

        private static ColumnAttribute Mapping(PropertyInfo column) => column.GetCustomAttribute<ColumnAttribute>();

        private static PropertyInfo Key => Columns.First(c => Mapping(c).IsPrimaryKey);

        /// <summary>
        /// Columns other than the key get no type, and DbType and CanBeNull are ignored, unlike
        /// LINQ to SQL, which builds the columns from them.
        /// </summary>
        string ITable.Schema => $"CREATE TABLE {Name} ({string.Join(", ", Columns.Select(c => Mapping(c).IsPrimaryKey ? c.Name + " INTEGER PRIMARY KEY" : c.Name))})";

        public void InsertOnSubmit(T entity) => inserts.Add(entity);

        /// <summary>A row still waiting to be inserted is simply not inserted.</summary>
        public void DeleteOnSubmit(T entity)
        {
            if (!inserts.Remove(entity))
                deletes.Add(entity);
        }

        /// <summary>
        /// Changed properties of rows already read are never written, and no transaction is used,
        /// while LINQ to SQL submits updates too, all in one transaction.
        /// </summary>
        void ITable.Submit(SqliteConnection connection)
        {
            var written = Columns.Where(c => !Mapping(c).IsDbGenerated).ToArray();
            foreach (var entity in inserts)
            {
                DataContext.Execute(connection, $"INSERT INTO {Name} ({string.Join(", ", written.Select(c => c.Name))}) VALUES ({string.Join(", ", written.Select((c, i) => "@p" + i))})",
                    written.Select(c => c.GetValue(entity)).ToArray());
                foreach (var column in Columns.Where(c => Mapping(c).IsDbGenerated && Mapping(c).AutoSync == AutoSync.OnInsert))
                    column.SetValue(entity, Convert.ChangeType(DataContext.Execute(connection, "SELECT last_insert_rowid()"), column.PropertyType));
            }
            foreach (var entity in deletes)
                DataContext.Execute(connection, $"DELETE FROM {Name} WHERE {Key.Name} = @p0", Key.GetValue(entity));
            inserts.Clear();
            deletes.Clear();
        }

        /// <summary>
        /// Each enumeration reads the whole table into new objects, so queries run in memory and a
        /// row is a new instance each time, unlike LINQ to SQL's SQL queries and one instance per
        /// key.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            var rows = new List<T>();
            using var connection = context.Open();
            using var command = connection.CreateCommand();
            command.CommandText = $"SELECT {string.Join(", ", Columns.Select(c => c.Name))} FROM {Name}";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var row = new T();
                for (int i = 0; i < Columns.Length; i++)
                    if (!reader.IsDBNull(i))
                        Columns[i].SetValue(row, Convert.ChangeType(reader.GetValue(i), Columns[i].PropertyType));
                rows.Add(row);
            }
            return rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace System.Data.Linq.Mapping
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute { }

    public sealed class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }

        public bool IsDbGenerated { get; set; }

        public string DbType { get; set; }

        public bool CanBeNull { get; set; }

        public AutoSync AutoSync { get; set; }
    }

    public enum AutoSync { Default, OnInsert }
}
