using System.IO;
using Microsoft.Data.Sqlite;

namespace CALTADEX.GxP.SQL
{
    /// <summary>
    /// The folder holding the server's database and server.config.
    /// </summary>
    public class SecureFolder
    {
        public string secureFolder { get; }
        public string database => Path.Combine(secureFolder, "cfr.db");

        public SecureFolder(string secureFolder)
        {
            this.secureFolder = secureFolder;
        }
    }

    /// <summary>
    /// The database of a secure folder. The connection stays closed between uses; CFRDB opens it.
    /// </summary>
    public class DBAPI
    {
        public SecureFolder secureFolder { get; }
        public SqliteConnection connection { get; }

        /// <summary>
        /// Creates the database and its tables when the folder has none.
        /// </summary>
        public DBAPI(string secureFolder)
        {
            this.secureFolder = new SecureFolder(secureFolder);
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = this.secureFolder.database, Pooling = false }.ToString());
            using var schema = new StreamReader(typeof(DBAPI).Assembly.GetManifestResourceStream("CALTADEX.GxP.SQL.schema.sql"));
            var sql = schema.ReadToEnd();
            CFRDB.openRunClose(connection, () =>
            {
                using var cmd = connection.CreateCommand();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            });
        }
    }
}
