/*
 * Describes an event to create or to look up. The client variant adds status, direction and
 * priority as enums, which EventRepository.Create stores as text.
 */
namespace SyncLib.Database
{
    public interface IEventInfo
    {
        string Path { get; }
        EventType EventType { get; }
        NodeType NodeType { get; }
    }

    public interface IClientEventInfo : IEventInfo
    {
        SyncStatus SyncStatus { get; }
        SyncDirection SyncDirection { get; }
        bool HighPriority { get; }
    }

    public class ClientEventInfo : IClientEventInfo
    {
        public string Path { get; set; }
        public EventType EventType { get; set; }
        public NodeType NodeType { get; set; }
        public SyncDirection SyncDirection { get; set; }
        public bool HighPriority { get; set; }
        /// <summary>
        /// When unset, SyncStatus is Pending, because that is the enum's first value.
        /// Archive.IndexPath relies on this when it creates upload events.
        /// </summary>
        public SyncStatus SyncStatus { get; set; }
    }
}
