/*
 * Defines the entity classes for the three tables and the enums they use. Event keeps its status,
 * direction and priority as enum names in text, so stored rows match only as long as those member
 * names stay the same.
 */
namespace SyncLib.Database
{
    public enum SyncStatus { Pending }

    public enum SyncDirection { Upload, Download }

    public enum EventType { Create, Update }

    public enum NodeType { File, Directory }

    /// <summary>
    /// A change of one path waiting to be synced; status, direction and priority are stored as text.
    /// </summary>
    public class Event
    {
        public int Id { get; set; }
        public string Path { get; set; }
        public NodeType NodeType { get; set; }
        public EventType EventType { get; set; }
        public string Parent { get; set; }
        public string HighPriority { get; set; }
        public string SyncStatus { get; set; }
        public string SyncDirection { get; set; }
        public string SyncType { get; set; }
        public string WorkspaceName { get; set; }
        public string LocationId { get; set; }
        /// <summary>
        /// bool.ToString gives True, so only that exact text counts as high priority.
        /// </summary>
        public bool IsHighPriority => HighPriority == true.ToString();
    }

    public class Node
    {
        public string WorkspaceName { get; set; }
        public string Path { get; set; }
        public string Hash { get; set; }
        public long Mtime { get; set; }
        public long Ctime { get; set; }
        public bool Hidden { get; set; }
        public long Size { get; set; }
        public NodeType Type { get; set; }
        public bool ReadOnly { get; set; }
        public string Parent { get; set; }

        public static string ParentOf(string pPath)
        {
            // Keeps the text before the last slash: a/b/c.txt gives a/b, and c.txt gives the empty
            // string, which marks the root.
            return pPath.Contains('/') ? pPath.Substring(0, pPath.LastIndexOf('/')) : "";
        }
    }

    public class Setting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
