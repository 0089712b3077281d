namespace DB.Context
{
    /// <summary>
    /// The SQLite archive database of one workspace: its file path and connection string.
    /// </summary>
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
