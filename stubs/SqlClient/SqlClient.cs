// Stand-in for SQL Server's client: the connection string's database names the SQLite file
// <database>.db in the working folder, opened read-only; commands run on it as they are.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection
    {
        internal SqliteConnection sqlite;

        public SqlConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            // Only the key database is read, and the indexer throws when the string lacks it,
            // whereas the real SqlConnection also accepts Initial Catalog.
            sqlite = new SqliteConnection("Data Source=" + builder["database"] + ".db;Mode=ReadOnly");
        }

        public void Open()
        {
            sqlite.Open();
        }

        //替身不记录统计信息
        public void ResetStatistics()
        {
        }
    }

    public class SqlCommand
    {
        public SqlConnection Connection { get; set; }
        public string CommandText { get; set; }
        public int CommandTimeout { get; set; }

        public SqlDataReader ExecuteReader()
        {
            SqliteCommand command = Connection.sqlite.CreateCommand();
            command.CommandText = CommandText;
            command.CommandTimeout = CommandTimeout;
            return new SqlDataReader(command.ExecuteReader());
        }
    }

    public class SqlDataReader
    {
        private SqliteDataReader reader;

        internal SqlDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public object this[int i]
        {
            get { return reader[i]; }
        }

        public void Close()
        {
            reader.Close();
        }
    }
}
