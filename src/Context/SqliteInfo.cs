/*
 * Holds the SQLite file path and builds the Data Source connection string from it.
 */
namespace DB.Context
{
    public class SqliteInfo
    {
        public SqliteInfo(string pPath)
        {
            Path = pPath;
        }

        public string Path { get; }

        public string ConnectionString => "Data Source=" + Path;
    }
}
