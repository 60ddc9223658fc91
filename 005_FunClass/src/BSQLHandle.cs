using System.Data;
using System.IO;
using Microsoft.Data.Sqlite;
namespace FunClass
{
    /// <summary>
    /// The store of extra accounts: a SQLite file in the user's data folder with the table
    /// multiUser(id, username, password, isauto, ps), made when it is missing.
    /// </summary>
    public class BSQLHandle
    {
        private readonly string connectionString;

        public BSQLHandle()
        {
            Directory.CreateDirectory(PublicData.UserDataDir);
            connectionString = new SqliteConnectionStringBuilder { DataSource = PublicData.UserDataDir + "multiUser.db" }.ToString();
            SQLiteInsertUpdateDelete("CREATE TABLE IF NOT EXISTS multiUser (id INTEGER PRIMARY KEY AUTOINCREMENT, username TEXT, password TEXT, isauto INTEGER, ps TEXT)");
        }

        /// <summary>The rows a query returns.</summary>
        public DataTable GetDataTable(string sql)
        {
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    DataTable table = new DataTable();
                    table.Load(reader);
                    return table;
                }
            }
        }

        /// <summary>Runs an INSERT, UPDATE, DELETE (or CREATE); returns the rows changed.</summary>
        public int SQLiteInsertUpdateDelete(string sql)
        {
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }
    }
}
